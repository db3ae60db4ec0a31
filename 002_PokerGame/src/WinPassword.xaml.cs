/*
 * Password prompt for a private table or tournament. The caller sets IdTable and IdTournament and
 * shows the window with ShowDialog. OK sends both ids and the trimmed password. The server's
 * answer is received only while the window is loaded.
 */
using PokerGameServer;
using System.Windows;

namespace PokerGame
{
  /// <summary>
  /// Interaction logic for WinPassword.xaml
  /// </summary>
  public partial class WinPassword : Window
  {
    public WinPassword()
    {
      InitializeComponent();
      this.txtPassword.Focus();
      Translate();
    }

    private void Translate()
    {
      Title = Dic.Get("LobbyPasswordRequired");
      lblRequestPassword.Content = Dic.Get("LobbyPasswordRequiredInfo");
      cmdOk.Content = Dic.Get("GlobalOk");
    }

    public int IdTable { get; set; }
    public int IdTournament { get; set; }

    /// <summary>
    /// A Value of 1 accepts the password and closes the dialog with a true result. Any other value
    /// re-enables OK, colours the box with the ForegroundFire resource and clears it for another
    /// try.
    /// </summary>
    private void Current_OnServerMsg(CPGE sender, ServerMsg msg)
    {
      if (msg.Type == ServerMsgType.PrivateTablePasswordResponse)
      {
        this.Dispatcher.BeginInvoke(new System.Action(() =>
        {
          if (msg.Value == 1L)
          {
            this.DialogResult = true;
            this.Close();
          }
          else
          {
            cmdOk.IsEnabled = true;
            txtPassword.Background = (System.Windows.Media.Brush)this.FindResource("ForegroundFire");
            txtPassword.Password = string.Empty;
            txtPassword.Focus();
          }
        }));
      }
    }

    private void cmdOk_Click(object sender, RoutedEventArgs e)
    {
      CPGE.Current.Send(new ClientMsg
      {
        Type = ClientMsgType.PrivateTablePassword,
        IdTable = this.IdTable,
        IdTournament = this.IdTournament,
        Str1 = txtPassword.Password.Trim()
      });
      // OK stays disabled until a response arrives, so only one password check is pending at a
      // time.
      cmdOk.IsEnabled = false;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      CPGE.Current.OnServerMsg += Current_OnServerMsg;
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      CPGE.Current.OnServerMsg -= Current_OnServerMsg;
    }
  }
}
