/*
 * Renders one chat line as a sender name and the message text.
 */
using System.Windows;
using System.Windows.Controls;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucChatMsg.xaml
    /// </summary>
    public partial class ucChatMsg : UserControl
    {
        public ucChatMsg()
        {
            InitializeComponent();
        }

        public void SetMessage(PokerGameServer.ServerMsg msg, PokerGameServer.Player p)
        {
            // Without a Player object the name falls back to the id: id 42 shows "Player #42", and
            // id 0 shows "System".
            if (p == null)
            {
                if (msg.IdPlayer != 0)
                    lblName.Text = "Player #" + msg.IdPlayer;
                else
                    lblName.Text = "System";
            }
            else
            {
                lblName.Text = p.Name;
            }
            lblMsg.Text = msg.Text;
        }
    }
}
