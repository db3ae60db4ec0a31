/*
 * Phone verification dialog: Get code asks the server for a code, the user types it, and OK
 * submits it. The window then closes without waiting for any reply.
 */
using PokerGameServer;
using System.Windows;
namespace PokerGame
{
  /// <summary>
  /// Interaction logic for WinPhoneVerification.xaml
  /// </summary>
  public partial class WinPhoneVerification : Window
  {
    public WinPhoneVerification()
    {
      InitializeComponent();
    }
    private void btnGetCode_Click(object sender, RoutedEventArgs e)
    {
      CPGE.Current.Send(new ClientMsg
      {
        Type = ClientMsgType.RequestPhoneCode
      });
      // Get code is never enabled again in this window.
      btnGetCode.IsEnabled = false;
    }

    /// <summary>
    /// OK is enabled only when the text is exactly six characters long; the characters themselves
    /// are not checked.
    /// </summary>
    private void tbVerificationCode_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      if(tbVerificationCode.Text != string.Empty && tbVerificationCode.Text.Length == 6)
      {
        btnOK.IsEnabled = true;
      }
      else
      {
        btnOK.IsEnabled = false;
      }
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      CPGE.Current.Send(new ClientMsg
      {
        Type = ClientMsgType.SubmitPhoneCode,
        Str1 = tbVerificationCode.Text
      });
      Close();
    }
  }
}
