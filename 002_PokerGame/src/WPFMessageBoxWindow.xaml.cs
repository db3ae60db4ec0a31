using System.Net.Sockets;
using System.Resources;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PokerGame
{
   public class WPFMessageBoxControl : System.Windows.Controls.Control
   {
      static WPFMessageBoxControl()
      {
         // Lets a style keyed to WPFMessageBoxControl supply its template instead of Control's
         // default.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(WPFMessageBoxControl), new FrameworkPropertyMetadata(typeof(WPFMessageBoxControl)));
      }
   }
}
