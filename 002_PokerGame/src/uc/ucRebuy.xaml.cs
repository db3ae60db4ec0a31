/*
 * Runs a tournament rebuy or re-entry dialog. DisplayRebuy or DisplayReEntry stores the table and
 * sets up the buttons and labels, then queues Display, which fills the fee labels and makes the
 * control visible. For a rebuy with a deadline, a one-second DispatcherTimer counts down to it,
 * and SetTimeOver disables both rebuy buttons once it passes. Each button handler hides the
 * control and sends a message through CPGE.Current built from the table and tournament ids, so one
 * of the two Display methods must have run before any click.
 */
using PokerGameServer;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucRebuy.xaml
    /// </summary>
    public partial class ucRebuy : UserControl
    {
        #region Members

        /// <summary>
        /// One timer per dialog showing, replaced on every DisplayRebuy after the previous one is
        /// stopped.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Deadline in local time. DateTime.MinValue means there is no deadline, so no countdown
        /// runs.
        /// </summary>
        private DateTime _untilLocal;
        private bool _timerOver = false;
        private Table _table;
        /// <summary>
        /// True when DisplayRebuy got a deadline argument. This enables auto-rebuy and makes Cancel
        /// send a decline message.
        /// </summary>
        private bool _isPlayerOutOfMoney = false;
        private enum ActionType { Rebuy, ReEntry }

        #endregion

        #region Constructor
        public ucRebuy()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
                Translate();
        }
        #endregion

        #region Methods

        private void Translate()
        {
            Util.AppropriateFont(lblTitle, 10, 24, lblTitle.Width);
            lblTextAvailableMoney.Content = Dic.Get("GlobalAvailable");
            lblOtherTableText.Content = Dic.Get("ReloadOnOtherTables");
            lblHouseFeeText.Content = Dic.Get("TournamentHouseFee");
            lblTotalText.Content = Dic.Get("GlobalTotal");
            cmdCancel.Content = Dic.Get("GlobalCancel");
            cmdRebuy.Content = Dic.Get("GlobalRebuy");
            cmdRebuy2X.Content = Dic.Get("GlobalRebuy2X");
            cmdReEntry.Content = Dic.Get("GlobalReEntry");
        }

        /// <summary>
        /// Both id properties read _table, so they are valid only after a Display method has set
        /// it.
        /// </summary>
        private int IdTable
        {
            get { return _table.Id; }
        }
        private int IdTournament
        {
            get { return _table.Tour.Id; }
        }

        /// <summary>
        /// untilGmt is converted to local time when given. Otherwise the deadline comes from the
        /// tournament summary's DateRebuyUntil.
        /// </summary>
        public void DisplayRebuy(Table table, DateTime? untilGmt = default(DateTime?))
        {
            _isPlayerOutOfMoney = untilGmt.HasValue;
            _table = table;

            // _table is already stored at this point, so it stays set even when the method returns
            // early because there is no local player.
            Player player = table.Me;
            if (player == null)
                return;
            if (untilGmt.HasValue)
            {
                _untilLocal = untilGmt.Value.ToLocalTime();
            }
            else if(!_isPlayerOutOfMoney)
            {
                _untilLocal = _table.Tour.Summary.DateRebuyUntil;
            }
            cmdReEntry.Visibility = Visibility.Collapsed;
            cmdRebuy.Visibility = Visibility.Visible;

            Display(ActionType.Rebuy);
            lblNbRebuyUsed.Content = player.NbRebuy;
            var tourSummary = table.Tour.Summary;
            bool rebuyAllowedByPlayerCount = player.NbRebuy < tourSummary.ReBuyNbLimit;
            lblNbRebuyUsed.Foreground = rebuyAllowedByPlayerCount ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Red;


            // Stops any countdown from an earlier showing so that two timers never tick against
            // the same labels.
            if (_timer != null)
                _timer.Stop();
            if (_untilLocal != DateTime.MinValue)
            {
                _timerOver = false;
                // A deadline already in the past calls SetTimeOver at once, which sets _timerOver.
                // The enable checks below then keep both buttons disabled.
                if (_untilLocal < DateTime.Now)
                {
                    SetTimeOver();
                }
                else
                {
                    // This DispatcherTimer constructor starts the timer immediately. The first
                    // tick comes one second later, so the remaining time is blank or stale until
                    // then.
                    _timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Render, (o, args) => TimerTick(), this.Dispatcher);
                }
            }
            lblTimeRemaining.Foreground = !_timerOver ? System.Windows.Media.Brushes.Lime : System.Windows.Media.Brushes.Red;

            var moneyOtherTable = CPGE.Current.GetMoneyBalance(table.Currency, AccountType.CashOnTable);
            // Removes what this tournament's own buy-ins have consumed from cash on tables. For
            // example, a fee of 10 with 2 rebuys and 1 add-on subtracts 10 × 4 = 40. Only a
            // positive remainder shows the other-tables row.
            moneyOtherTable -= (tourSummary.EntryFeeWithHouseFee * (1 + player.NbRebuy + player.NbAddOn));
            lblOtherTableValue.Content = Formatting.FormatNumberWithUnit(moneyOtherTable, table.Currency, FormatingMode.DisplayZero);
            Util.SetVisible(divOnTables, moneyOtherTable > 0);

            // For example, a threshold of 1500 and startup chips of 3000 give 4500. Under double
            // rebuy, the single rebuy is allowed up to this higher stack.
            var maxChipsForRebuy = tourSummary.ReBuyThreshold + tourSummary.TournamentStartupChips;
            var moneyAvailable = CPGE.Current.GetMoneyBalance(table.Currency, AccountType.CashAvailable);
            bool isAllowed = player.Money <= tourSummary.ReBuyThreshold;
            bool isAllowedDoubleRebuy = player.Money <= maxChipsForRebuy;
            // The single rebuy needs one fee available, no expired deadline, rebuys left under
            // ReBuyNbLimit, and a chip count within the limit that applies to the mode.
            if (tourSummary.DoubleRebuy)
            {
                cmdRebuy.IsEnabled = ((moneyAvailable >= tourSummary.EntryFeeWithHouseFee) && !_timerOver) && rebuyAllowedByPlayerCount && isAllowedDoubleRebuy;
            }
            else
            {
                cmdRebuy.IsEnabled = ((moneyAvailable >= tourSummary.EntryFeeWithHouseFee) && !_timerOver) && rebuyAllowedByPlayerCount && isAllowed;
            }
            
            Util.SetVisible(cmdRebuy2X, tourSummary.DoubleRebuy);
            // The 2X button needs twice the fee and always uses the plain threshold, not the
            // raised one. It is enabled even when hidden, but visibility decides whether it can be
            // clicked.
            cmdRebuy2X.IsEnabled = (moneyAvailable >= tourSummary.EntryFeeWithHouseFee * 2) && !_timerOver && rebuyAllowedByPlayerCount && isAllowed;

            lblThreshold.Visibility = Visibility.Collapsed;

            // Auto-rebuy runs only when the player is out of chips. 2X takes precedence over
            // single, and the buttons' enabled state is not checked here. The click is queued
            // after Display's, so the dialog it closes stays closed.
            if (_isPlayerOutOfMoney)
            {
                if (SettingsUser.Current.AutoRebuy2XTournament)
                {
                    Dispatcher.BeginInvoke(new Action(() => cmdRebuy2X_Click(null, null)));
                }
                else if (SettingsUser.Current.AutoRebuyTournament)
                {
                    Dispatcher.BeginInvoke(new Action(() => cmdRebuy_Click(null, null)));
                }
            }            
            // Only the first matching reason is shown. The expired-period message is skipped when
            // the dialog was opened with a deadline argument.
            if (!_isPlayerOutOfMoney && tourSummary.ReBuyPeriod < tourSummary.BlindLevel)
            {
                lblThreshold.Visibility = Visibility.Visible;
                lblThreshold.Text = "The period of time to Rebuy has expired.";
            }
            else if (tourSummary.DoubleRebuy && !isAllowedDoubleRebuy)
            {
                lblThreshold.Visibility = Visibility.Visible;
                lblThreshold.Text = string.Format("Rebuy are allowed for player with less than {0} chips. You currently have {1} chips", maxChipsForRebuy, player.Money);
            }
            else if (!tourSummary.DoubleRebuy && !isAllowed)
            {
                lblThreshold.Visibility = Visibility.Visible;
                lblThreshold.Text = string.Format("Rebuy are allowed for player with less than {0} chips. You currently have {1} chips", tourSummary.ReBuyThreshold, player.Money);
            }

        }

        /// <summary>
        /// Shows the re-entry button in place of the rebuy buttons; DisplayRebuy shows the rebuy
        /// button again, and double rebuy the 2X one.
        /// </summary>
        public void DisplayReEntry(Table table, int nbReEntryAlreadyUsed)
        {
            // Cancelling a re-entry declines no rebuy.
            _isPlayerOutOfMoney = false;
            // Storing the table is needed because the click handler and the queued Display both
            // read _table.
            _table = table;
            cmdRebuy.Visibility = Visibility.Collapsed;
            cmdRebuy2X.Visibility = Visibility.Collapsed;
            cmdReEntry.Visibility = Visibility.Visible;
            Display(ActionType.ReEntry);
            lblNbRebuyUsed.Content = nbReEntryAlreadyUsed;
            // The countdown label and threshold message are hidden, but any timer left from a
            // rebuy showing is not stopped here.
            lblTimeRemainingText.Visibility = Visibility.Collapsed;
            lblThreshold.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The work is queued on the dispatcher, so it runs after the calling method returns and
        /// reads _table as it is at that moment. The control becomes visible only when this runs.
        /// </summary>
        private void Display(ActionType actionType)
        {
            this.Dispatcher.BeginInvoke(new Action(()=> {
                TournamentSummary tourSummary = _table.Tour.Summary;

                string title = null;
                switch (actionType)
                {
                    case ActionType.Rebuy:
                        title = Dic.Get("GlobalRebuy");
                        break;
                    case ActionType.ReEntry:
                        title = Dic.Get("GlobalReEntry");
                        break;                
                }
                lblNbRebuyAllowed.Content = tourSummary.ReBuyNbLimit;

                lblTitle.Text = title;
                lblFeeText.Content = title;
                // The row captions reuse the translated title. For example, for a re-entry they
                // show the re-entry word in "Nb … allowed" and "Nb … used".
                lblNbRebuyAllowedText.Content = string.Format("Nb {0} allowed", title);
                lblNbRebuyUsedText.Content = string.Format("Nb {0} used", title);

                lblEntryFee.Content = Formatting.FormatNumberWithUnit(tourSummary.EntryFee, _table.Currency, FormatingMode.None);
                // The displayed house fee is forced to 0 when OptionNoFeesOnRebuyAndAddOn is set.
                lblHouseFee.Content = Formatting.FormatNumberWithUnit(tourSummary.OptionNoFeesOnRebuyAndAddOn ? 0 : tourSummary.HouseFee, _table.Currency, FormatingMode.DisplayZero);
                lblTotal.Content = Formatting.FormatNumberWithUnit(tourSummary.RebuyFeeWithHouseFee, _table.Currency, FormatingMode.None);

                var moneyAvailable = CPGE.Current.GetMoneyBalance(_table.Currency, AccountType.CashAvailable);

                lblAvailable.Content = Formatting.FormatNumberWithUnit(moneyAvailable, _table.Currency, FormatingMode.DisplayZero);
                // Red marks a balance below one entry fee including house fee, which is the same
                // test used to enable the rebuy button.
                lblAvailable.Foreground = moneyAvailable >= tourSummary.EntryFeeWithHouseFee ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Red;
                this.Visibility = Visibility.Visible;
            }));            
        }



        /// <summary>
        /// Called once per second by the timer. After the deadline it switches to the time-over
        /// state and stops itself, so it fires at most once past the deadline.
        /// </summary>
        private void TimerTick()
        {
            if (_untilLocal < DateTime.Now)
            {
                SetTimeOver();
                _timer.Stop();
            }
            else
            {
                lblTimeRemaining.Content = Util.TimeSpanToString(_untilLocal.Subtract(DateTime.Now));
            }
        }

        /// <summary>
        /// Disabling the buttons here covers the case where the deadline passes while the dialog is
        /// open, after DisplayRebuy has already enabled them.
        /// </summary>
        private void SetTimeOver()
        {
            lblTimeRemaining.Content = Dic.Get("TournamentLobbyTimeOver");
            lblTimeRemaining.Foreground = System.Windows.Media.Brushes.Red;
            _timerOver = true;
            cmdRebuy.IsEnabled = false;
            cmdRebuy2X.IsEnabled = false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Auto-rebuy calls this handler with null arguments, and the handler uses neither
        /// argument. The value 1 is the rebuy count sent with the table and tournament ids.
        /// </summary>
        private void cmdRebuy_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            CPGE.Current.Send(ClientMsg.BuyChips(IdTable, 1, IdTournament));
        }

        private void cmdReEntry_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            // A re-entry sends a tournament registration rather than a chip purchase.
            CPGE.Current.Send(ClientMsg.MTTRegister(IdTournament, true));
        }

        private void cmdRebuy2X_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            // Same message as the single rebuy, with a count of 2.
            CPGE.Current.Send(ClientMsg.BuyChips(IdTable, 2, IdTournament));

        }
        
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            // A message with a count of -1 is sent only when the dialog was opened for a player
            // out of chips. Cancelling in any other case just hides the control.
            if (_isPlayerOutOfMoney)
            {
                CPGE.Current.Send(ClientMsg.BuyChips(IdTable, -1, IdTournament));
            }
        }

        #endregion
    }
}
