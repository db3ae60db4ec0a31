// Stand-in for the outside CustomChromeLibrary: only what WinTable uses.
using System.Windows;

namespace CustomChromeLibrary
{
    public class CustomChromeWindow : Window
    {
    }
}
