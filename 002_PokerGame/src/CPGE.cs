/*
 * Keeps one client-side session with the poker server over a websocket: it connects, logs in, and
 * routes each incoming message to lobby lists, open tables, tournaments or subscriber events.
 * Typed payloads arrive in CPGE_OnDataReceive, which updates the lobby collections, the profile
 * and the settings, and hands batches of ServerMsg to ProcessServerMsgs; those are routed to a
 * Tournament, a Table or the general handler, and unclaimed ones end in RaiseEvent. The
 * dictionaries of tables, tournaments, balances and exchange rates are shared state that the
 * senders and getters below read back. When the link drops after a login, a blocking retry loop
 * reconnects, logs in again with the stored credentials and re-requests the table list with the
 * last filters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PokerGame.Server.Models;
using PokerGameServer;
using PokerGameServer.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Image = System.Drawing.Image;
using Timer = System.Timers.Timer;

namespace PokerGame
{
    /// <summary>
    /// Client session object, reached through the static Current property; every outgoing request
    /// goes through the inherited Send and every incoming payload comes through the OnDataReceive
    /// event.
    /// </summary>
    public class CPGE : WebsocketConnection
    {
        /// <summary>
        /// Cached once per process by GetMacAddress; it stays null, and is searched again next
        /// time, if no interface qualified.
        /// </summary>
        private static string _macAddress;
        /// <summary>
        /// Backing field of Current; ChangeCurrent can swap it for another instance.
        /// </summary>
        private static CPGE _singleton;
        public delegate void OnBannersReceivedHandler(List<Banner> banners);

        public delegate void OnConnectedHandler(CPGE sender, MemberProfile profile);

        public delegate void OnCustomMessageHandler(CPGE sender, CustomMessageType type, object msg);

        public delegate void OnServerMsgHandler(CPGE sender, ServerMsg msg);

        public delegate void OnSettingsChangedHandler();

        public delegate void OnTicketsChangedHandler(List<TicketInfo> tickets);

        /// <summary>
        /// The address, port and secure flag given to the first Connect are kept so that
        /// Reconnecting can reopen the same link.
        /// </summary>
        private bool _connectSecure;
        /// <summary>
        /// The last lobby filters passed to RefreshTables; Reconnected and the live lobby handlers
        /// replay them to ask for a fresh list.
        /// </summary>
        private PokerGameServer.RefreshTableOption _RefreshTablesOptions;
        private PokerGameServer.Currency _RefreshTablesCurrency;
        private PokerGameServer.NumberOfSeats _RefreshTablesNumberOfSeats;
        private string _ip;
        /// <summary>
        /// True while the retry loop runs; it stops a second loop from starting and tells
        /// CPGE_OnConnectionEstablished to run Reconnected.
        /// </summary>
        private bool _isReconnectionAttempt;
        private int _port;
        private string _skin;
        private List<Gift> _gifts;
        /// <summary>
        /// Set by an AdminShuttingDown message; it changes how RaiseEvent reacts to a login from
        /// another device.
        /// </summary>
        private bool _serverResetInProgress;
        public Dictionary<Currency, CurrencyInfo> CurrencyInfo = new Dictionary<Currency, CurrencyInfo>();
        /// <summary>
        /// Ids of the tables open when a reconnection finished; JoinTable removes an id from this
        /// set the first time it is joined again.
        /// </summary>
        private HashSet<int> _reconnectTables = new HashSet<int>();
        public Dictionary<Currency, PlayerLevelStatus> PlayerLevelStatusByCurrency = new Dictionary<Currency, PlayerLevelStatus>();
        /// <summary>
        /// Balances keyed by the currency name, an underscore and the account type name, for
        /// example "USD_PointsToUnlock", filled by PlayerBalance messages.
        /// </summary>
        private readonly Dictionary<string, long> _balances = new Dictionary<string, long>();
        /// <summary>
        /// Open tables keyed by table id, both ring tables and tournament tables; writes happen
        /// under lock(this).
        /// </summary>
        private readonly Dictionary<int, Table> _tables = new Dictionary<int, Table>();
        /// <summary>
        /// Tournaments the client has opened, keyed by tournament id; only GetTournament adds
        /// entries.
        /// </summary>
        private readonly Dictionary<int, Tournament> _mtt = new Dictionary<int, Tournament>();
        /// <summary>
        /// Latest single TournamentSummary payload per tournament id, overwritten on each arrival.
        /// </summary>
        private ConcurrentDictionary<int, TournamentSummary> _TournamentSummary = new ConcurrentDictionary<int, TournamentSummary>();

        /// <summary>
        ///     USD value for exchange rates
        /// </summary>
        private Dictionary<Currency, long> _exchangeRates = new Dictionary<Currency, long>();

        /// <summary>
        /// When we refresh the list of ring table, we preserve the list of table id we didn't see before the refresh
        /// </summary>
        private HashSet<int> _missingTablesRequestRefresh = new HashSet<int>();

        public Platform Platform = Platform.Windows;

        /// <summary>
        /// Liste des tables. 
        /// </summary>
        public MTObservableCollection<TableSummary> RingTablesSummaries = new MTObservableCollection<TableSummary>();
        public MTObservableCollection<TournamentSummary> TournamentsSummaries = new MTObservableCollection<TournamentSummary>();

        public bool IsAuthenticated = false;
        public bool DisableInterface;

        /// <summary>
        /// Budget of catch-all error boxes that RaiseEvent may still show.
        /// </summary>
        private int _iNbErrorThatCanBeShowned = 3;

        /// <summary>
        /// With disconnectOnExit true, closing the WPF application sends a disconnect to the server
        /// through Current_Exit.
        /// </summary>
        public CPGE(bool disconnectOnExit = true)
        {
            // Falls back to the main web site when no separate terms page is set.
            if (SettingsProgram.WebSiteTermsAndCondition == null)
                SettingsProgram.WebSiteTermsAndCondition = SettingsProgram.WebSite;

            // Adds a process-wide certificate check that accepts a server certificate only when
            // SSL reported no policy errors.
            ServicePointManager.ServerCertificateValidationCallback += (o, c, ch, er) => er == SslPolicyErrors.None;
            // Removing before adding keeps the data handler from being attached twice to the same
            // instance.
            OnDataReceive -= CPGE_OnDataReceive;
            OnDataReceive += CPGE_OnDataReceive;
            OnDisconnect += CPGE_OnDisconnect;
            OnConnectionEstablished += CPGE_OnConnectionEstablished;
            if (disconnectOnExit)
            {
                // Application.Current is null when no WPF application object exists; the resulting
                // exception is swallowed so the client still works without the exit hook.
                try
                {
                    Application.Current.Exit += Current_Exit;
                }
                catch (Exception ex)
                {
                }
            }
        }

        public static CPGE Current
        {
            // Created on first access with the default constructor, so the exit hook is attached
            // for that instance.
            get { return _singleton ?? (_singleton = new CPGE()); }
        }

        public bool PendingDisconnect { get; set; }
        public string Password { get { return _password; } }

        public static void ChangeCurrent(CPGE cpge)
        {
            _singleton = cpge;
        }

        public MemberProfile Profile { get; set; }

        /// <summary>
        /// 0 means no profile has been received yet; PlayerLogin uses that to decide whether to log
        /// in.
        /// </summary>
        public int MyId => Profile?.Id ?? 0;

        public SettingsUser LocalSettings { get; private set; }
        public event OnServerMsgHandler OnServerMsg;
        public event OnCustomMessageHandler OnCustomMessage;
        public event OnConnectedHandler OnConnected;
        public event OnSettingsChangedHandler OnSettingChanged;
        public event OnTicketsChangedHandler OnTicketsChanged;
        public event OnBannersReceivedHandler OnBannersReceived;
        public List<TicketInfo> Tickets;
        public List<Banner> Banners;

        /// <summary>
        /// Opens the socket only; login is a separate call to the other Connect overload once the
        /// link exists.
        /// </summary>
        public void Connect(string ip, int port, bool secureIfPossible)
        {
            _ip = ip;
            _port = port;
            _connectSecure = secureIfPossible;
            ConnectSocket(ip, port, secureIfPossible);
        }

        private string _username;
        private string _password;

        /// <summary>
        /// The credentials and skin are kept so that Reconnected can log in again without asking
        /// the user.
        /// </summary>
        public void Connect(string usernameOrEmail, string password, string skin)
        {
            _username = usernameOrEmail;
            _password = password;
            _skin = skin;

            PlayerLogin();
        }

        /// <summary>
        /// Sends the Connect request only while no profile is known; Reconnecting clears Profile so
        /// this check lets the login go out again.
        /// </summary>
        private void PlayerLogin()
        {
            if (MyId == 0)
            {
                Send(new ClientMsg
                {
                    Type = ClientMsgType.Connect,
                    Str1 = _username,
                    Str2 = _password
                });
            }
        }

        /// <summary>
        /// The Version message goes out first on each new link, carrying the machine name with the
        /// MAC address, the referral, a three-part version such as 1.2.3, the OS string and the
        /// platform number.
        /// </summary>
        private void CPGE_OnConnectionEstablished()
        {
            Console.WriteLine("Connection established");
            
            Send(new ClientMsg
            {
                Type = ClientMsgType.Version,
                Str1 = $"{Environment.MachineName} {GetMacAddress()}",
                Str2 = SettingsProgram.Referal,
                Str3 = AssemblyVersion.ToString(3),
                Str4 = Environment.OSVersion.ToString(),
                Value2 = (long)Platform
            });

            // Takes down the disconnect banner that CPGE_OnDisconnect put up.
            BroadcastMessage.RemoveMessage(Dic.Get("LobbyDisconnect"));
            if (_isReconnectionAttempt)
                Reconnected();
        }

        
        public static Version AssemblyVersion { get { return Assembly.GetEntryAssembly().GetName().Version; } }

        /// <summary>
        /// Picks the interface with the highest reported speed whose physical address string has at
        /// least 12 characters, and caches that address for later calls.
        /// </summary>
        private string GetMacAddress()
        {
            if (_macAddress != null)
                return _macAddress;


            long bestSpeed = -1;

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string mac = nic.GetPhysicalAddress().ToString();
                if (nic.Speed > bestSpeed && !string.IsNullOrEmpty(mac) &&
                    mac.Length >= 12)
                {
                    bestSpeed = nic.Speed;
                    _macAddress = mac;
                }
            }
            return _macAddress;
        }

        /// <summary>
        /// Marks the disconnect as intended before sending it, so CPGE_OnDisconnect does not start
        /// reconnecting while the application closes.
        /// </summary>
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            if (!IsConnected)
                return;

            PendingDisconnect = true;
            if (IsAuthenticated)
            {
                IsAuthenticated = false;
                Send(ClientMsg.Disconnect());
            }
        }

        #region Reconnection

       
        /// <summary>
        /// Shows the disconnect banner, then reconnects only if a password was stored by a login,
        /// the server did not force the disconnect, and no exit is pending.
        /// </summary>
        private void CPGE_OnDisconnect()
        {
            IsAuthenticated = false;

            BroadcastMessage.AddMessage(new ServerMsg
            {
                Text = Dic.Get("LobbyDisconnect"),
                Value = -1
            });

            if (_password != null && ForceDisconnect == false && PendingDisconnect == false)
                Reconnecting();
        }



        /// <summary>
        /// Blocks the calling thread until the socket reports connected, waiting longer after each
        /// try: 5000 ms, then 6500, 8450, 10985 and so on, each wait being 1.3 times the last, cut
        /// to an int.
        /// </summary>
        private void Reconnecting()
        {
            if (_isReconnectionAttempt)
                return;

            _isReconnectionAttempt = true;
            // Clearing the profile sets MyId back to 0, which PlayerLogin needs in order to send
            // the login again.
            Profile = null;

            int msToWaint = 5000;
            int attempt = 0;
            do
            {
                Console.WriteLine($"Try reconnect #{++attempt} in {msToWaint} msg");
                ConnectSocket(_ip, _port, _connectSecure);
                Thread.Sleep(msToWaint);
                msToWaint = (int)(msToWaint * 1.3);

            } while (!IsConnected);
        }

        /// <summary>
        /// Runs from CPGE_OnConnectionEstablished after a retry succeeds; it snapshots the open
        /// table ids, logs in again, re-requests the lobby list, and clears the retry flag last so
        /// a drop during these steps does not start a second loop.
        /// </summary>
        private void Reconnected()
        {
            Console.WriteLine("Reconnected");
            _reconnectTables = new HashSet<int>(_tables.Keys);
            PlayerLogin();
            RefreshTables(_RefreshTablesCurrency,_RefreshTablesOptions, _RefreshTablesNumberOfSeats);
            _isReconnectionAttempt = false; 
        }

        /// <summary>
        /// We refresh the table list, so we keep the user setting in memory.
        /// </summary>
        public void RefreshTables(Currency currency, RefreshTableOption filter, NumberOfSeats filterSeats)
        {
            _RefreshTablesCurrency = currency;
            _RefreshTablesOptions = filter;
            _RefreshTablesNumberOfSeats = filterSeats;
            Send(ClientMsg.GetTables(currency, filter, filterSeats));
        }

        #endregion

        /// <summary>
        /// Each case turns the JSON token into its typed payload; most then raise OnCustomMessage
        /// with it, and any exception in a case is logged under "ProcessObject" and that message is
        /// dropped.
        /// </summary>
        private void CPGE_OnDataReceive(CustomMessageType type, JToken obj)
        {
            try
            {

                switch (type)
                {
                    case CustomMessageType.CurrenciesInfo:
                        // Replaces the whole map, keyed by each entry's Id cast to Currency.
                        CurrencyInfo =  obj.ToObject<List<CurrencyInfo>>().ToDictionary(info => (Currency)info.Id, info=>info);
                        break;
                    case CustomMessageType.MemberPreference:
                        // Relies on Profile having been set by an earlier MemberProfile message.
                        Profile.Preferences = obj.ToObject<PokerGameServer.MemberPreference>();
                        OnCustomMessage?.Invoke(this, type, Profile.Preferences);                        
                        break;
                    case CustomMessageType.FindPlayerResult:
                        var findPlayerResult = obj.ToObject<FindPlayerResult>();
                        OnCustomMessage?.Invoke(this, type, findPlayerResult);
                        break;
                    case CustomMessageType.PlayerLevelStatus:
                        var playerStatus  = obj.ToObject<PlayerLevelStatus>();

                        // A promotion updates the stored level of that player on every open table
                        // that plays the same currency, under the tables lock.
                        if (playerStatus.IsPromotion)
                        {
                            lock (_tables)
                            {
                                foreach (Table table in _tables.Values.Where(t => t.Currency == playerStatus.Currency))
                                {
                                    var player = table.FindPlayer(playerStatus.IdPlayer);
                                    if (player != null)
                                        player.Level = playerStatus.Level;
                                }
                            }
                        }

                        // Only the local player's own status is kept, one entry per currency,
                        // replacing the previous one.
                        if (playerStatus.IdPlayer == MyId)
                        {
                            lock (PlayerLevelStatusByCurrency)
                                PlayerLevelStatusByCurrency[playerStatus.Currency] = playerStatus;
                        }
                        OnCustomMessage?.Invoke(this, type, playerStatus);
                        break;
                    case CustomMessageType.Tickets:
                        ProcessTickets(obj.ToObject<List<TicketInfo>>());
                        break;
                    case CustomMessageType.ServerMsg:
                        ProcessServerMsgs(obj.ToObject<List<ServerMsg>>());
                        break;
                    case CustomMessageType.MemberProfile:
                        // The profile object is replaced on every arrival, but the login steps
                        // below run only on the first one after a connect.
                        Profile = obj.ToObject<MemberProfile>();

                        if (!IsAuthenticated)//On se peut recevoir a ce moment le profil pour mettre a jour les info d'abonnement
                        {
                            IsAuthenticated = true;

                            // Per-user settings are loaded by profile id, and a saved language
                            // overrides the default one.
                            LocalSettings = SettingsUser.Load(Profile.Id);
                            if (!string.IsNullOrEmpty(LocalSettings.Lang))
                                Dic.LangOverided = LocalSettings.Lang;

                            OnConnected?.Invoke(this, Profile);

                            // Tournament auto-rebuy and auto-add-on choices are sent to the server
                            // right after login so the server side matches the local settings.
                            if (SettingsUser.Current.AutoRebuyTournament)
                                Send(new ClientMsg { Type = ClientMsgType.SetMTTAutoRebuy, Value = 1 });

                            if (SettingsUser.Current.AutoAddOnTournament)
                                Send(new ClientMsg { Type = ClientMsgType.SetMTTAutoAddOn, Value = 1 });
                        }


                        break;

                    case CustomMessageType.TableSummaries:
                        {
                            if (obj == null)
                                return;

                            var list = obj.ToObject<List<TableSummary>>();
                            // Drops entries with an id of 0 or less, puts the fullest tables
                            // first, and shuffles tables with equal player counts by sorting on a
                            // new Guid each time.
                            list = list.Where(x => x.Id > 0).OrderBy(t => -t.PlayerCount).ThenBy(t => Guid.NewGuid()).ToList();

                            RingTablesSummaries.ReplaceRange(list);

                            OnCustomMessage?.Invoke(this, type, list);
                            break;
                        }
                    case CustomMessageType.TournamentsSummaries:
                    case CustomMessageType.SitNGoSummaries:
                        {
                            if (obj == null)
                                return;

                            var list = obj.ToObject<List<TournamentSummary>>();
                            // Sorted by start date before matching against open tournaments.
                            list = list.OrderBy(t => t.DateStarting).ToList();

                            //on essai de mettre a jour avec le tournois qui pourrait etre en mémoire
                            for (var iIdx=0; iIdx < list.Count; iIdx++)
                            {
                                var serverSummary = list[iIdx];
                                Tournament currentTournent;
                                // A tournament already held in _mtt keeps its own Summary object:
                                // it receives the server data, and it also replaces the entry in
                                // the list passed to OnCustomMessage and TournamentsSummaries, so
                                // the live updates keep reaching it.
                                if (_mtt.TryGetValue(serverSummary.Id, out currentTournent))
                                {
                                    currentTournent.Summary.CopyDataFrom(serverSummary);
                                    //Replace the new summary with the existing one since its the same Id
                                    list[iIdx] = currentTournent.Summary;
                                }
                            }
                            TournamentsSummaries.ReplaceRange(list);

                            //rafrachir les timers
                            foreach (var summary in TournamentsSummaries)
                                summary.CalculateTimers();

                            OnCustomMessage?.Invoke(this, type, list);
                            break;
                        }
                    case CustomMessageType.Gifts:
                        _gifts = obj.ToObject<List<Gift>>();
                        break;
                    case CustomMessageType.Settings:
                        var dic = obj.ToObject<Dictionary<string, string>>();
                        // Server settings are merged into the local settings before any listener
                        // is told, so handlers read the new values.
                        SettingsLocal.Current.Hydrate(dic);
                        OnSettingChanged?.Invoke();
                        OnCustomMessage?.Invoke(this, type, dic);
                        if (!DisableInterface)
                            CardExt.PreLoadCardAsync();
                        string json;
                        // The Banners entry holds a JSON string of its own and is deserialized
                        // separately.
                        if (dic.TryGetValue("Banners", out json))
                        {
                            Banners = JsonConvert.DeserializeObject<List<Banner>>(json);
                            OnBannersReceived?.Invoke(Banners);
                        }

                        break;
                    case CustomMessageType.TransactionsHistory:
                        OnCustomMessage?.Invoke(this, type, obj.ToObject<List<TransactionsHistory>>());
                        break;
                    case CustomMessageType.TournamentSummary:
                        //new tournament summary from 
                        var ts = obj.ToObject<TournamentSummary>();
                        _TournamentSummary[ts.Id] = ts;
                        OnCustomMessage?.Invoke(this, type, ts);
                        break;
                    case CustomMessageType.TournamentSummaryUpdated:
                        //new tournament summary from 
                        var tsu = obj.ToObject<TournamentSummaryUpdate>();
                        // An update is applied, and OnCustomMessage raised, only when that
                        // tournament is already in TournamentsSummaries; otherwise it is ignored.
                        var currentSummary = TournamentsSummaries.FirstOrDefault(t => t.Id == tsu.Summary.Id);
                        if (currentSummary != null)
                        {
                            currentSummary.CopyDataFrom(tsu.Summary);
                            OnCustomMessage?.Invoke(this, type, tsu);                            
                        }

                        break;
                    case CustomMessageType.TableSummary:
                        OnCustomMessage?.Invoke(this, type, obj.ToObject<TableSummary>());
                        break;
                    case CustomMessageType.HandReplayData:
                        OnCustomMessage?.Invoke(this, type, obj.ToObject<HandReplayData>());
                        break;
                    case CustomMessageType.HandHistory:
                        OnCustomMessage?.Invoke(this, type, obj.ToObject<HandHistory>());
                        break;
                    case CustomMessageType.TournamentInformation:
                        var nfo = obj.ToObject<TournamentInformation>();
                        {
                            Tournament mtt;
                            // The information is forwarded to the matching Tournament when one is
                            // open; listeners are told in both cases.
                            if (_mtt.TryGetValue(nfo.IdTournament, out mtt))
                            {
                                mtt.ProcessTournamentInformation(nfo);
                            }
                        }

                        OnCustomMessage?.Invoke(this, type, nfo);
                        break;
                    case CustomMessageType.LiveLobbyRing:
                        var ll = obj.ToObject<LiveLobbyRing>();
                        var tableInfo = RingTablesSummaries.FirstOrDefault(t => t.Id == ll.IdTable);
                        // For a table not in the lobby list, a full list refresh is requested once
                        // per table id; ids are never removed from that set, so later updates for
                        // the same id ask nothing more.
                        if (tableInfo == null)
                        {
                            if (!_missingTablesRequestRefresh.Contains(ll.IdTable))
                            {
                                _missingTablesRequestRefresh.Add(ll.IdTable);
                                RefreshTables(_RefreshTablesCurrency, _RefreshTablesOptions, _RefreshTablesNumberOfSeats);
                            }
                        }
                        else
                        {
                            if (ll.Removed)
                            {
                                // A removed table leaves the list and the view is told to refresh.
                                RingTablesSummaries.Remove(tableInfo);
                                RingTablesSummaries.NotifyItemUpdate();                                
                            }
                            else
                            {
                                tableInfo.AveragePot = ll.AveragePot;
                                tableInfo.HandPerHour = ll.HandPerHour;
                                tableInfo.PlayerFlop = ll.PlayerFlop;
                                tableInfo.WaitingList = ll.WaitingList;
                                // The notification fires only when the count really changes, after
                                // the new count is set; the list is sorted by player count.
                                bool countChanged = tableInfo.PlayerCount != ll.NbPlayers;
                                tableInfo.PlayerCount = ll.NbPlayers;
                                if (countChanged)
                                {
                                    RingTablesSummaries.NotifyItemUpdate(); //player Count is updated and impacts the sort Order
                                }
                            }
                        }

                        break;
                    case CustomMessageType.LiveLobbyRingSelected:
                        OnCustomMessage?.Invoke(this, type, obj.ToObject<LiveLobbyRingSelected>());
                        break;
                    case CustomMessageType.LiveLobbyTournament:
                        var ll2 = obj.ToObject<LiveLobbyTournament>();
                        var tournament = TournamentsSummaries.FirstOrDefault(t => t.Id == ll2.IdTournament);

                        Tournament liveTournament;
                        // When the lobby list lacks the tournament, the summary held by an open
                        // Tournament is updated instead.
                        if (tournament == null && _mtt.TryGetValue(ll2.IdTournament, out liveTournament))
                            tournament = liveTournament.Summary; //this could result in missing information

                        // With no summary anywhere, the lobby list is requested again and this
                        // update is dropped.
                        if (tournament == null)
                        {
                            //we'll try to receive an update that way
                            RefreshTables(_RefreshTablesCurrency, _RefreshTablesOptions, _RefreshTablesNumberOfSeats);
                            break;
                        }

                        tournament.Status = ll2.Status;
                        tournament.Status2 = ll2.Status2;
                        tournament.NbPlayerRegistered = ll2.NbPlayersRegistered;
                        tournament.NbPlayersActive = ll2.NbPlayersActive;
                        // The server sends seconds until the start, so the start date is rebuilt
                        // from the current UTC time; for example StartIn 90 gives a date 90
                        // seconds from now.
                        tournament.DateStarting = DateTime.UtcNow.AddSeconds(ll2.StartIn);
                        tournament.StartIn = ll2.StartIn;
                        tournament.BreakIn = ll2.BreakIn;
                        tournament.BlindIncreaseIn = ll2.BlindIncreaseIn;
                        tournament.RegistrationsStartIn = ll2.RegistrationsStartIn;
                        tournament.RegistrationEndIn = ll2.RegistrationEndIn;
                        // Any nonzero time until the break ends marks the tournament as in a
                        // break.
                        tournament.IsInBreak = ll2.BreakEndIn != 0;
                        tournament.EndedSince = ll2.EndedSince;
                        tournament.ReBuyEndIn = ll2.ReBuyEndIn;

                        tournament.CalculateTimers();

                        break;
                    case CustomMessageType.WithdrawalCompleted:
                        obj.ToObject<DepositOrWithdrawal>();
                        break;
                    case CustomMessageType.DepositCompleted:
                        obj.ToObject<DepositOrWithdrawal>();
                        break;
                    default:
                        // Message types without their own case are passed on as the raw JSON
                        // token.
                        OnCustomMessage?.Invoke(this, type, obj);
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionLog.Log("ProcessObject", e);
                return;
            }
        }

        /// <summary>
        /// The list is replaced as a whole and subscribers get the new list.
        /// </summary>
        private void ProcessTickets(List<TicketInfo> ticketInfos)
        {
            Tickets = ticketInfos;
            OnTicketsChanged?.Invoke(Tickets);
        }

        /// <summary>
        /// Routing order matters: MessageInfo goes to the broadcast banner, then a nonzero
        /// tournament id wins over a table id, then a table id, and only messages with neither
        /// reach the general handler.
        /// </summary>
        private void ProcessServerMsgs(IEnumerable<ServerMsg> msgs)
        {
            if (msgs == null)
                return;

            foreach (ServerMsg msg in msgs)
            {
                // Info snapshots have their Info repaired before being routed.
                if (msg.Type == ServerMsgType.Info)
                    msg.Info.FixMe();

                if (msg.Type == ServerMsgType.MessageInfo)
                {
                    BroadcastMessage.AddMessage(msg);
                    continue;
                }

                if (msg.IdTournament != 0)
                {
                    ProcessMessageTournement(msg);
                    continue;
                }

                if (msg.IdTable != 0)
                {
                    ProcessMessageTable(msg);
                    continue;
                }

                ProcessMessageGeneral(msg);
            }
        }

        /// <summary>
        /// For MTTTableAssigned, Value carries the table id, and a Table is created for it under
        /// lock when the tournament is already open and the table is not yet known.
        /// </summary>
        private void ProcessMessageTournement(ServerMsg msg)
        {

            if (msg.Type == ServerMsgType.MTTTableAssigned)
            {
                int idTable = (int)msg.Value;
                lock (this)
                {
                    var table = GetTable(idTable);
                    if (table == null)
                    {
                        if (!_mtt.ContainsKey(msg.IdTournament))
                        {
                            //there's a weird flow where this ends up triggered before the Tournament would be properly registered. most recently
                            //noticed in going from sitplay to viewing a different tournament's table information.
                            ExceptionLog.Log($"Message MTTTableAssigned: Failed create the table because tournament is not found. msg.IdTournament: {msg.IdTournament}. _mtt.Count: {_mtt.Count}");
                        }
                        else
                        {
                            var tournament = _mtt[msg.IdTournament];
                            if (tournament != null)
                            {
                                table = new Table(idTable, tournament, this);
                                _tables.Add(table.Id, table);
                            }
                        }
                    }
                }
            }

            Tournament currentTournent;
            // Messages for an open tournament are queued on it; for an unknown tournament the
            // client asks to view it, except for errors, which are dropped.
            if (_mtt.TryGetValue(msg.IdTournament, out currentTournent))
            {
                currentTournent.QueueMessage(msg, this);
            }
            else if (msg.Type != ServerMsgType.Error)
            {
                Send(ClientMsg.MTTView(msg.IdTournament, false));
            }
        }

        /// <summary>
        /// Tournament tables get the tournament id stamped on the message and take the tournament
        /// path; messages for tables the client does not hold go straight to RaiseEvent.
        /// </summary>
        private void ProcessMessageTable(ServerMsg msg)
        {
            lock (this)
            {
                Table table;
                if (_tables.TryGetValue(msg.IdTable, out table))
                {
                    if (table.IsTournament)
                    {
                        msg.IdTournament = table.Tour.Id;
                        ProcessMessageTournement(msg);
                    }
                    else
                        table.ProcessMessage(msg, this);
                }
                else
                {
                    RaiseEvent(msg);
                }
            }
        }

        /// <summary>
        /// Updates the shared exchange rates, balances and shutdown flag, then raises the message
        /// to listeners, except NotConnected errors, which end here.
        /// </summary>
        private void ProcessMessageGeneral(ServerMsg msg)
        {
            switch (msg.Type)
            {
                case ServerMsgType.ExchangeRate:
                    // The currency is carried in Value and its rate in Value2.
                    _exchangeRates[(Currency)msg.Value] = msg.Value2;
                    break;
                case ServerMsgType.PlayerBalance:
                    lock (this)
                    {
                        // For balances the currency is in Value2, the account type in Values[0]
                        // and the amount in Value.
                        Currency currency = (Currency)msg.Value2;
                        AccountType type = (AccountType)msg.Values[0];
                        var key = currency + "_" + type;
                        if (_balances.ContainsKey(key))
                            _balances[key] = msg.Value;
                        else
                            _balances.Add(key, msg.Value);
                    }
                    break;
                case ServerMsgType.AdminShuttingDown:
                    _serverResetInProgress = true;
                    break;

                case ServerMsgType.Error:
                    if(msg.ErrorCode == Error.NotConnected)
                        return;
                    break;

            }

            RaiseEvent(msg);
        }

        /// <summary>
        /// Listeners get OnServerMsg before the error boxes below, so a listener that marks the
        /// message handled keeps any box from showing.
        /// </summary>
        public void RaiseEvent(ServerMsg msg)
        {
            if (msg.Type == ServerMsgType.Reinstall)
            {
                // The first Reinstall for this version only records that version and saves it; a
                // second one for the same version shows the box and opens the link in Text when it
                // is an absolute http or https address.
                if (SettingsLocal.Current.FailedUpdateVersion != AssemblyVersion)
                {
                    //this allows us to attempt another update.
                    SettingsLocal.Current.FailedUpdateVersion = AssemblyVersion;
                    SettingsLocal.Current.Save();
                }
                else
                {
                    //We've already tried to update automatically and it didn't work for some reason so we just try to do the normal manual thing.
                    WPFMessageBox.Show($"The game need to be updated or re-installed", "Minimum version required", MessageBoxButton.OK, MessageBoxImage.Information);
                    Uri updateUri;
                    if (!string.IsNullOrWhiteSpace(msg.Text)
                        && Uri.TryCreate(msg.Text.Trim(), UriKind.Absolute, out updateUri)
                        && (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(new ProcessStartInfo(updateUri.AbsoluteUri) { UseShellExecute = true });
                    }
                }
            }

            OnServerMsg?.Invoke(this, msg);

            // At most 3 catch-all error boxes are shown during the lifetime of this object. Each
            // box shown in the default case uses up one of them, and those errors are not marked
            // as handled. The named errors are handled whatever is left.
            if (msg.Type == ServerMsgType.Error && !ServerMsgExt.IsHandled(msg))
            {
                var error = (Error)msg.Value;
                switch (error)
                {
                    case Error.CreateAccountEmailTaken:
                    case Error.CreateAccountUsernameTaken:
                        break;
                    case Error.LoginConnectionFromAnotherDevice:
                        // Set before the box is shown so that the disconnect that follows does not
                        // start the reconnection loop.
                        ForceDisconnect = true;

                        if (_serverResetInProgress)
                        {
                            // During a server shutdown, the box reports the restart and the
                            // process exits once it is closed.
                            WPFMessageBox.Show("Server restarted", Dic.Get("LobbyDisconnect"), MessageBoxButton.OK, MessageBoxImage.Error);
                            Environment.Exit(0);
                        }
                        else
                        {
                            WPFMessageBox.Show(Dic.Get("LoginFromAnotherComputer"), Dic.Get("LobbyDisconnect"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;
                    case Error.ChangePasswordWrongOldPassword:
                    case Error.AccountNotVerfied:
                        break;
                    case Error.SameComputer:
                        WPFMessageBox.Show(Dic.Get("ErrorSameComputer"), Dic.Get("GlobalError"), MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case Error.CollusionRestriction:
                        WPFMessageBox.Show(Dic.Get("ErrorCollusionGroup"), Dic.Get("GlobalError"), MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    default:
                        if (_iNbErrorThatCanBeShowned <= 0)
                            return;
                        var e = msg.ErrorCode;
                        // When the message has no error code of its own, the number in Value is
                        // shown instead.
                        if (e == Error.Unknown)
                            e = (Error)msg.Value;
                        WPFMessageBox.Show(string.Format("{0} {1}", e, msg.Text), "Error  Catch-All", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        _iNbErrorThatCanBeShowned--;
                        return;
                }
                ServerMsgExt.Handled(msg); //so we don't get 22 errors instead.
            }
        }

        /// <summary>
        /// Takes the gift for this currency with the lowest point requirement and returns it only
        /// if the PointsToUnlock balance covers it; for example a gift needing 100 points is
        /// returned with a balance of 150 and not with 80. A gift needing 0 points, or no gift,
        /// gives null.
        /// </summary>
        public Gift GiftThatCanBeUnlocked(Currency money)
        {
            var gift = GetGifts(money).OrderBy(g => g.PointsRequired).FirstOrDefault();
            if (gift == null || gift.PointsRequired == 0)
                return null;

            if (GetMoneyBalance(money, AccountType.PointsToUnlock) >= gift.PointsRequired)
                return gift;

            return null;
        }

        /// <summary>
        /// Empty until a Gifts message has arrived.
        /// </summary>
        public IEnumerable<Gift> GetGifts(Currency currency)
        {
            if (_gifts == null)
                return Enumerable.Empty<Gift>();

            return _gifts.Where(g => g.Currency == currency);
        }

        /// <summary>
        /// Returns the open Tournament for this summary, creating and registering one tied to the
        /// local player id on first use.
        /// </summary>
        public Tournament GetTournament(TournamentSummary tournementSummary)
        {
            Tournament tournament;
            if (!_mtt.TryGetValue(tournementSummary.Id, out tournament))
            {
                tournament = new Tournament(tournementSummary, MyId);
                _mtt.Add(tournementSummary.Id, tournament);
            }
            return tournament;
        }

        public static void TournamentRegister(int idTournament, bool register)
        {
            Current.Send(ClientMsg.MTTRegister(idTournament, register));
        }

        /// <summary>
        /// An existing Table is always reused, and if it was open before a reconnection its id
        /// leaves the reconnect set; a new Table is made only when none exists. The join request is
        /// sent in every case, while the lock is held.
        /// </summary>
        public Table JoinTable(TableSummary tableSummary)
        {
            Table table;
            lock (this)
            {
                if (_tables.TryGetValue(tableSummary.Id, out table) && _reconnectTables.Contains(tableSummary.Id))
                {
                    _reconnectTables.Remove(tableSummary.Id);
                }
                else if (table == null)
                {
                    table = new Table(tableSummary, this);
                    _tables.Add(tableSummary.Id, table);
                }
                Send(ClientMsg.JoinTable(tableSummary.Id));
            }
            return table;
        }

        /// <summary>
        /// Only makes sure the Table exists locally; no join message is sent here.
        /// </summary>
        public Table JoinTableInTournament(int idTable, Tournament tournamentInfo)
        {
            Table table;
            lock (this)
            {
                if (!_tables.TryGetValue(idTable, out table))
                {
                    table = new Table(idTable, tournamentInfo, this);
                    _tables.Add(idTable, table);
                }
            }

            return table;
        }

        public void TakeSeat(int idTable, int rank)
        {
            Send(ClientMsg.TakeSeat(idTable, rank));
        }

        public void BuyChips(int idTable, long amount)
        {
            Send(ClientMsg.BuyChips(idTable, amount));
        }

        public void ChangeStatus(int idTable, PlayerStatus status)
        {
            Send(ClientMsg.ChangeStatus(idTable, status));
        }

        /// <summary>
        /// Runs on a worker task; a few command texts are handled on the client and never sent, and
        /// all other text goes to the server as chat.
        /// </summary>
        public void Chat(int idTable, string text)
        {
            Task.Factory.StartNew(() =>
            {
                if (text == "FILL_TABLE")
                {
                    FillTableWithCrap(idTable);
                    return;
                }

                if (text.StartsWith("CHIP_MODE "))
                {
                    // "CHIP_MODE " is 10 characters, so the number after it starts at index 10;
                    // the table is then refilled to show the new mode.
                    SettingsUser.ChipMode = text.Substring(10).StrToInt();
                    FillTableWithCrap(idTable);
                    return;
                }

                if (text.StartsWith("SET_STACK "))
                {
                    // The decimal amount is turned into the table currency's units, set as
                    // MoneyBid on every occupied seat, and the table's own Info is fed back
                    // through ProcessMessage so it redraws.
                    var inputAmount = text.Substring(10).StrToDecimal();
                    var table = GetTable(idTable);
                    var amount = inputAmount.DoubleToNumber(table.CurrencyPlay);
                    for (int seat = 0; seat < table.NbSeats; seat++)
                    {
                        var player = table.Info.Players[seat];
                        if (player != null)
                            player.MoneyBid = amount;
                    }

                    table.ProcessMessage(new ServerMsg(ServerMsgType.Info) { Info = table.Info }, this);
                    return;
                }


                if (text == "CORRUPT_DATA")
                {
                    var table = GetTable(idTable);
                    // Clears the first ten seat entries and returns without sending anything.
                    for (int seat = 0; seat < 10; seat++)
                    {
                        //give null Player but dont update table.NbSeat
                        table.Info.Players[seat] = null;
                    }

                    return;
                }

                Send(ClientMsg.Chat(idTable, text));
            });
        }

        /// <summary>
        /// Fills the table locally, then replays its Info as if the server had sent it, so the
        /// table runs its normal update path.
        /// </summary>
        private void FillTableWithCrap(int idTable)
        {
            var table = GetTable(idTable);
            table.DebugFillTableWithAnything();
            table.ProcessMessage(new ServerMsg(ServerMsgType.Info) { Info = table.Info }, this);
        }

        public void Bid(int idTable, long handNumber, long amount)
        {
            Send(ClientMsg.Bid(idTable, handNumber, amount));
        }

        /// <summary>
        /// Returns null when the tournament is not open.
        /// </summary>
        public Tournament GetMtt(int idTournament)
        {
            Tournament mtt;
            _mtt.TryGetValue(idTournament, out mtt);
            return mtt;
        }

        /// <summary>
        /// Returns null when the table is not held.
        /// </summary>
        public Table GetTable(int idTable)
        {
            Table table;
            _tables.TryGetValue(idTable, out table);
            return table;
        }

        public IEnumerable<Table> Tables
        {
            get { return _tables.Values; }
        }

        /// <summary>
        /// Builds the same currency_type key as the PlayerBalance handler; a balance never received
        /// reads as 0.
        /// </summary>
        public long GetMoneyBalance(Currency currency, AccountType type)
        {
            long curBal;
            string key = currency + "_" + type;
            _balances.TryGetValue(key, out curBal);
            return curBal;
        }

        /// <summary>
        /// The image is compressed to JPEG and sent as Base64 text in Str1, with its type in Value;
        /// the file is released before the message is sent.
        /// </summary>
        public void SendImage(int imageType, string filePath)
        {
            var msg = new ClientMsg();
            msg.Type = ClientMsgType.ImageUpload;
            msg.Value = imageType;
            using (Image image = Image.FromFile(filePath))
            {
                msg.Str1 = Convert.ToBase64String(Util.CompressToJpg(image));
            }
            Send(msg);
        }

        /// <summary>
        /// Only tables where the local player holds a seat send their auto-reload preference.
        /// </summary>
        public void UpdateAutoReloadOption()
        {
            foreach (var t in _tables.Values)
            {
                if (t.Info.Players.Any(p => p != null && p.Id == MyId))
                    t.SendAutoReloadPreference();
            }
        }


        public void SendTournamentAutoRebuyToServer()
        {
            // 2 asks for double rebuys, 1 for single rebuys and 0 for none; the double option wins
            // when both settings are on.
            byte autoRebuy = 0;
            if (SettingsUser.Current.AutoRebuy2XTournament)
                autoRebuy = 2;
            else if (SettingsUser.Current.AutoRebuyTournament)
                autoRebuy = 1;
            Send(new ClientMsg { Type = ClientMsgType.SetMTTAutoRebuy, Value = autoRebuy});
        }

        /// <summary>
        /// Converts the mainCurrency into 'SettingsProgram.FiatCurrency'.
        /// </summary>
        /// <returns>Value in the old Currency.USD format.</returns>
        public decimal ConvertToFiatCurrency(Currency mainCurrency, long amount)
        {
            switch (SettingsProgram.FiatCurrency)
            {
                // No fiat currency (PlayMoney, 0) always converts to 0. Any fiat currency other
                // than USD throws.
                case Currency.PlayMoney:
                    return 0; //no currency, in-house.
                case Currency.USD:
                    return ConvertToUsd(mainCurrency, amount);
            }
            throw new NotImplementedException($"There is no converter for fiat currency: {SettingsProgram.FiatCurrency.ToString()}");
        }

        /// <summary>
        /// Converts the cryptocurrency into US Dollars.
        /// </summary>
        public decimal ConvertToUsd(Currency cryptoCurrency, long amount)
        {
            long currencyExchangeRate;
            if (_exchangeRates.TryGetValue(cryptoCurrency, out currencyExchangeRate))
            {
                return (decimal)amount / currencyExchangeRate; //the exchange rate doesn't have decimal values so we save on memory a little. must divide it back. (Amount / Rate)
            }

            return 0;
        }
    }
}
