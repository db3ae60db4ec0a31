/*
 * Shows the top message of the shared PokerGame.BroadcastMessage queue as a banner, and collapses
 * itself when the queue has no top message. Change notifications are queued onto the control's
 * dispatcher before the queue is read. The close button only removes the top message from the
 * shared queue and does not redraw the banner itself. The tournament button requests a tournament
 * summary for the message's template id and hides the banner without removing the message.
 */
using PokerGameServer;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucBroadcastMessage.xaml
    /// </summary>
    public partial class ucBroadcastMessage : UserControl
    {
        /// <summary>
        /// Listens to the static event while loaded, so a control that is unloaded and loaded
        /// again still receives updates; loading shows the message on top at that time.
        /// </summary>
        public ucBroadcastMessage()
        {
            InitializeComponent();
            tbRegister.Text = Dic.Get("LobbyRegister");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PokerGame.BroadcastMessage.MessageChanged += BroadcastMessage_MessageChanged;
            BroadcastMessage_MessageChanged();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PokerGame.BroadcastMessage.MessageChanged -= BroadcastMessage_MessageChanged;
        }

        /// <summary>
        /// When true, the tournament button stays hidden even for messages with a tournament
        /// template id; it is read each time a message is displayed, so a change shows on the next
        /// redraw.
        /// </summary>
        public bool HideTournamentButton { get; set; }
        /// <summary>
        /// Written only when a message is displayed, so it keeps the last text after the banner
        /// collapses.
        /// </summary>
        public string BroadcastMessage { get; set; }
        private void BroadcastMessage_MessageChanged()
        {
            // BeginInvoke returns at once, and the top message is read when the queued action
            // runs, not when the event fired.
            this.Dispatcher.BeginInvoke(new Action(DisplayMessageWithMostPriority));
        }

        private void DisplayMessageWithMostPriority()
        {
            var msg = PokerGame.BroadcastMessage.GetTopMessage();
            if (msg == null)
            {
                Visibility = Visibility.Collapsed;
                (Resources["AnimationOff"] as System.Windows.Media.Animation.Storyboard).Begin(this);
            }
            else
            {
                // One chained assignment gives the text block and the public property the same
                // text.
                tbMessage.Text = this.BroadcastMessage = msg.Message;
                Visibility = Visibility.Visible;
                (Resources["AnimationOn"] as System.Windows.Media.Animation.Storyboard).Begin(this);

                // The tournament button follows each message.
                Util.SetVisible(btnOpenTournament, msg.IdTournamentTemplate != 0 && !HideTournamentButton);
            }
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            PokerGame.BroadcastMessage.RemoveTopMessage();
        }

        private void btnOpenTournament_Click(object sender, RoutedEventArgs e)
        {
            var msg = PokerGame.BroadcastMessage.GetTopMessage();
            // An id of zero means the message has no tournament, the same test that decides
            // whether the button is shown.
            var id = msg.IdTournamentTemplate;
            
            if (id != 0)
            {
                CPGE.Current.Send(ClientMsg.GetTournamentSummary(id));
                // The message stays in the queue, so it can show again on the next change
                // notification or reload.
                Visibility = Visibility.Collapsed;
                (Resources["AnimationOff"] as System.Windows.Media.Animation.Storyboard).Begin(this);
            }
        }
    }
}
