/*
 * A WPF control that shows the player's tournament position, the count of players still in, and
 * countdowns to the next blind increase and the next break. SetMtt attaches a tournament, shows
 * the control and subscribes to change events on the tournament and its summary, and those events
 * refresh the position text through SetPosition. SetNextBlindTime stores the next blind and break
 * times and starts a one-second timer whose ticks rewrite the countdown labels. Label updates from
 * callers go through Dispatcher.BeginInvoke, and Unloaded removes the handlers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PokerGame.uc {
    public partial class ucPayouts {
        /// <summary>
        /// Ticks every second on the dispatcher thread and is started only by SetNextBlindTime.
        /// </summary>
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// DateTime.MinValue means no time is set, and for the break it means no break is
        /// scheduled.
        /// </summary>
        private DateTime _dateNextBlind = DateTime.MinValue;
        private DateTime _dateNextBreak = DateTime.MinValue;

        private Tournament _mtt;

        public ucPayouts() {
            InitializeComponent();

            // Stays hidden until SetMtt makes it visible.
            Visibility = Visibility.Hidden;

            _timer          = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick    += _timer_Tick;

            if(!DesignerProperties.GetIsInDesignMode(this)) Translate();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            _timer.Tick -= _timer_Tick;

            if(_mtt != null) {
                _mtt.PropertyChanged         -= mtt_PropertyChanged;
                _mtt.Summary.PropertyChanged -= Summary_PropertyChanged;
            }
        }

        private void Translate() {
        }

        private void SetPosition() {
            Dispatcher.BeginInvoke(new Action(() => {
                // The position text is updated only while registered, so an unregistered player
                // sees no position.
                if(_mtt.Summary.ImRegistered) {
                    lblYourPosition.Text = Dic.Get("TournamentYourPosition") + string.Format(": {0}", _mtt.MyPosition);
                    lblYourPosition.Visibility = Visibility.Visible;
                }

                // For example, 45 active of 120 registered appends ": 45/120" to the translated
                // prefix.
                lblOtherPlayers.Text = Dic.Get("TournamentStillIn") +
                                       string.Format(": {0}/{1}", _mtt.Summary.NbPlayersActive,
                                                     _mtt.Summary.NbPlayerRegistered);
            }));
        }

        public void SetNextBlindTime(Tournament tour) {
            // If the tournament is not running, the stored times, the timer and the labels are
            // left unchanged.
            if(!tour.Summary.IsRunning()) return;

            _dateNextBlind = tour.Summary.DateNextBlindChange;
            _dateNextBreak = tour.Summary.DateNextPause;

            _timer.Start();

            Dispatcher.BeginInvoke(new Action(() => {
                // Uses the same strict comparison as the tick, so the blind label is shown exactly
                // when the tick updates it.
                Util.SetVisible(lblBlindIncrease,
                                tour.Summary.DateNextPause == DateTime.MinValue
                                || tour.Summary.DateNextBlindChange < tour.Summary.DateNextPause);
                Util.SetVisible(lblBreak, tour.Summary.DateNextPause != DateTime.MinValue);
            }));
        }

        private void _timer_Tick(object sender, EventArgs e) {
            // The blind countdown runs while no break is scheduled or the next blind change comes
            // before the next break; an equal or later blind time leaves the label untouched.
            if(_dateNextBreak == DateTime.MinValue || _dateNextBreak > _dateNextBlind) {
                // Example: 125 seconds left gives TotalMinutes 2.08, cast down to 2, and Seconds
                // 5, padded to "05", which shows as "2:05".
                TimeSpan t = _dateNextBlind.Subtract(DateTime.Now);

                // Once the time has passed, the label shows the next-hand text until new times
                // arrive.
                if(t.TotalSeconds < 0)
                    lblBlindIncrease.Text = Dic.Get("TournamentBlindIncreaseNextHand");
                else
                    lblBlindIncrease.Text = Dic.Get("TournamentBlindIncreaseIn") +
                                            string.Format(" {0}:{1}", (int)t.TotalMinutes,
                                                          t.Seconds.ToString().PadLeft(2, '0'));
            }

            // The break countdown runs on its own whenever a break is scheduled, whatever the
            // blind time is.
            if(_dateNextBreak != DateTime.MinValue) {
                TimeSpan t = _dateNextBreak.Subtract(DateTime.Now);

                if(t.TotalSeconds < 0)
                    lblBreak.Text = Dic.Get("TournamentGameBreakNextHand");
                else
                    lblBreak.Text = Dic.Get("TournamentGameBreakIn") + string.Format(" {0}:{1}", (int)t.TotalMinutes,
                                                                                     t.Seconds.ToString().PadLeft(2,
                                                                                         '0'));
            }
        }

        public void SetMtt(Tournament mtt) {
            _mtt = mtt;

            // The event subscriptions happen inside the dispatched callback, so events can reach
            // SetPosition only after the control is visible.
            Dispatcher.BeginInvoke(new Action(() => {
                Visibility           =  Visibility.Visible;
                mtt.PropertyChanged  += mtt_PropertyChanged;
                mtt.Summary.PropertyChanged += Summary_PropertyChanged;

                SetPosition();

                // The position label is hidden while unregistered; SetPosition shows it again once
                // registered.
                if(!mtt.Summary.ImRegistered) lblYourPosition.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// Any summary change refreshes the text, because registration and the player counts both
        /// live on the summary.
        /// </summary>
        private void Summary_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            SetPosition();
        }

        private void mtt_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only MyPosition changes on the tournament itself trigger a refresh.
            if(e.PropertyName == "MyPosition") SetPosition();
        }

        /// <summary>
        /// Hides both countdown labels through the dispatcher without changing the stored times.
        /// </summary>
        public void HideTimers() {
            Util.SetVisibleDispatch(lblBlindIncrease, false);
            Util.SetVisibleDispatch(lblBreak, false);
        }
    }
}
