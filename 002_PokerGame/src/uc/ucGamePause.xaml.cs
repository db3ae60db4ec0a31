/*
 * Shows a countdown overlay for a table pause, a break or a tournament start, with optional names
 * of players still awaited and buttons for an add-on and a double-stack rebuy. Setup must follow
 * construction because it supplies the end time, the table and the waiting names, and its titles
 * read the table. A one-second timer, started on Loaded and stopped on Unloaded, updates the
 * remaining time. When less than a second is left, the timer removes the control from its parent
 * panel. The button handlers hide the clicked button and send a chip purchase, with kind 1 for the
 * add-on and 2 for the double rebuy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PokerGameServer;

namespace PokerGame.uc
{
    public partial class ucGamePause : UserControl
    {
        private bool _isTournamentStart;
        private DispatcherTimer _timer;
        private DateTime _until;

        private Table _table;
        private ucRebuy _ucRebuy;

        /// <summary>
        /// Holds the same list object the caller passed to Setup, so RemoveWaitingName also removes
        /// names from the caller's list.
        /// </summary>
        private List<string> _nameWaiting;

        public ucGamePause(bool isTournamentStart)
        {
            InitializeComponent();

            lblRemaining.Text = string.Empty;
            _isTournamentStart = isTournamentStart;
        }

        public void Setup(DateTime until, List<string> waitingOn, bool gameBreak, Table table, ucRebuy rebuy)
        {
            _until = until;
            // _table must be stored before Translate runs, because the tournament titles read
            // _table.Tour.Summary.
            _table = table;
            _ucRebuy = rebuy;

            Translate(_isTournamentStart);

            // The break title is queued on the dispatcher, so it replaces the title Translate has
            // just set.
            if (gameBreak)
                Dispatcher.BeginInvoke(new Action(() => lblPause.Text = "Break"));

            if (waitingOn != null && waitingOn.Count > 0)
            {
                _nameWaiting = waitingOn;
                SetText();
            }

            // The add-on button always starts hidden until CanBuyAddOn shows it. For double-rebuy
            // tournaments, either the rebuy button or its warning is shown, depending on
            // CanTakeRebuy.
            Util.SetVisibleDispatch(cmdAddon, false);
            //如果是双重买入的赛事，则根据特定条件现实追加记分牌的按钮
            if (_isTournamentStart && table.Tour.Summary.DoubleRebuy)
            {
                if (table.Tour.CanTakeRebuy)
                {
                    Util.SetVisibleDispatch(cmdRebuy2x, true);
                }
                else
                {
                    Util.SetVisibleDispatch(lblRebuy2xWarning, true);
                }
            }
        }

        public void CanBuyAddOn()
        {
            // fired as early as idle table is registered
            Util.SetVisibleDispatch(cmdAddon, true);
        }

        private void Translate(bool isTournamentStart)
        {
            if (isTournamentStart)
            {
                lblPause.Text = Dic.Get("TournamentGetReady");
                lblText.Text = Dic.Get("TournamentBegin");
                cmdRebuy2x.Content = string.Format(Dic.Get("TournamentDoubleStackAdditional"), _table.Tour.Summary.TournamentStartupChips);
                lblRebuy2xWarning.Text = string.Format(Dic.Get("TournamentDoubleStackWarning"), _table.Tour.Summary.TournamentStartupChips);
            }
            else
            {
                lblPause.Text = Dic.Get("TablePause");
                lblText.Text = Dic.Get("TablePauseStartIn");
            }
            cmdAddon.Content = Dic.Get("GlobalAddOn") + "...";

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += _timer_Tick;
            _timer.Start();
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            _timer.Tick -= _timer_Tick;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            var ts = _until.Subtract(DateTime.Now);

            // Ends the pause when less than one second remains; the parent must be a Panel for the
            // removal to work.
            if (ts < TimeSpan.FromSeconds(1))
            {
                _timer.Stop();
                (this.Parent as Panel).Children.Remove(this);
                return;
            }

            lblRemaining.Text = Util.TimeSpanToString(ts);
        }

        public void RemoveWaitingName(string name)
        {
            if (_nameWaiting == null)
                return;

            // Only a name actually present in the list changes the view; removing the last name
            // hides the overlay, otherwise the waiting text is rebuilt on the dispatcher.
            if (_nameWaiting.Remove(name))
            {
                if (_nameWaiting.Count == 0)
                {
                    // hide self
                    Util.SetVisibleDispatch(this, false);
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(SetText));
                }
            }
        }

        private void SetText()
        {
            lblText.Text = Dic.Get("TableWaitingOn") + " " + String.Join(",", _nameWaiting);
        }

        public void RemoveAddOnOption()
        {
            Util.SetVisibleDispatch(cmdAddon, false);
        }

        private void cmdAddon_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the button before sending stops a second click from sending a second purchase
            // from this overlay.
            cmdAddon.Visibility = Visibility.Collapsed;
            CPGE.Current.Send(ClientMsg.BuyChips(_table.Id, 1, _table.Tour.Id));
        }

        private void cmdRebuy2X_Click(object sender, RoutedEventArgs e)
        {
            cmdRebuy2x.Visibility = Visibility.Collapsed;
            CPGE.Current.Send(ClientMsg.BuyChips(_table.Id, 2, _table.Tour.Id));
        }
    }
}
