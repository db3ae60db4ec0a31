/*
 * Shows a message overlay on a table, with an optional action button and an optional auto-hide
 * delay. Server messages arrive through the CPGE.Current.OnServerMsg subscription taken in the
 * constructor and dropped on Unloaded, while player status messages are pushed in by callers
 * through OnTableMsg. Each SetMessage records the message kind in MsgType and takes a new sequence
 * number before queuing the UI update on the dispatcher. The OK button acts on whatever MsgType is
 * current, and Hide resets it to None.
 */
using PokerGameServer;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PokerGame.uc
{
    /// <summary>
    /// Logica di interazione per ucMessage.xaml
    /// </summary>
    public partial class ucMessage : UserControl
    {
        /// <summary>
        /// Must be set before an admin message or an OK click arrives, because both read
        /// Context.Id.
        /// </summary>
        public Table Context { get; set; }

        /// <summary>
        /// Kind of the message on screen, read by cmdOk_Click and OnTableMsg to decide what to do.
        /// </summary>
        MessageType MsgType { get; set; }

        /// <summary>
        /// Counts the messages set, so a timer hides only the message it was started for.
        /// </summary>
        private int _messageNumber;
        
        public ucMessage()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this)){
                Translate();
            }

            CPGE.Current.OnServerMsg += Current_OnServerMsg;
        }

        void Translate()
        {
            cmdHide.Content = Dic.Get("TableHideMessage");
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            CPGE.Current.OnServerMsg -= Current_OnServerMsg;
        }

        void Current_OnServerMsg(CPGE sender, ServerMsg msg)
        {
            if (msg.Type == ServerMsgType.AdminMsg)
            {
                // An IdTable of 0 is accepted by every table's overlay; otherwise only the overlay
                // whose Context id matches shows it.
                if (msg.IdTable == 0 || msg.IdTable == Context.Id)
                    SetMessage(msg.Text, null, MessageType.ServerMessage);
            }
            else if (msg.Type == ServerMsgType.AdminShuttingDown)
            {
                SetMessage("Server is shutting down!", null, MessageType.ServerShuttingDown);
            }
        }

        public void OnTableMsg(ServerMsg msg)
        {
            // Status changes of other players at the table are ignored.
            if (msg.IdPlayer != CPGE.Current.MyId)
                return;

            if (msg.Type == ServerMsgType.PlayerStatus)
            {
                PlayerStatus ps = (PlayerStatus)msg.Value;
                switch (ps)
                {
                    // arrivato dal sitout
                    case PlayerStatus.Ready:
                    // Coming back to Ready or Sitout closes the "get back" prompt, but only if
                    // that prompt is still the current message.
                    case PlayerStatus.Sitout:
                        if (MsgType == MessageType.ImBack)
                            HideDispatch();
                        break;

                    // A disconnection leaves the overlay as it is.
                    case PlayerStatus.Disconnected:
                        break;

                    // impostato sitout
                    case PlayerStatus.SitoutNextHand:
                        // The button shown here leads to cmdOk_Click, which asks the server to set
                        // the player Ready.
                        SetMessage(Dic.Get("TableSitOut"), Dic.Get("TableSitOutGetBack"), MessageType.ImBack);
                        break;
                }
            }

        }

        /// <summary>
        /// Plain information with no button, for example SetMessage("text",
        /// TimeSpan.FromSeconds(3)).
        /// </summary>
        public void SetMessage(string messageText, TimeSpan? timeVisible = null)
        {
            SetMessage(messageText, null, MessageType.Information, timeVisible);
        }

        public void SetMessage(string messageText, string buttonText, MessageType tag, TimeSpan? timeVisible = null)
        {
            // Set before the UI update is queued, so a timer started by an earlier call sees the
            // new number and leaves this message alone.
            MsgType = tag;
            int messageNumber = ++_messageNumber;
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                // A null text collapses the label, so only the button shows.
                if (messageText == null)
                    lblMessage.Visibility = System.Windows.Visibility.Collapsed;
                else
                {
                    lblMessage.Text = messageText;
                    lblMessage.Visibility = System.Windows.Visibility.Visible;
                }

                // The button appears only for a non-empty buttonText.
                Util.SetVisible(cmdOk, !String.IsNullOrEmpty(buttonText));
                cmdOk.Content = buttonText;
                this.Visibility = Visibility.Visible;
            });

            if (timeVisible != null)
            {
                // Example: SetMessage("a", 5 s) takes number 1, and SetMessage("b") two seconds
                // later takes number 2, so when the first timer wakes it finds 2 and leaves "b" on
                // screen.
                Task.Factory.StartNew(delegate
                {
                    Thread.Sleep(timeVisible.Value);
                    // The timer hides the overlay only if no other message has replaced this one
                    // meanwhile, of the same tag or another.
                    if (messageNumber == _messageNumber)
                        HideDispatch();
                });
            }
        }

        private void cmdHide_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // ImBack asks the server to set this table's player Ready; Collapse closes the whole
            // window and returns, since hiding would no longer matter.
            if (MsgType == MessageType.ImBack)
                CPGE.Current.ChangeStatus(Context.Id, PlayerStatus.Ready);
            else if (MsgType == MessageType.Collapse)
            {
                Window.GetWindow(this).Close();
                return;
            }
            Hide();
        }

        /// <summary>
        /// Queues Hide on the dispatcher so it can be called from the timer task or a server event
        /// thread.
        /// </summary>
        private void HideDispatch()
        {
            this.Dispatcher.BeginInvoke((Action)Hide);
        }
        private void Hide()
        {
            // Clearing MsgType stops a later Ready or Sitout status from hiding a message that is
            // no longer the ImBack prompt.
            MsgType = MessageType.None;
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
