/*
 * Runs the lobby window. The constructor binds the two grids to CPGE.Current's summary collections
 * and subscribes to its events, and each handler does its UI work through Dispatcher.BeginInvoke.
 * After login, OnConnected runs the filter once, which asks the server for tables and tournaments
 * of the chosen currency, variant and seats. Double-clicks, password answers and tournament table
 * assignments open table or tournament windows, reusing a window already open for the same table
 * or tournament. The other buttons open the cashier history, exchange, find-player, how-to-play
 * and phone windows, and closing the lobby shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PokerGame.Common;
using PokerGameServer;

namespace PokerGame
{
    /// <summary>
    /// The main window: connects (ucConnecting), logs in, lists the ring tables and tournaments
    /// of the chosen currency and opens their windows.
    /// </summary>
    public partial class WinLobby : Window, IWinLobby
    {
        /// <summary>
        /// Indexed by cbVariant.SelectedIndex, so its order must match the names Translate sets:
        /// any, hold'em, Omaha (both Omaha flags together), seven stud.
        /// </summary>
        private static readonly RefreshTableOption[] Variants = { RefreshTableOption.VariantAny, RefreshTableOption.VariantHoldem, RefreshTableOption.VariantOmaha | RefreshTableOption.VariantOmahaHiLow, RefreshTableOption.Variant7Stud };
        /// <summary>
        /// Indexed by cbSeats.SelectedIndex, and its order matches the items "all", "2", "6" and
        /// "9" set in Translate.
        /// </summary>
        private static readonly NumberOfSeats[] Seats = { NumberOfSeats.SeatsAll, NumberOfSeats.Seats2, NumberOfSeats.Seats6, NumberOfSeats.Seats9 };

        public WinLobby()
        {
            InitializeComponent();
            Translate();
            // The grids bind straight to CPGE.Current's collections, and Filter_Changed does not
            // set them again.
            gridTables.ItemsSource = CPGE.Current.RingTablesSummaries;
            gridTournaments.ItemsSource = CPGE.Current.TournamentsSummaries;

            // Closing this window ends the application (Window_Closed), so these subscriptions
            // last as long as the client runs.
            CPGE.Current.OnSettingChanged += Current_OnSettingChanged;
            CPGE.Current.OnConnected += Current_OnConnected;
            CPGE.Current.OnServerMsg += Current_OnServerMsg;
            CPGE.Current.OnCustomMessage += Current_OnCustomMessage;
        }

        private void Translate()
        {
            Title = Dic.Get("LobbyTitle");
            lblUsername.Content = Dic.Get("LoginUsername");
            lblPassword.Content = Dic.Get("LoginPassword");
            cmdLogin.Content = Dic.Get("LoginConnect");
            tabRing.Header = Dic.Get("LobbyRingTables");
            tabTournaments.Header = Dic.Get("LobbyTournaments");
            chkHideFull.Content = Dic.Get("LobbyHideFull");
            cmdRefresh.Content = Dic.Get("LobbyRefresh");
            cmdCashier.Content = Dic.Get("CashierHistory");
            cmdExchange.Content = Dic.Get("LobbyExchange");
            cmdFindPlayer.Content = Dic.Get("LobbyFindPlayer");
            cmdHowToPlay.Content = Dic.Get("LobbyHowToPlay");
            cmdPhone.Content = Dic.Get("LobbyPhoneVerification");
            cbVariant.ItemsSource = new[] { Dic.Get("LobbyVariantAny"), "Texas Hold'em", "Omaha", "7 Card Stud" };
            cbSeats.ItemsSource = new[] { Dic.Get("LobbySeatsAll"), "2", "6", "9" };
            // Index 0 selects the any-variant and all-seats entries, which Filter_Changed maps to
            // VariantAny and SeatsAll.
            cbVariant.SelectedIndex = cbSeats.SelectedIndex = 0;
            colTableName.Header = colTourName.Header = Dic.Get("LobbyName");
            colTableVariant.Header = Dic.Get("LobbyVariant");
            colTableLimit.Header = Dic.Get("LobbyLimit");
            colTableBlinds.Header = Dic.Get("LobbyBlinds");
            colTablePlayers.Header = colTourPlayers.Header = Dic.Get("GlobalPlayers");
            colTableSeats.Header = Dic.Get("LobbySeats");
            colTableWaiting.Header = Dic.Get("TableWaitingInfo");
            colTourType.Header = Dic.Get("GlobalType");
            colTourStart.Header = Dic.Get("GlobalDate");
            colTourFee.Header = Dic.Get("GlobalEntryFee");
            colTourStatus.Header = Dic.Get("GlobalStatus");
        }

        /// <summary>
        /// Falls back to the settings' RealMoney currency when SelectedItem is null or not a
        /// Currency, for example before the currency list arrives.
        /// </summary>
        private Currency SelectedCurrency => cbCurrency.SelectedItem as Currency? ?? SettingsLocal.Current.RealMoney;

        private void Current_OnSettingChanged()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Each settings change replaces the list and selects the first currency again, so
                // the user's earlier choice is not kept.
                cbCurrency.ItemsSource = SettingsLocal.Current.Currencies;
                cbCurrency.SelectedIndex = 0;
            }));
        }

        private void cmdLogin_Click(object sender, RoutedEventArgs e)
        {
            // Only sends the login. Success comes back through OnConnected, and a refusal comes
            // back as a ConnectResponse whose ErrorCode Current_OnServerMsg shows.
            CPGE.Current.Connect(txtUsername.Text.Trim(), txtPassword.Password, SettingsProgram.Name);
        }

        private void Current_OnConnected(CPGE sender, MemberProfile profile)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Hides the login form, enables the lobby, then runs the filter once so the first
                // lists are requested without any user action.
                Util.SetVisible(borderLogin, false);
                dpLobby.IsEnabled = true;
                Filter_Changed(this, null);
            }));
        }

        private void Current_OnServerMsg(CPGE sender, ServerMsg msg)
        {
            // Each message takes at most one branch of this chain. A tournament table assignment
            // opens a window only when it is for this player and GetMtt knows the tournament, and
            // msg.Value then carries the table id.
            if (msg.Type == ServerMsgType.PlayerBalance)
                Dispatcher.BeginInvoke(new Action(ShowBalance));
            else if (msg.Type == ServerMsgType.ConnectResponse && msg.ErrorCode != Error.NoError)
                Dispatcher.BeginInvoke(new Action(() =>
                    tbLoginError.Text = Dic.Get(msg.ErrorCode.ToString())));
            else if (msg.Type == ServerMsgType.MTTTableAssigned && msg.IdPlayer == sender.MyId && sender.GetMtt(msg.IdTournament) is Tournament tour)
                Dispatcher.BeginInvoke(new Action(() => LoadTable(null, tour, (int)msg.Value)));
            else if (msg.Type == ServerMsgType.Error && msg.ErrorCode == Error.PasswordMismatch)
            {
                // A private table answers a join without its password so, with its id in Value2;
                // the join is sent again once WinPassword has had the password accepted.
                ServerMsgExt.Handled(msg);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The join is sent again only when the dialog returns true; cancelling leaves
                    // the table unjoined.
                    var win = new WinPassword { Owner = this, IdTable = (int)msg.Value2 };
                    if (win.ShowDialog() == true)
                        CPGE.Current.Send(ClientMsg.JoinTable((int)msg.Value2));
                }));
            }
        }

        /// <summary>
        /// A tournament summary comes back when the broadcast banner's Register asks for it.
        /// </summary>
        private void Current_OnCustomMessage(CPGE sender, CustomMessageType type, object msg)
        {
            // Every other custom message type is ignored here.
            if (type == CustomMessageType.TournamentSummary && msg is TournamentSummary summary)
                Dispatcher.BeginInvoke(new Action(() => LoadTournament(summary)));
        }

        private void ShowBalance()
        {
            // Reads the available cash CPGE keeps for the selected currency. It is refreshed on
            // each PlayerBalance message and on each filter change.
            tbBalance.Text = CPGE.Current.GetMoneyBalance(SelectedCurrency, AccountType.CashAvailable).FormatNumberWithUnit(SelectedCurrency, FormatingMode.DisplayZero);
        }

        private void Filter_Changed(object sender, RoutedEventArgs e)
        {
            // Before login nothing is requested. OnConnected calls this once the client is
            // connected, so early control changes cost no request.
            if (!CPGE.Current.IsAuthenticated)
                return;
            // Every limit, stake, speed and table type is requested, private tables included; only
            // the variant, the seats, HideFull and the currency come from the controls. For
            // example, cbVariant index 2 adds VariantOmaha and VariantOmahaHiLow, and Math.Max
            // maps a SelectedIndex of -1 to 0.
            var filter = RefreshTableOption.LimitAny | RefreshTableOption.StakeAny | RefreshTableOption.SpeedAny
                | RefreshTableOption.TypeRing | RefreshTableOption.TypeSitnGo | RefreshTableOption.TypeTournament | RefreshTableOption.ShowPrivate
                | Variants[Math.Max(0, cbVariant.SelectedIndex)];
            if (chkHideFull.IsChecked == true)
                filter |= RefreshTableOption.HideFull;
            CPGE.Current.RefreshTables(SelectedCurrency, filter, Seats[Math.Max(0, cbSeats.SelectedIndex)]);
            // The tickets and the balance follow the same currency as the table request.
            ucTickets.SetTicketsForCurrency(SelectedCurrency);
            ShowBalance();
        }

        private void gridTables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection, or an item that is not a TableSummary, the waiting list is set to
            // null.
            ucWaitingList.WaitingList = (gridTables.SelectedItem as TableSummary)?.WaitingListName;
        }

        private void gridTables_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With nothing selected in the grid, a double-click opens nothing.
            if (gridTables.SelectedItem is TableSummary table)
                LoadTable(table);
        }

        private void gridTournaments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (gridTournaments.SelectedItem is TournamentSummary tournament)
                LoadTournament(tournament);
        }

        public void LoadTable(TableSummary tableSelected, Tournament tournamentInfo = null, int idTable = 0, bool autoJoin = false)
        {
            // For a tournament table the id comes from idTable and tableSelected may be null.
            // Otherwise tableSelected must not be null, or reading its Id throws.
            int id = tournamentInfo != null ? idTable : tableSelected.Id;
            // Replay windows are skipped, so a replay of the same table does not prevent the live
            // table from opening.
            var win = Application.Current.Windows.OfType<WinTable>().FirstOrDefault(w => w.Table != null && !w.Table.IsReplay && w.Table.Id == id);
            if (win == null)
            {
                Table table;
                if (tournamentInfo != null)
                {
                    // A tournament table is created locally first, then the join request is sent;
                    // a ring table goes through CPGE.JoinTable alone.
                    table = CPGE.Current.JoinTableInTournament(id, tournamentInfo);
                    CPGE.Current.Send(ClientMsg.JoinTable(id));
                }
                else
                    table = CPGE.Current.JoinTable(tableSelected);
                win = new WinTable { Table = table };
                win.Show();
            }
            // Brings the existing or new window to the front, restoring it first if it is
            // minimized.
            Util.ActivateWindow(win);
        }

        public void LoadTournament(TournamentSummary tournamentSelected, bool reconnect = false)
        {
            var tour = CPGE.Current.GetTournament(tournamentSelected);
            // A tournament lobby is reused when its Tour equals the tournament GetTournament
            // returns, so each tournament has at most one lobby window opened from here.
            var win = Application.Current.Windows.OfType<WinTournamentLobby>().FirstOrDefault(w => w.Tour == tour);
            if (win == null)
            {
                win = new WinTournamentLobby(this);
                win.Init(tour, null, reconnect);
                win.Show();
            }
            Util.ActivateWindow(win);
        }

        /// <summary>
        /// Deposits are billing, which this client does not hold: the cashier shows the
        /// transaction history of the currency.
        /// </summary>
        public void ShowCashier(Currency currency, bool deposit, bool modal)
        {
            // The deposit argument is not used. A modal call blocks in ShowDialog until the
            // history window closes.
            var win = new WinCashierHistory(currency) { Owner = this };
            if (modal)
                win.ShowDialog();
            else
                win.Show();
        }

        private void cmdCashier_Click(object sender, RoutedEventArgs e)
        {
            ShowCashier(SelectedCurrency, false, false);
        }

        private void cmdExchange_Click(object sender, RoutedEventArgs e)
        {
            new WinExchangeCurrency { Owner = this }.Show();
        }

        private void cmdFindPlayer_Click(object sender, RoutedEventArgs e)
        {
            new WinFindPlayer { Owner = this }.Show();
        }

        private void cmdHowToPlay_Click(object sender, RoutedEventArgs e)
        {
            new WinHowToPlay { Owner = this }.Show();
        }

        private void cmdPhone_Click(object sender, RoutedEventArgs e)
        {
            // Phone verification is modal, unlike the other tool windows opened from the lobby.
            new WinPhoneVerification { Owner = this }.ShowDialog();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the lobby ends the application, along with any table windows still open.
            Application.Current.Shutdown();
        }
    }
}
