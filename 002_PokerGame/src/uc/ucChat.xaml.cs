/*
 * Provides a table's chat box: an input line that shows a watermark, a send button, and a
 * scrolling panel of received messages. Plain text goes out as chat to the table in Context, while
 * a line starting with #! is sent as a ClientMsg command instead. SetEnable blocks input and dims
 * the panel when the user is not seated or someone is all in, and shows the reason. Focus and text
 * events keep the watermark and the send button's enabled state in step with the box's content.
 */
using PokerGameServer;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucChat.xaml
    /// </summary>
    public partial class ucChat : UserControl
    {
        public ucChat()
        {
            InitializeComponent();
            // The watermark is real text in the box, so it is cleared when the box gets focus and
            // put back when focus leaves an empty box.
            txtChat.Text = Dic.Get("TableChatWatermark");
            btnSend.IsEnabled = false;
        }

        /// <summary>
        /// Must be set before plain chat is sent, because SendMsg reads Context.Id.
        /// </summary>
        public Table Context { private get; set; }

        public void SetEnable(bool isSitAtTable, bool someoneIsAllIn)
        {
            // Input is off in both blocked cases; when both hold, the not-seated reason is shown
            // because it is tested first.
            txtChat.IsEnabled = isSitAtTable && !someoneIsAllIn;
            if (!isSitAtTable)
            {
                txtDisableReason.Text = Dic.Get("TableChatDisabledNotSit");
                txtDisableReason.Visibility = Visibility.Visible;
                chatPanel.Opacity = 0.2;
            }
            else if (someoneIsAllIn)
            {
                txtDisableReason.Text = Dic.Get("TableChatDisabledAllIn");
                txtDisableReason.Visibility = Visibility.Visible;
                chatPanel.Opacity = 0.2;
            }
            else
            {
                txtDisableReason.Visibility = Visibility.Collapsed;
                chatPanel.Opacity = 1;
            }
        }

        private void txtChat_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendMsg();
            }
        }

        void SendMsg()
        {
            // The trimmed text decides whether anything is sent and which command matches; a line
            // of only spaces returns early and leaves the box as it is.
            var txt = txtChat.Text.Trim();
            if (string.IsNullOrEmpty(txt)) return;


            // A line starting with #! is never sent as chat, even if it matches none of the
            // commands below; the box is just cleared.
            if (txt.StartsWith("#!"))
            {
                // Secret command

                // #!shutdown
                if (txt == "#!shutdown")
                {
                    // Shutdown
                    CPGE.Current.Send(new PokerGameServer.ClientMsg()
                    {
                        Type = PokerGameServer.ClientMsgType.Admin,
                        Value = 1401
                    });
                }
                else if (txt.StartsWith("#!broadcast"))
                {
                    // Broadcast a message to all players
                    var broadcastMsg = txt.Substring("#!broadcast".Length);
                    // Everything after the prefix becomes Str1, including a leading space:
                    // "#!broadcast Hi" sends " Hi".
                    CPGE.Current.Send(new PokerGameServer.ClientMsg()
                    {
                        Type = PokerGameServer.ClientMsgType.Admin,
                        Value = 1400,
                        Str1 = broadcastMsg
                    });
                } else if (txt.StartsWith("#!log"))
                {
                    // Custom log in production
                    string log = txt.Substring("#!log".Length);
                    // The log text is cut the same way as the broadcast text, from just after the
                    // prefix.
                    CPGE.Current.Send(new PokerGameServer.ClientMsg()
                    {
                        Type = PokerGameServer.ClientMsgType.LogError,
                        Str1 = log
                    });
                }
            }
            else
            {
                // Chat sends the box text as typed, including the outer spaces that txt dropped.
                CPGE.Current.Chat(Context.Id, txtChat.Text);
            }
            // Clearing the box raises TextChanged, which turns the send button off again.
            txtChat.Text = string.Empty;
        }

        public void AddMessage(ServerMsg msg)
        {
            ucChatMsg myMsg = new ucChatMsg();
            myMsg.SetMessage(msg, msg.PlayerData);
            chatPanel.Children.Add(myMsg);
            // Scrolls so the newest message stays in view.
            chatScrool.ScrollToEnd();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            SendMsg();
            // Focus goes back to the box, whose GotFocus handler empties it again.
            txtChat.Focus();
        }

        private void txtChat_GotFocus(object sender, RoutedEventArgs e)
        {
            // Empties the box on every focus gain, whether it holds the watermark or typed text.
            txtChat.Text = string.Empty;
        }

        private void txtChat_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtChat.Text))
            {
                txtChat.Text = Dic.Get("TableChatWatermark");
                btnSend.IsEnabled = false;
            }
        }

        private void txtChat_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The watermark is not blank, so setting it enables the button here; LostFocus then
            // disables the button on the line after restoring the watermark.
            if (string.IsNullOrWhiteSpace(txtChat.Text))
            {
                btnSend.IsEnabled = false;
            }
            else
            {
                btnSend.IsEnabled = true;
            }
        }
    }
}
