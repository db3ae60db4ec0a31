/*
 * Shows the lobby window for one tournament and keeps it in step with the server's live data. The
 * constructor only stores the lobby, so Init must run before the window is used. Init subscribes
 * to change events on the Tournament, on its Summary and on CPGE.Current, sends an MTTView
 * request, fills static labels with localized text, binds the state that changes over time, and
 * for multi-table tournaments starts a one-second countdown timer. Most event handlers queue their
 * UI work through Dispatcher.BeginInvoke. Window_Unloaded stops the timer, detaches every handler
 * Init attached and sends an MTTView request with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PokerGame.Common;
using PokerGame.Converters;
using PokerGameServer;

namespace PokerGame
{
    /// <summary>
    /// Interaction logic for WinTournamentLobby.xaml
    /// </summary>
    public partial class WinTournamentLobby : Window
    {
        // Timer do check if tournament started.
        private DispatcherTimer _timerWaitingMtt;

        /// <summary>
        /// Assigned only by Init. It stays null if the window unloads before Init runs, which is
        /// why Window_Unloaded checks it.
        /// </summary>
        public Tournament Tour { get; private set; }
        /// <summary>
        /// Opens table windows through LoadTable, both when the user asks for a table and when the
        /// player's own seat is assigned.
        /// </summary>
        private readonly IWinLobby _lobbyWindow;
        /// <summary>
        /// When true, each refresh of the table list also calls OpenMyTableIfPossible, so the
        /// player's own table opens as soon as seat data arrives after a reconnect.
        /// </summary>
        private bool _reconnect;

        /// <summary>
        /// Does no binding. Init must be called next, because every handler reads Tour.
        /// </summary>
        public WinTournamentLobby(IWinLobby lobbyWindow)
        {
            InitializeComponent();
            _lobbyWindow = lobbyWindow;
        }

        /// <summary>
        /// Handlers are hooked before the view request is sent, so changes that follow the request
        /// reach this window. The password is passed only in this request.
        /// </summary>
        public void Init(Tournament tour, string password, bool reconnect)
        {
            _reconnect = reconnect;
            Tour = tour;
            HookEvents();

            ((MoneyConverter)FindResource("MoneyConverterPlayer")).Currency = Tour.Summary.Currency;

            // Registers this client as a viewer of the tournament. Window_Unloaded sends the
            // matching MTTView with false.
            CPGE.Current.Send(ClientMsg.MTTView(Tour.Id, true, password));
            ucWinMTTDetails1.Init(tour);

            // Top area
            lblInfoMin.Content = tour.Summary.MinPlayers.ToString();
            lblInfoMax.Content = tour.Summary.MaxPlayers.ToString();
            lblName.Text = tour.Summary.Name;
            lblLongDescription.Text = tour.Summary.DescriptionExt;

            // An empty or whitespace-only extended description collapses its label, so no blank
            // row is shown.
            if (string.IsNullOrWhiteSpace(tour.Summary.DescriptionExt))
                lblLongDescription.Visibility = Visibility.Collapsed;

            Title = Dic.Get("GlobalTournament") + " - " + tour.Summary.Name + " #" + tour.Id;
            // The start date is shown in local time. DateTime.MinValue in DateStarting is treated
            // as "no start date" and gives an empty label.
            DateTime dateStart = tour.Summary.DateStarting.ToLocalTime();
            lblDateStart.Content = (tour.Summary.DateStarting == DateTime.MinValue ? "" : Utility.DateTimeToString(dateStart));
            txtAdd.Text = Dic.Get("GlobalWelcomeTo") + "...";

            // MTT Details
            lblActiveTables.Text = lblActiveTablesTitle.Text = Dic.Get("TournamentActiveTables");
            lblTourneyInfo.Text = Dic.Get("TournamentInfo");
            lblPlayersAndPrizes.Text = Dic.Get("TournamentPlayersAndPrizes");
            cmdViewTable.Content = Dic.Get("TournamentViewTable");
            cmdViewMyTable.Content = Dic.Get("TournamentViewMyTable");
            lblAllPlayers.Text = Dic.Get("TournamentAllPlayers");
            lblMTTDetails.Content = Dic.Get("TournamentMTTDetails");
            lblCountdownContext.Content = Dic.Get("TournamentBeginsIn");

            // Grid Header
            colChips.Header = Dic.Get("GlobalChips");
            colPlayers.Header = Dic.Get("GlobalPlayers");
            colPlayerName.Header = Dic.Get("LobbyPlayerName");
            colLow.Header = Dic.Get("LobbyStakesLow");
            colHigh.Header = Dic.Get("LobbyStakesHigh");

            // Labels
            lblMyPositionTitle.Content = Dic.Get("TournamentLobbyMyPosition") + ":";
            lblInfoPlayersRemainingTitle.Content = Dic.Get("TournamentLobbyPlayersRemaining") + ":";
            lblTournamentStacks.Content = Dic.Get("TournamentLobbyTournamentStacks");
            lblInfoStackHighestTitle.Content = Dic.Get("TournamentLobbyHighestStack") + ":";
            lblInfoStackAverageTitle.Content = Dic.Get("TournamentLobbyAverageStack") + ":";
            lblInfoStackLowestTitle.Content = Dic.Get("TournamentLobbyLowestStack") + ":";
            lblRegisteredPlayers.Content = Dic.Get("TournamentLobbyRegisteredPlayers") + ":";
            lblMinimum.Content = Dic.Get("TournamentLobbyMinimumRegistrations") + ":";
            lblMaximum.Content = Dic.Get("TournamentLobbyMaximumRegistrations") + ":";
            lblNbRebuyAddon.Content = Dic.Get("TournamentLobbyRebuyAddon") + ":";
            lblStartingChips.Content = Dic.Get("TournamentLobbyStartingChips") + ":";
            lblChipAddon.Content = Dic.Get("TournamentLobbyAddonChips") + ":";
            lblBlindIncrease.Content = Dic.Get("TournamentLobbyBlindIncrease") + ":";
            lblNbSatelliteTokenGiven.Content = Dic.Get("TournamentLobbySatelliteTokenNb") + ":";
            lblSatelliteTokenValue.Content = Dic.Get("TournamentLobbySatelliteTokenValue") + ":";

            // Late registration
            if (tour.Summary.LateRegistrationDuration > 0)
                lblLateRegistrationTime.Content = string.Format("{0} {1}",
                    tour.Summary.LateRegistrationDuration,
                    Dic.Get("GlobalMinutes"));
            else
                gLateRegistration.Visibility = Visibility.Collapsed;
            // The caption is set even when the whole late-registration group was collapsed above.
            lblLateRegistration.Content = Dic.Get("TournamentLobbyLateRegistration");

            // Buy/Rebuy          
            lblBuyIn.Content = Dic.Get("GlobalEntryFee") + ": " + tour.Summary.EntryFeeStr;
            lblBuyIn.Visibility = Visibility.Visible;
            // The rebuy fee line is shown only when InitialBuyFree is set. In every case the entry
            // fee line stays visible.
            if (tour.Summary.InitialBuyFree)
            {
                lblRebuyAddOn.Visibility = Visibility.Visible;
                lblRebuyAddOn.Content = Dic.Get("GlobalRebuy") + ": " + tour.Summary.RebuyFeeStr;
            }

            // Info
            lblInfoStartingChips.Content = tour.Summary.TournamentStartupChips;
            // Add-on chips are shown as twice the starting stack, for example 1500 starting chips
            // gives 3000.
            lblInfoAddonChips.Content = tour.Summary.TournamentStartupChips * 2;
            lblInfoBlindIncrease.Content = tour.Summary.PeriodDuration + " minutes";

            // Both the add-on caption and its value are collapsed together when the tournament has
            // no add-on.
            if (!tour.Summary.HasAddOn)
                lblInfoAddonChips.Visibility = lblChipAddon.Visibility = Visibility.Collapsed;

            // Rebuy and addon
            if (tour.Summary.ReBuyNbLimit == 0 && !tour.Summary.HasAddOn)
                lblInfoRebuy.Content = Dic.Get("TournamentLobbyNoAddon");
            else
                lblInfoRebuy.Content = string.Format("{0}/{1}",
                    tour.Summary.ReBuyNbLimit, tour.Summary.HasAddOn ? 1 : 0);

            // Satellite
            if (tour.Summary.SatelliteAmount > 0)
            {
                // The satellite group appears only for a positive SatelliteAmount. It shows how
                // many tokens the tournament gives and the value of each.
                gSatelliteTokenGiven.Visibility = Visibility.Visible;
                lblSatelliteNb.Content = tour.NbTokensGiven.ToString();
                lblSatelliteAmount.Content = tour.Summary.SatelliteAmount.FormatNumberWithUnit(tour.Summary.Currency);
            }
            else gSatelliteTokenGiven.Visibility = Visibility.Collapsed;

            // Binds the dynamic parts in this order. BindIsStarted also refreshes registration
            // and, for a running tournament, the stats and table list, before the player's own
            // table may be opened.
            BindNbRegisteredPlayer();
            BindRegistration();
            ucPrizePool.BindPrizePool(tour);
            BindIsStarted();
            OpenMyTableIfPossible();
            DisplayAdd();

            // Sit&Go tournaments get no countdown timer. Their countdown fields are hidden
            // instead.
            if (tour.Summary.Type == TableType.SitnGo)
            {
                AdaptViewForSitnGo();
            }
            else
            {
                // The countdown stays blank until the first tick, one second after the timer
                // starts.
                lblTimeRemaining.Content = null;
                _timerWaitingMtt = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                _timerWaitingMtt.Tick += _timerWaitingMTT_Tick;
                _timerWaitingMtt.Start();
            }
        }

        /// <summary>
        /// Hides the countdown, maximum players, rebuy/add-on and starting-chip rows. It relabels
        /// the minimum as the number of players needed to start.
        /// </summary>
        private void AdaptViewForSitnGo()
        {
            lblCountdownContext.Visibility = lblTimeRemaining.Visibility =
            lblMaximum.Visibility = lblInfoMax.Visibility =
            lblNbRebuyAddon.Visibility = lblInfoRebuy.Visibility =
            lblStartingChips.Visibility = lblInfoStartingChips.Visibility = Visibility.Collapsed;
            lblMinimum.Content = Dic.Get("TournamentLobbyRequiredPlayersToStart") + ":";
        }

        /// <summary>
        /// Opens the player's table only when all three conditions hold: the tournament is running,
        /// the player is registered, and the player is still seated.
        /// </summary>
        private void OpenMyTableIfPossible()
        {
            if (Tour.Summary.IsRunning() && Tour.Summary.ImRegistered && Tour.IsPlayerPlaying(CPGE.Current.MyId))
                _lobbyWindow.LoadTable(null, Tour, Tour.GetIdTableOf(CPGE.Current.MyId));
        }

        /// <summary>
        /// Each subscription here has a matching removal in Window_Unloaded. Any handler left
        /// attached would keep reacting to server messages for a closed window.
        /// </summary>
        private void HookEvents()
        {
            Tour.PropertyChanged += MTT_PropertyChanged;
            Tour.OnDataChange += MTT_OnDataChange;
            Tour.Summary.PropertyChanged += Summary_PropertyChanged;

            CPGE.Current.OnServerMsg += Current_OnServerMsg;
            CPGE.Current.OnSettingChanged += Current_OnSettingChanged;
        }

        /// <summary>
        /// Also runs when Init was never called. That is why the timer and Tour are both
        /// null-checked before use.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_timerWaitingMtt != null)
                _timerWaitingMtt.Stop();

            if (Tour != null)
            {
                Tour.PropertyChanged -= MTT_PropertyChanged;
                Tour.OnDataChange -= MTT_OnDataChange;
                Tour.Summary.PropertyChanged -= Summary_PropertyChanged;
            }

            CPGE.Current.OnServerMsg -= Current_OnServerMsg;
            CPGE.Current.OnSettingChanged -= Current_OnSettingChanged;

            // Ends the viewing session opened in Init. No password is needed to stop viewing.
            if (Tour != null)
                CPGE.Current.Send(ClientMsg.MTTView(Tour.Id, false, null));
        }

        #region Text Additionnal

        /// <summary>
        /// Plays the tournament banner text with a typewriter effect that takes 70 ms per
        /// character, so 50 characters take 3.5 seconds. Empty text gives a zero duration.
        /// </summary>
        private void DisplayAdd()
        {
            var text = SettingsLocal.Current.AddTextTournaments;
            var duration = TimeSpan.FromMilliseconds(70 * text.Length);
            text.TypewriteTextblock(txtAdd, duration);
        }

        /// <summary>
        /// A settings change replays the banner with the current AddTextTournaments text. The call
        /// is queued onto the window's dispatcher.
        /// </summary>
        private void Current_OnSettingChanged()
        {
            Dispatcher.BeginInvoke(new Action(DisplayAdd));
        }

        #endregion

        #region Binding

        /// <summary>
        /// Computes stack stats only from players whose Chips is above zero. The average is
        /// truncated to an int, so stacks of 1000 and 1001 average to 1000. When nobody has chips,
        /// all three labels are cleared.
        /// </summary>
        private void BindStatsRunning()
        {
            BindMyPosition();

            List<PositionPlayerChips> chips = Tour.Where(p => p.Chips > 0).ToList();
            if (chips.Any())
            {
                lblInfoStackLowest.Content = chips.Min(p => p.Chips);
                lblInfoStackAverage.Content = (int)chips.Average(p => p.Chips);
                lblInfoStackHighest.Content = chips.Max(p => p.Chips);
            }
            else
                lblInfoStackLowest.Content = lblInfoStackAverage.Content = lblInfoStackHighest.Content = null;

            // Players remaining comes from the summary's lobby count, not from the number of
            // stacks above zero.
            lblInfoPlayersRemaining.Content = Tour.Summary.PlayerCountLobby;
            UpdateTableListing();
        }

        private void BindMyPosition()
        {
            // A position of 0 means no position, so the label is left blank.
            lblMyPosition.Content = Tour.MyPosition != 0 ? Tour.MyPosition.ToString() : null;
        }

        private void BindIsStarted()
        {
            // IsRunning chooses between the started and not-started info panels. The registration
            // button is rebound in either case.
            if (Tour.Summary.IsRunning())
            {
                // Tournament has started
                gInfoNotStarted.Visibility = Visibility.Collapsed;
                gInfoStarted.Visibility = Visibility.Visible;
                lblTimeRemaining.Visibility = Visibility.Collapsed;
                divMyPositionAndPlayersRemaining.Visibility = Visibility.Visible;
                // A viewer who is not registered has no position, so both the caption and its
                // value are hidden.
                if (!Tour.Summary.ImRegistered)
                    lblMyPositionTitle.Visibility = lblMyPosition.Visibility = Visibility.Collapsed;

                BindStatsRunning();
                // Uses Tour.MyId to decide whether the "view my table" button appears. The timer
                // tick can later set this visibility again based on Status2.
                cmdViewMyTable.SetVisible(Tour.IsPlayerPlaying(Tour.MyId));
                UpdateTableListing();
            }
            else
            {
                // Not started yet
                divMyPositionAndPlayersRemaining.Visibility = Visibility.Collapsed;
                gInfoNotStarted.Visibility = Visibility.Visible;
                gInfoStarted.Visibility = Visibility.Collapsed;
            }

            // The banner text is shown only while registration is open or after cancellation.
            txtAdd.SetVisible(Tour.Summary.Status2 == TournamentStatus2.RegistrationOpen || Tour.Summary.Status2 == TournamentStatus2.Canceled);
            BindRegistration();
        }

        /// <summary>
        /// Each second, sets the countdown caption and value from Status2. Hidden or Announced
        /// counts down to DateRegisterAt, RegistrationOpen counts down to DateStarting, and late
        /// registration counts down to DateRegisterUntil. A status not listed here leaves the
        /// labels unchanged.
        /// </summary>
        void _timerWaitingMTT_Tick(object sender, EventArgs e)
        {
            switch (Tour.Summary.Status2)
            {
                case TournamentStatus2.Hidden:
                case TournamentStatus2.Announced:
                    cmdViewMyTable.Visibility = Visibility.Collapsed;
                    lblCountdownContext.Content = Dic.Get("TournamentRegistrationBegin");
                    lblTimeRemaining.Content = Util.TimeRemainingSinceDate(Tour.Summary.DateRegisterAt);
                    break;
                case TournamentStatus2.RegistrationOpen:
                    cmdViewMyTable.Visibility = Visibility.Collapsed;
                    lblCountdownContext.Content = Dic.Get("TournamentBegin");
                    lblTimeRemaining.Content = Util.TimeRemainingSinceDate(Tour.Summary.DateStarting);
                    break;
                case TournamentStatus2.RunningWithLateRegistration:
                    cmdViewMyTable.Visibility = Visibility.Visible;
                    if (Tour.Summary.CanRegister())
                    {
                        lblCountdownContext.Content = Dic.Get("TournamentLobbyLateRegistrationCountdown");
                        // The remaining late-registration time is the registration deadline minus
                        // DateTime.Now, formatted by TimeSpanToString.
                        lblTimeRemaining.Content = (Tour.Summary.DateRegisterUntil - DateTime.Now).TimeSpanToString();
                        lblTimeRemaining.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        lblCountdownContext.Content = Dic.Get("LobbyRegistrationRunning");
                        lblTimeRemaining.Content = null;
                    }
                    break;
                // Unlike the other cases, this one does not clear lblTimeRemaining, so its last
                // value stays.
                case TournamentStatus2.RunningRegistrationClosed:
                    cmdViewMyTable.Visibility = Visibility.Visible;
                    lblCountdownContext.Content = Dic.Get("LobbyRegistrationRunning");
                    break;
                case TournamentStatus2.Completed:
                    cmdViewMyTable.Visibility = Visibility.Collapsed;
                    lblCountdownContext.Content = Dic.Get("LobbyRegistrationCompleted");
                    lblTimeRemaining.Content = null;
                    break;
                case TournamentStatus2.Canceled:
                    cmdViewMyTable.Visibility = Visibility.Collapsed;
                    lblCountdownContext.Content = Dic.Get("LobbyRegistrationCanceled");
                    lblTimeRemaining.Content = null;
                    break;
            }
        }

        /// <summary>
        /// The minimum count turns red while registrations are below MinPlayers, for example 3
        /// registered against a minimum of 6. A new brush is created on every call.
        /// </summary>
        private void BindNbRegisteredPlayer()
        {
            lblInfoRegistered.Content = Tour.Summary.NbPlayerRegistered.ToString();
            lblInfoMin.Foreground = Tour.Summary.NbPlayerRegistered < Tour.Summary.MinPlayers ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// The button reads Register or Unregister from ImRegistered. Re-entry replaces that label
        /// with Join. The button is visible if the player can register, can unregister, or can
        /// re-enter.
        /// </summary>
        private void BindRegistration()
        {
            cmdRegister.Content = Tour.Summary.ImRegistered ? Dic.Get("LobbyUnRegister") : Dic.Get("LobbyRegister");

            // Re-entry requires all three: the tournament is running, OptionReEntry is set, and a
            // late-registration window exists.
            bool reEntry = Tour.Summary.IsRunning() && Tour.Summary.OptionReEntry && Tour.Summary.LateRegistrationDuration > 0;
            if (reEntry)
                cmdRegister.Content = Dic.Get("LoginJoin");

            cmdRegister.SetVisible((Tour.Summary.CanRegister() || Tour.Summary.CanUnRegister()) || reEntry);
        }

        /// <summary>
        /// A confirmation with No as the default appears only when unregistering is not allowed and
        /// the player is not yet registered. Declining returns before anything is sent.
        /// </summary>
        private void cmdRegister_Click(object sender, RoutedEventArgs e)
        {
            if (Tour.Summary.OptionCannotUnregister && !Tour.Summary.ImRegistered)
                if (WPFMessageBox.Show(this, Dic.Get("LobbyRegisterQuestion"), Dic.Get("LobbyRegister"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return;

            // The wait cursor is cleared later when ImRegistered changes, when any Tournament
            // property changes, or when an Error message arrives.
            Cursor = Cursors.Wait;
            bool reEntry = Tour.Summary.IsRunning() && Tour.Summary.OptionReEntry && Tour.Summary.LateRegistrationDuration > 0;
            // Sends true to register and false to unregister. During re-entry it sends true even
            // if the player is already registered. The non-short-circuit | gives the same result
            // as || here.
            CPGE.TournamentRegister(Tour.Id, !Tour.Summary.ImRegistered | reEntry);
        }
        #endregion

        #region Tables

        /// <summary>
        /// Update chips at each table 
        /// </summary>
        private void UpdateTableListing()
        {
            // Update Table Count Title
            var tables = Tour.GetTablesChips();
            // The title shows the number of active tables, for example "Active tables: 4". It uses
            // the same localized caption as the header.
            lblActiveTablesTitle.Text = string.Format("{0}: {1}", Dic.Get("TournamentActiveTables"), tables.Count);

            // Try to set the selected index again after the update
            int oldSelect = gTables.SelectedIndex;

            // Update listing
            gTables.ItemsSource = tables;
            // The old index is restored only if it is still in range. With an old index of 4 and
            // only 3 tables, the selection left by the rebind is kept instead.
            if (gTables.Items.Count > oldSelect)
                gTables.SelectedIndex = oldSelect;

            // If there is no selected index (new binding)
            if (gTables.SelectedIndex == -1 && gTables.Items.Count > 0)
                gTables.SelectedIndex = 0;

            // Update player at selected table
            UpdateListPlayerOfSelectedTable();

            // After a reconnect, every refresh of the listing tries again to open the player's
            // table.
            if (_reconnect)
                OpenMyTableIfPossible();
        }

        private void gTables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the player grid showing the table that is currently selected.
            UpdateListPlayerOfSelectedTable();
        }

        /// <summary>
        /// With no selection, only the view button is hidden. The player grid keeps its previous
        /// contents.
        /// </summary>
        private void UpdateListPlayerOfSelectedTable()
        {
            if (gTables.SelectedIndex == -1)
            {
                cmdViewTable.Visibility = Visibility.Collapsed;
                return;
            }

            // If the selected item is not a TableChips, the player grid is not refreshed, but the
            // grid and button are still made visible.
            if (gTables.Items[gTables.SelectedIndex] is TableChips table)
                gPlayers.ItemsSource = Tour.GetPlayersAtTable(table.IdTable);
            gPlayers.Visibility = Visibility.Visible;
            cmdViewTable.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only a double-click that lands on a row opens a table. It reuses the view handler and
        /// passes null event args, which that handler does not read.
        /// </summary>
        private void gTables_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid && e.OriginalSource is DependencyObject)
                if (Util.GetSelectedIndexFromDoubleClick((DataGrid)sender, (DependencyObject)e.OriginalSource) != -1)
                    cmdViewTable_Click(sender, null);
        }

        /// <summary>
        /// Opens a table only when a row is selected and its item is a TableChips.
        /// </summary>
        private void cmdViewTable_Click(object sender, RoutedEventArgs e)
        {
            if (gTables.SelectedIndex == -1)
                return;
            if (gTables.Items[gTables.SelectedIndex] is TableChips table)
                _lobbyWindow.LoadTable(null, Tour, table.IdTable);
        }

        /// <summary>
        /// A table id of 0 means the player has no seat, so nothing opens.
        /// </summary>
        private void cmdViewMyTable_Click(object sender, RoutedEventArgs e)
        {
            // Open my table
            int idTable = Tour.GetIdTableOf(Tour.MyId);
            if (idTable != 0) _lobbyWindow.LoadTable(null, Tour, idTable);
        }

        #endregion

        #region Events CPGE


        /// <summary>
        /// Only chip changes trigger a stats refresh, queued on the dispatcher. Other change kinds
        /// are ignored here.
        /// </summary>
        void MTT_OnDataChange(Tournament sender, TournamentChange change)
        {
            // Update ranking stats
            if (change == TournamentChange.Chips)
                Dispatcher.BeginInvoke(new Action(BindStatsRunning));
        }

        /// <summary>
        /// Messages for another tournament are dropped. An IdTournament of 0 is handled as applying
        /// to this window.
        /// </summary>
        void Current_OnServerMsg(CPGE sender, ServerMsg msg)
        {
            if (msg.IdTournament != Tour.Id && msg.IdTournament != 0)
                return;

            switch (msg.Type)
            {
                // Every table assignment refreshes the listing. Only an assignment of this
                // client's player also tries to open the player's own table.
                case ServerMsgType.MTTTableAssigned:
                    // all players on tournament lobby
                    if (msg.IdPlayer == sender.MyId)
                        Dispatcher.BeginInvoke(new Action(OpenMyTableIfPossible));
                    Dispatcher.BeginInvoke(new Action(UpdateTableListing));
                    break;

                // Info and chip purchases can change the prize pool, so it is rebound from Tour.
                case ServerMsgType.Info:
                case ServerMsgType.PlayerBuyChips:
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ucPrizePool.BindPrizePool(Tour);
                    }));
                    break;

                // Only the cursor reset is queued on the dispatcher. The message boxes below are
                // shown directly from this handler.
                case ServerMsgType.Error:
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Cursor = null;
                    }));

                    // Error codes other than these three only reset the cursor and are not marked
                    // handled.
                    switch ((Error)msg.Value)
                    {
                        case Error.SameComputer:
                            WPFMessageBox.Show(this, Dic.Get("ErrorSameComputer"), Dic.Get("GlobalError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            msg.Handled();
                            break;

                        case Error.TournamentRegistrationRequestDeposit:
                            msg.Handled();
                            WPFMessageBox.Show(this, Dic.Get("LobbyPlayersWithDepositOnly"), Dic.Get("GlobalError"), MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;

                        case Error.TournamentRegistrationRequireRakeback:
                            msg.Handled();
                            WPFMessageBox.Show(this, Dic.Get("LobbyPlayersWithRakebackOnly"), Dic.Get("GlobalError"), MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Dispatches on property-name strings, which must match the names Summary raises. Names
        /// not listed here are ignored.
        /// </summary>
        void Summary_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A start date, blind level or status change can switch between the started and
                // not-started panels.
                case "DateStarting":
                case "BlindLevel":
                case "Status2":
                    Dispatcher.BeginInvoke(new Action(BindIsStarted));
                    break;

                // Registration, rebuy and add-on counts change the prize pool, so both the pool
                // and the registered count are rebound.
                case "NbPlayerRegistered":
                case "NbRebuyUsed":
                case "NbAddonUsed":
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ucPrizePool.BindPrizePool(Tour);
                    }));
                    Dispatcher.BeginInvoke(new Action(BindNbRegisteredPlayer));
                    break;
                // Active player changes refresh only the registered count and its red or white
                // minimum colour.
                case "NbPlayersActive":
                    Dispatcher.BeginInvoke(new Action(BindNbRegisteredPlayer));
                    break;
                // A confirmed registration change clears the wait cursor, rebinds the button and
                // may open the player's table at once.
                case "ImRegistered":
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Cursor = null;
                        BindRegistration();
                        OpenMyTableIfPossible();
                    }));
                    break;
            }
        }

        /// <summary>
        /// Any tournament property change clears the wait cursor. Only TableCount and MyPosition
        /// trigger a rebind.
        /// </summary>
        void MTT_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Cursor = null;
                switch (e.PropertyName)
                {
                    case "TableCount":
                        UpdateTableListing();
                        break;

                    case "MyPosition":
                        BindMyPosition();
                        break;
                }
            }));
        }
        #endregion
    }
}
