/*
 * Help window whose three links point to pages under SettingsProgram.DemoUrl; clicking one opens
 * the page in the system's default browser.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace PokerGame
{
  /// <summary>
  /// Interaction logic for WinHowToPlay.xaml
  /// </summary>
  public partial class WinHowToPlay : Window
  {
    public WinHowToPlay()
    {
      InitializeComponent();
      linkRules.NavigateUri = new Uri(SettingsProgram.DemoUrl + "rules.html");
      linkHandRankings.NavigateUri = new Uri(SettingsProgram.DemoUrl + "handrankings.html");
      linkRakeInfo.NavigateUri = new Uri(SettingsProgram.DemoUrl + "rakestructure.html");
    }
    /// <summary>
    /// UseShellExecute lets the operating system choose the browser for the URL; Handled stops WPF
    /// from also navigating.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
      e.Handled = true;
    }
  }
}
