/*
 * A load-testing bot that logs into the poker server as one simulated player and then joins tables
 * or tournaments and bids on its own. Connect reports a random platform, waits up to five seconds
 * for the socket, and then logs in. If the login reply says the user is not found, c_OnServerMsg
 * creates the account and logs in again. Once connected, RefreshListOfTables picks one game type
 * and stores it in _tableFilter, which RefreshTournaments later reads. Incoming table and
 * tournament lists lead to JoinTable or JoinTournament, and a hooked table feeds Table_OnTableMsg,
 * which seats the bot and sends each turn to BidRandomAsync. Table ids the bot leaves go into
 * _tablesToNotJoin so later joins skip them, and a one-minute timer disconnects the bot after long
 * silence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using PokerGameServer;
using PokerGame;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Benchmark
{
    internal class Client : CPGE, IDisposable
    {
        /// <summary>
        /// Every bot shares this password, both for logging in and when it creates its account in
        /// c_OnServerMsg.
        /// </summary>
        static string BotPassword = "stress";
        static Currency BotCurrency = Currency.PlayMoney;
        /// <summary>
        /// Appended to the username, after spaces become underscores, to build the email of a newly
        /// created account.
        /// </summary>
        static string BotEmailPrefix = "_bot";

        public delegate void LogDelegate(Client client, string msg);

        /// <summary>
        /// The three constants below shape the delay in BidRandomAsync; they do nothing when
        /// PlayInstant is set.
        /// </summary>
        private const double ChancePlayInstant = 0.2;
        private const int AverageTimeToWaitMs = 2000;
        private const double ExtraWaitTimeChance = 0.05;

        // Events

        public event LogDelegate Log;

        /// <summary>
        /// Raised only from Client_OnDisconnect, and only when the client is still disconnected at
        /// that point.
        /// </summary>
        public event Action<Client> OnClientDisconnect;

        /// <summary>
        /// Filter used to refresh the tables
        /// </summary>
        static RefreshTableOption BaseTableFilter =
            RefreshTableOption.LimitAny | RefreshTableOption.StakeAny | RefreshTableOption.SpeedAny;
        /// <summary>
        /// Set by RefreshListOfTables on each refresh and read by RefreshTournaments, so it always
        /// reflects the most recent request.
        /// </summary>
        private RefreshTableOption _tableFilter;

        private bool _checkBonus = false;
        /// <summary>
        /// Counts Error messages other than NotConnected; c_OnServerMsg disconnects once the count
        /// passes 10.
        /// </summary>
        private int _errorCount = 0;

        /// <summary>
        /// Set when the bot registers for a tournament; read only by the re-entry log line.
        /// </summary>
        private Tournament Mtt { get; set; }

        public string Username { get; }
        private AvatarClass Gender { get; }

        /// <summary>
        /// Updated on every outgoing message by Client_OnDataSent; the inactivity timer compares it
        /// against now.
        /// </summary>
        private DateTime LastMsgSent { get; set; }

        /// <summary>
        /// Ticks every 60 seconds from construction, but it only gets its Elapsed handler after a
        /// successful connect.
        /// </summary>
        private readonly System.Timers.Timer _timerActive;
        /// <summary>
        /// Ids of tables the bot left; CanJoinTable skips them, and nothing in this class ever
        /// removes an entry.
        /// </summary>
        private readonly HashSet<int> _tablesToNotJoin; 

        public Client(string username, AvatarClass gender)
        {
            Username = username;
            Gender = gender;
            // Bots show nothing, so the card images are not preloaded.
            DisableInterface = true;
            _tablesToNotJoin = new HashSet<int>();
            _timerActive = new System.Timers.Timer(60000);
            _timerActive.Start();

            // These handlers are attached before any connection, so they also see the first login
            // and its replies.
            OnCustomMessage += Client_OnCustomMessage;
            OnDataSent += Client_OnDataSent;
            OnConnected += Client_OnConnected;
            OnDisconnect += Client_OnDisconnect;
        }

        public void Dispose()
        {
            // The inactivity handler may already have disposed this timer.
            _timerActive.Dispose();
            Disconnect();
        }

        public void Connect()
        {
            // Next(6) returns 0 to 5, so each of the six branches below is reported with equal
            // odds: Android, a browser (Html) four times in six, or iOs.
            var rnd = new Random().Next(6);

            if (rnd == 0)
                Platform = Platform.Android;
            else if (rnd == 1)
                Platform = Platform.Html;
            else if (rnd == 2)
                Platform = Platform.Html;
            else if (rnd == 3)
                Platform = Platform.Html;
            else if (rnd == 4)
                Platform = Platform.Html;
            else if (rnd == 5)
                Platform = Platform.iOs;

            // Hooked here, after the window's own handlers, so the window counts an error before
            // this bot marks it handled.
            OnServerMsg += c_OnServerMsg;

            // Opens the socket; the login itself is sent further down, only after IsConnected
            // turns true.
            Connect(SettingsProgram.ServerIP, SettingsProgram.Port, true);

            var watchTime = new Stopwatch();

            watchTime.Start();

            // Polls every 100 ms and gives up after about 5 seconds. If the socket never connects,
            // the bot neither logs in nor attaches the inactivity handler.
            while (!IsConnected)
            {
                Thread.Sleep(100);

                if (watchTime.Elapsed.TotalSeconds > 5)
                    break;
            }

            if (IsConnected)
            {
                LastMsgSent = DateTime.Now;
                _timerActive.Elapsed += _timerActive_Elapsed;
                // If this login fails with LoginUserNotFound, the ConnectResponse case in
                // c_OnServerMsg registers the account and calls this again.
                Connect(Username, BotPassword, null);
            }
        }

        /// <summary>
        /// Routes the lists and single summaries the server pushes. A single TableSummary is joined
        /// at once, without the checks that RefreshTables applies.
        /// </summary>
        void Client_OnCustomMessage(CPGE sender, CustomMessageType type, object obj)
        {
            switch (type)
            {
                case CustomMessageType.GiftUnlocked:
                    CheckIfGiftCanBeUnlocked(sender);
                    break;
                case CustomMessageType.SitNGoSummaries:
                case CustomMessageType.TournamentsSummaries:
                    RefreshTournaments(sender, obj as List<TournamentSummary>);
                    break;
                case CustomMessageType.TableSummaries:
                    RefreshTables(sender, obj as List<TableSummary>);
                    break;
                case CustomMessageType.TableSummary:
                    // Join an empty table
                    var t = obj as TableSummary;
                    var table = JoinTable(t);

                    // Bid when its my turn
                    TableHookEvents(table);
                    break;
            }
        }

        private void CheckIfGiftCanBeUnlocked(CPGE sender)
        {
            // Only play-money gifts are checked, whatever BotCurrency is set to.
            var myGift = sender.GiftThatCanBeUnlocked(Currency.PlayMoney);
            if (myGift != null)
            {
                Send(new ClientMsg
                {
                    Type = ClientMsgType.GiftUnlock,
                    Value = myGift.Id
                });

                Log(this, "Unlock gift #" + myGift.Id);
            }
        }

        /// <summary>
        /// Each tick after 10 minutes without sending anything has a 5% chance to disconnect, so on
        /// average the bot lasts about 20 more ticks, roughly 20 minutes. After disconnecting, the
        /// timer stops itself for good.
        /// </summary>
        void _timerActive_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (LastMsgSent.AddMinutes(10) < DateTime.Now)
            {
                if (Util.Rnd.NextDouble() < 0.05)
                {
                    Disconnect("Inactive for 10 minutes");

                    _timerActive.Stop();
                    _timerActive.Dispose();
                }
            }
        }

        void Client_OnDataSent(object sender, ClientMsgType type, int size)
        {
            // Only outgoing traffic counts as activity; a bot that only receives messages still
            // ages toward the inactivity disconnect.
            LastMsgSent = DateTime.Now;
        }
        void Client_OnConnected(CPGE sender, MemberProfile profile)
        {
            // Each new connection, including the one after an account is created, starts the table
            // search.
            RefreshListOfTables();
        }

        void Client_OnDisconnect()
        {
            // CPGE may already have reconnected (it retries before this handler runs).
            if (!IsConnected)
                OnClientDisconnect?.Invoke(this);
        }

        private void RefreshTournaments(CPGE sender, List<TournamentSummary> tournaments)
        {
            // The flags come from the filter built by the last RefreshListOfTables, not from the
            // kind of list just received.
            var tableFilter = _tableFilter;
            var ring = (tableFilter & RefreshTableOption.TypeRing) == RefreshTableOption.TypeRing;
            var sitNGo = (tableFilter & RefreshTableOption.TypeSitnGo) == RefreshTableOption.TypeSitnGo;
            var mtt = (tableFilter & RefreshTableOption.TypeTournament) == RefreshTableOption.TypeTournament;
            var ratioJoin = 1.0;

            // MTT registration is tried every time when tournaments are the only flagged type.
            // When ring or sit-and-go are also flagged, it is tried only half the time, which
            // leaves room for the sit-and-go branch.
            if (ring || sitNGo)
                ratioJoin = 0.5;

            // Join a waiting mtt
            if (mtt && Util.Rnd.NextDouble() < ratioJoin)
            {
                // Take(1) keeps only the registrable, non-full tournament starting soonest, so the
                // random index below is always 0.
                var re = tournaments.Where(t => t.Type == TableType.Tournament && t.CanRegister() && t.NbPlayerRegistered < t.MaxPlayers)
                                    .OrderBy(t => t.DateStarting).Take(1).ToList();

                if (re.Count > 0)
                {
                    JoinTournament(sender, re[Util.Rnd.Next(re.Count)]);
                    return;
                }
            }

            // Sit-and-go joins get a new draw, at half odds only when ring games are flagged as
            // well.
            ratioJoin = 1;

            if (ring)
                ratioJoin = 0.5;

            // Join a sit and go that is open for registration
            if (sitNGo && Util.Rnd.NextDouble() < ratioJoin)
            {
                // Prefers the open sit-and-go with the most registered players. Ties get a
                // random order, and one of the top three is picked.
                var re = tournaments.Where(t => t.Type == TableType.SitnGo && t.Status2 == TournamentStatus2.RegistrationOpen)
                                    .OrderByDescending(t => t.NbPlayerRegistered).ThenBy(t => Util.Rnd.NextDouble()).Take(3).ToList();

                if (re.Count > 0)
                    JoinTournament(sender, re[Util.Rnd.Next(re.Count)]);
            }
        }

        /// <summary>
        /// Joins one of the listed tables at random, unless the bot already sits at one of them or
        /// waits for the snapshot of a table it joined.
        /// </summary>
        private void RefreshTables(CPGE sender, List<TableSummary> tables)
        {
            // A non-tournament table whose Info is still null counts as one the bot is already
            // joining. A tournament table without Info does not block a new join.
            if (tables == null || Tables.Any(t => t.Info == null ? !t.IsTournament : t.Info.Players?.Any(IsMe) == true))
                return;

            var candidates = tables.Where(CanJoinTable).ToList();
            if (candidates.Count == 0)
                return;

            // The table is hooked right after joining, so its first Info message can trigger
            // TakeSeat.
            TableHookEvents(JoinTable(candidates[Util.Rnd.Next(candidates.Count)]));
        }

        private void JoinTournament(CPGE sender, TournamentSummary tournament)
        {
            // Remembers the tournament object so the re-entry case can log its id.
            Mtt = sender.GetTournament(tournament);
            Send(ClientMsg.MTTRegister(tournament.Id, true));
            Log(this, "Register tournament #" + tournament.Id);
        }

        private void TableHookEvents(Table table)
        {
            // Each call adds another subscription, so a table hooked twice runs Table_OnTableMsg
            // twice for each message.
            table.OnTableMsg += Table_OnTableMsg;
        }

        void c_OnServerMsg(CPGE sender, ServerMsg msg)
        {
            switch (msg.Type)
            {
                case ServerMsgType.MTTTableAssigned:
                    // Only my own tournament table assignment hooks the table, so its seat and bid
                    // messages reach this client.
                    if (msg.IdPlayer == MyId)
                    {
                        // For this message, Value carries the table id of the tournament seat.
                        var t = GetTable((int)msg.Value);
                        TableHookEvents(t);
                    }
                    break;
                case ServerMsgType.PlayerBalance:
                    // Each balance update below 50000 play-money cash asks the server for more
                    // play money.
                    if (GetMoneyBalance(BotCurrency, AccountType.CashAvailable) < 50000)
                        Send(new ClientMsg
                        {
                            Type = ClientMsgType.RequestPlayMoney
                        });

                    // The gift check on a balance update runs only once per client; later unlocks
                    // come through the GiftUnlocked custom message.
                    if (!_checkBonus)
                    {
                        _checkBonus = true;
                        CheckIfGiftCanBeUnlocked(sender);
                    }
                    break;
                case ServerMsgType.AskMakeDeal:
                    if (Settings.Current.MakeDeal)
                    {
                        // Make a deal
                        Send(new ClientMsg
                        {
                            Type = ClientMsgType.SetMakeDeal,
                            IdTournament = msg.IdTournament,
                            Value = 1
                        });
                    }
                    break;
                case ServerMsgType.AskPlayerReEntry:
                    if (!Settings.Current.ReEntry)
                        break;

                    // Register again
                    Send(ClientMsg.MTTRegister(msg.IdTournament, true));
                    Log(this, "Re-Entry tournament #" + Mtt.Id);
                    break;
                case ServerMsgType.ConnectResponse:
                    if (msg.ErrorCode != Error.LoginUserNotFound)
                        break;

                    // Create the bot account, then log in again
                    var profile = new MemberProfile
                    {
                        Username = Username,
                        Password = BotPassword,
                        Gender = (Gender & AvatarClass.Male) == AvatarClass.Male ? 'M' : 'F',
                        AgeGroup = Util.Rnd.Next(1, 4),
                        Email = Username.Replace(' ', '_') + BotEmailPrefix + "@example.com",
                        ReferalCode = "BotPoker"
                    };

                    // Avatars matching the bot's gender in every adult age band.
                    // Next(Count) throws if this list is empty.
                    var avatars = ResourceManager.GetAvatars(Gender | AvatarClass._18_30 | AvatarClass._30_45 | AvatarClass._45);
                    profile.Avatar = avatars[Util.Rnd.Next(avatars.Count)];

                    // The profile is sent first, so the login right after it can find the new
                    // account.
                    Send(profile, ClientMsgType.MemberProfile);
                    Connect(Username, BotPassword, null);
                    break;
                case ServerMsgType.Error:
                    var error = (Error)msg.Value;
                    // Marks the message handled so other subscribers can see it was dealt with.
                    msg.Handled();

                    // The post-increment compares the old value. The counted errors 1 through 11
                    // pass, and the 12th and every later one call Disconnect. NotConnected errors
                    // skip the increment entirely.
                    if (error != Error.NotConnected && _errorCount++ > 10)
                        Disconnect(error.ToString());
                    break;
            }
        }

        /// <summary>
        /// Handles only broadcast messages (IdPlayer 0) and messages about this bot. Exceptions are
        /// logged and swallowed, so one bad message does not stop later ones.
        /// </summary>
        void Table_OnTableMsg(Table table, ServerMsg msg, Player me)
        {
            try
            {
                if (msg.IdPlayer == 0 || msg.IdPlayer == MyId)
                {
                    switch (msg.Type)
                    {
                        case ServerMsgType.Info:
                            // We are not seated
                            if (msg.Info.Players.FirstOrDefault(p => p != null && p.Id == MyId) == null)
                            {
                                TakeSeat(msg.Info.Id, msg.Info.Players.IndexOf(null));
                            }
                            else if (table.Me == null)
                            {
                                TakeSeat(msg.Info.Id, msg.Info.Players.IndexOf(null));
                            }
                            break;

                        case ServerMsgType.PlayerTurnChange:
                            if (msg.IdPlayer != MyId)
                                break;

                            // Choose a bit according to specifity named in settings
                            BidRandomAsync(msg.Value, msg.Value2, msg.Value3, me, table);
                            break;
                        case ServerMsgType.HandStart:
                            // On training tables, every hand start sends the training play message
                            // and asks to pay the big blind next hand, and a broke bot buys chips.
                            if (table.Type == TableType.Training)
                            {
                                Send(new ClientMsg
                                {
                                    Type = ClientMsgType.TrainingGamePlay,
                                    Value2 = 1,
                                    Value3 = 2
                                });

                                Send(ClientMsg.PayBBOnNextHand(table.Id, true));

                                if (me.Id == msg.IdPlayer && me.Money == 0)
                                    BuyChips(me, table);
                            }
                            break;
                        case ServerMsgType.PlayerStatus:
                            // Outside training tables, a bot that left its seat asks to be moved
                            // to another table instead of leaving.
                            if (msg.Value == (long)PlayerStatus.LeaveSeat)
                            {
                                if (table.Type == TableType.Training)
                                {
                                    if (me.Money == 0)
                                    {
                                        BuyChips(me, table);
                                    }
                                    else
                                    {
                                        Send(ClientMsg.LeaveTable(table.Id));
                                        _tablesToNotJoin.Add(table.Id);
                                        JoinAnotherTable();
                                    }
                                }
                                else
                                {
                                    Send(ClientMsg.ChangeStatus(table.Id, PlayerStatus.LookingForTable));
                                }
                            }
                            break;
                        case ServerMsgType.PlayerLeave:
                            // Time to join a new table
                            if (table.IsTournament)
                                return;

                            Send(ClientMsg.LeaveTable(table.Id));

                            // Remember that this table don't want bot
                            _tablesToNotJoin.Add(table.Id);

                            // And join another table
                            JoinAnotherTable();
                            break;
                        case ServerMsgType.AskShowCard:
                            // Sometimes show the cards
                            if (Util.Rnd.NextDouble() < 0.3)
                                Send(ClientMsg.ShowCard(table.Id, table.Info.HandNumber, true));
                            break;
                        case ServerMsgType.AskPlayerRebuy:
                            // Values lists the players asked to rebuy. A tournament rebuy sends 1
                            // with 10% odds, and a ring rebuy sends the minimum buy-in
                            // (TakeSeatMin times the big blind) half the time; otherwise both send
                            // -1.
                            if (me != null && msg.Values.Contains(me.Id))
                            {
                                if (table.Tour != null)
                                {
                                    Send(ClientMsg.BuyChips(table.Id, Util.Rnd.NextDouble() < 0.1 ? 1 : -1, table.Tour.Id));
                                }
                                else
                                {
                                    Send(ClientMsg.BuyChips(table.Id, Util.Rnd.NextDouble() < 0.5 ? table.SummaryRing.TakeSeatMin * table.SummaryRing.BB : -1, 0));
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log($"Error while handling {msg.Type} on table #{table.Id}", ex,
                    false);
            }
        }

        /// <summary>
        /// For example, with Blind 10 and TakeSeatMin 20, cash under 400 only triggers a play-money
        /// request. Otherwise the bot targets a stack of 10*2*20*2 = 800, so holding 100 it buys
        /// 700, or less if its cash is below that.
        /// </summary>
        private void BuyChips(Player me, Table table)
        {
            var myMoney = GetMoneyBalance(BotCurrency, AccountType.CashAvailable);

            // Not enough money to play
            if (myMoney < table.SummaryRing.TakeSeatMin * table.Blind * 2)
            {
                if (BotCurrency == Currency.PlayMoney)
                    Send(new ClientMsg
                    {
                        Type = ClientMsgType.RequestPlayMoney
                    });
                else
                {
                    // This branch is reached only when BotCurrency is changed to something other
                    // than play money.
                    Disconnect("Not enough money");
                    ExceptionLog.Log("Not enough money to join table", new Exception(), false);
                }

                return;
            }

            var moneyBid = (table.SummaryRing.Blind * 2) * table.SummaryRing.TakeSeatMin * 2 - me.Money;

            moneyBid = Math.Min(myMoney, moneyBid);

            // Nothing is bought when the stack already meets the target.
            if (moneyBid <= 0)
                return;

            BuyChips(table.Id, moneyBid);
        }

        /// <summary>
        /// Leave the current table
        /// </summary>
        public void LeaveCurrentTable()
        {
            // Leave all the table (tables can have been awared)
            foreach (var t in Tables.ToList())
            {
                if (t.IsTournament)
                    continue;

                Send(ClientMsg.ChangeStatus(t.Id, PlayerStatus.LeaveSeat));

                // Remember that this table don't want bot
                _tablesToNotJoin.Add(t.Id);
            }
        }

        /// <summary>
        /// Join another table
        /// </summary>
        public void JoinAnotherTable()
        {
            // Does not leave the current table; it only requests a new list, and RefreshTables
            // then refuses to join while the bot still sits somewhere.
            RefreshListOfTables();
        }

        private void RefreshListOfTables()
        {
            // Starts from the base filter on every call, so flags from the previous refresh never
            // carry over.
            _tableFilter = BaseTableFilter;

            var specialties = new List<RefreshTableOption>();

            // Choose a specialty randomly
            if (Settings.Current.PlaySitNGo)
                specialties.Add(RefreshTableOption.TypeSitnGo);

            if (Settings.Current.PlayRing)
                specialties.Add(RefreshTableOption.TypeRing);

            if (Settings.Current.PlayNow)
                specialties.Add(RefreshTableOption.TypePlayNow);

            if (Settings.Current.PlayMTT)
                specialties.Add(RefreshTableOption.TypeTournament);

            // With no game type enabled in settings, no request is sent and _tableFilter keeps
            // only the base flags.
            if (specialties.Count == 0)
                return;

            _tableFilter |= RefreshTableOption.HideFull;
            // Exactly one game type is picked per refresh, with equal odds among the enabled ones;
            // every enabled variant is added below.
            _tableFilter |= specialties[Util.Rnd.Next(specialties.Count)];

            if (Settings.Current.VariantTexasHoldEm)
                _tableFilter |= RefreshTableOption.VariantHoldem;

            if (Settings.Current.VariantOmaha)
            {
                _tableFilter |= RefreshTableOption.VariantOmaha;
                _tableFilter |= RefreshTableOption.VariantOmahaHiLow;
                _tableFilter |= RefreshTableOption.VariantOmaha5;
                _tableFilter |= RefreshTableOption.VariantOmaha5HiLow;
            }

            if (Settings.Current.Variant7Stud)
            {
                _tableFilter |= RefreshTableOption.Variant7Stud;
            }

            // Refresh the tables, full ones hidden
            RefreshTables(BotCurrency, _tableFilter, NumberOfSeats.SeatsAll);
        }

        /// <summary>
        /// The delay is 0 with PlayInstant. Otherwise it is 100 ms with 20% odds, else 1 to 1999
        /// ms, plus 5000 ms on a further 5% draw (for example 1500 becomes 6500). The bid then runs
        /// on a pool thread, so the message handler never blocks.
        /// </summary>
        private void BidRandomAsync(long minimumBid, long minimumRaise, long maximumBid, Player me, Table t)
        {
            var wait = 0;

            if (!Settings.Current.PlayInstant)
            {
                wait = Util.Rnd.Next(1, AverageTimeToWaitMs);

                if (Util.Rnd.NextDouble() < ChancePlayInstant)
                    wait = 100;
                else if (Util.Rnd.NextDouble() < ExtraWaitTimeChance)
                {
                    // Adding a delay of more than 4 seconds
                    wait += 5000;
                }
            }

            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(wait);
                BidRandom(minimumBid, minimumRaise, maximumBid, me, t);
            });
        }

        private void BidRandom(long minimumBid, long minimumRaise, long maximumBid, Player me, Table t)
        {
            var blind = t.BlindCurrent;

            try
            {
                // Can only check
                if (minimumRaise == 0)
                {
                    // Sometimes use standup
                    if (Util.Rnd.NextDouble() < 0.5)
                        Bid(t.Id, t.Info.HandNumber, -1);
                    else
                        Bid(t.Id, t.Info.HandNumber, minimumBid);
                    return;
                }

                // Aggressive bots go all-in half the time, before any hand evaluation.
                if (Settings.Current.Aggresive)
                {
                    if (Util.Rnd.NextDouble() < 0.5)
                    {
                        // All in
                        Bid(t.Id, t.Info.HandNumber, maximumBid);
                        return;
                    }
                }

                // Sometimes raise
                if (Util.Rnd.NextDouble() < 0.05)
                {
                    // Bid
                    var moneyToBid = Util.RoundBid(Util.RndBetween(minimumRaise, minimumRaise * 4), minimumRaise, maximumBid, blind);
                    Bid(t.Id, t.Info.HandNumber, moneyToBid);

                    return;
                }

                // Without visible cards the bot sends no bid at all for this turn.
                if (me.Cards == null || me.Cards.Count == 0 || me.Cards.FirstOrDefault().IsHidden)
                    return;

                Hand hand;

                // The odds estimate is limited to 0.2 time units, so the choice rests on a quick
                // approximation.
                var chance = t.ChanceToWin(out hand, maxTime: 0.2);

                // If does not really understand his cards
                if (chance < 0.2 && minimumBid > me.MoneyBid)
                {
                    Bid(t.Id, t.Info.HandNumber, -1);
                    return;
                }

                // A better hand
                var minBidWanted = ChanceToWinToMinBet(chance) * blind * 2;
                var maxBidWanted = ChanceToWinToMaxBet(chance) * blind * 2;

                // Remove money already bid
                minBidWanted -= me.MoneyBidTotal;
                maxBidWanted -= me.MoneyBidTotal;

                // Bid is too high 
                if (me.MoneyBid < minimumBid && minimumBid > maxBidWanted)
                {
                    Bid(t.Id, t.Info.HandNumber, -1);
                }
                else if (minBidWanted > minimumRaise)
                {
                    // Bid
                    var moneyToBid = Util.RoundBid(Util.RndBetween(minBidWanted, minBidWanted * 2), minimumRaise, maximumBid, blind * 2);
                    Bid(t.Id, t.Info.HandNumber, moneyToBid);
                }
                // Else sickout
                else
                {
                    // Calls, capped at maximumBid when the call costs more than the bot can put
                    // in.
                    Bid(t.Id, t.Info.HandNumber, Math.Min(minimumBid, maximumBid));
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Error while bidding", ex, false);
            }
        }

        /// <summary>
        /// Returns a number of big blinds. Below 0.5 it is 0, 0.5 gives ceil(e^0.8) = 3, 0.95 gives
        /// ceil(e^2.6) = 14, and above 0.95 it jumps to 10000.
        /// </summary>
        private static int ChanceToWinToMinBet(double chance)
        {
            if (chance < 0.5)
                return 0;
            if (chance > 0.95)
                return 10000;

            return (int)Math.Ceiling(Math.Exp((chance - 0.3) * 4));
        }

        /// <summary>
        /// Same scale as the minimum: below 0.2 it is 0, 0.2 gives ceil(e^0.8) = 3, 0.8 gives
        /// ceil(e^3.2) = 25, and above 0.8 it jumps to 10000.
        /// </summary>
        private static int ChanceToWinToMaxBet(double chance)
        {
            if (chance < 0.2)
                return 0;

            if (chance > 0.8)
                return 10000;

            return (int)Math.Ceiling(Math.Exp(chance * 4));
        }

        private bool CanJoinTable(TableSummary t)
        {
            // Tournament tables are never joined directly. Full tables are skipped too, except
            // tutorial tables, which are joined even when full.
            return t.Type != TableType.Tournament &&
                   !_tablesToNotJoin.Contains(t.Id) &&
                   (t.PlayerCount != t.MaxPlayers || t.Type == TableType.Tutorial);
        }

        private bool IsMe(Player p)
        {
            return p != null && p.Id == MyId;
        }

        public override string ToString()
        {
            return Profile.Username;
        }
    }
}
