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
    /// <summary>
    /// Each bot connects, creates its account on first contact, picks a table or tournament from
    /// the settings, and bets after a random delay.
    /// </summary>
    internal class Client : CPGE, IDisposable
    {
        static string BotPassword = "stress";
        static Currency BotCurrency = Currency.Fake;
        static string BotEmailPrefix = "_bot";

        public delegate void LogDelegate(Client client, string msg);

        private const double ChancePlayInstant = 0.2;
        private const int AvegateTimeToWaitMs = 2000;
        private const double ExtraWaitTimeChance = 0.05;

        // Events

        public event LogDelegate Log;

        /// <summary>
        /// Filter used to refresh the tables
        /// </summary>
        static RefreshTableOption BaseTableFilter = (RefreshTableOption)196855;
        private RefreshTableOption _tableFilter;

        private bool _checkBonus = false;
        private int _errorCount = 0;

        private Tournament Mtt { get; set; }

        public string Username { get; }
        private AvatarClass Gender { get; }

        private DateTime LastMsgSent { get; set; }

        private readonly System.Timers.Timer _timerActive;
        private readonly HashSet<int> _tablesToNotJoin; 

        public void Connect()
        {
            // Next(6) returns 0 to 5, so each of the six branches below is one platform reported
            // to the server with equal odds.
            var rnd = new Random().Next(6);

            if (rnd == 0)
                Platform = Platform.Android;
            else if (rnd == 1)
                Platform = Platform.Chrome;
            else if (rnd == 2)
                Platform = Platform.Firefox;
            else if (rnd == 3)
                Platform = Platform.Explorer;
            else if (rnd == 4)
                Platform = Platform.Safari;
            else if (rnd == 5)
                Platform = Platform.IPhone;

            Connect(SettingsProgram.ServerIP, SettingsProgram.Port, true);

            // Waits at most about five seconds, polling every 100 ms. After a timeout the method
            // returns without hooking the inactivity timer.
            var watchTime = new Stopwatch();

            watchTime.Start();

            while (!IsConnected)
            {
                Thread.Sleep(100);

                if (watchTime.Elapsed.TotalSeconds > 5)
                    break;
            }

            if (IsConnected)
            {
                LastMsgSent = DateTime.Now;
                // Hooked only once connected, so the inactivity check measures from this first
                // timestamp.
                _timerActive.Elapsed += _timerActive_Elapsed;
            }
        }

        void Client_OnCustomMessage(CPGE sender, CustomMessageType type, object obj)
        {
            switch (type)
            {
                case CustomMessageType.CheckIfGiftCanBeUnlocked:
                    CheckIfGiftCanBeUnlocked(sender);
                    break;
                case CustomMessageType.RefreshTablesInProgress:
                case CustomMessageType.RefreshAllTables:
                    RefreshTournaments(sender, obj as List<TournamentSummary>);
                    break;
                case CustomMessageType.RefreshTables:
                    RefreshTables(sender, obj as List<TableSummary>);
                    break;
                // Try to connect again when the recalculation of the servers give us a server
                case CustomMessageType.RefreshServer:
                    // Logs in again with the fixed bot password, the same credentials used when
                    // the account was created.
                    Connect(Username, BotPassword, null);
                    break;
                case CustomMessageType.JoinNewTable:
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
            var myGift = sender.GiftThatCanBeUnlocked(Currency.Fake);
            if (myGift != null)
            {
                Send(new ClientMsg
                {
                    Type = ClientMsgType.CHECK_FOR_GIFT_UNLOCK,
                    Value = myGift.Id
                });

                Log(this, "Unlock gift #" + myGift.Id);
            }
        }

        void _timerActive_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Nothing happens until ten minutes pass without a sent message. After that, each tick
            // has only a 5% chance to disconnect, so idle bots leave at scattered times rather
            // than all at once.
            if (LastMsgSent.AddMinutes(10) < DateTime.Now)
            {
                if (Util.Rnd.NextDouble() < ExtraWaitTimeChance)
                {
                    Disconnect("Inactive for 10 minutes");

                    // Stopped and disposed after the disconnect, so this handler never disconnects
                    // twice.
                    _timerActive.Stop();
                    _timerActive.Dispose();
                }
            }
        }

        void Client_OnDataSent(object sender, ClientMsgType type, int size)
        {
            // Every outgoing message resets the ten-minute inactivity clock.
            LastMsgSent = DateTime.Now;
        }
        void Client_OnConnected(CPGE sender, MemberProfile profile)
        {
            RefreshListOfTables();
        }

        void Client_OnDisconnect()
        {
        }

        private void RefreshTournaments(CPGE sender, List<TournamentSummary> tournaments)
        {
            var tableFilter = _tableFilter;
            var ring = (tableFilter & RefreshTableOption.Normal) == RefreshTableOption.Normal;
            var sitNGo = (tableFilter & RefreshTableOption.PlayerlessTournament) == RefreshTableOption.PlayerlessTournament;
            var mtt = (tableFilter & RefreshTableOption.WithPlayer) == RefreshTableOption.WithPlayer;
            // With only the MTT flag set, the bot always tries an MTT. If ring or sit-and-go is
            // also set, it tries one only half the time.
            var ratioJoin = 1.0;

            if (ring || sitNGo)
                ratioJoin = 0.5;

            // Join a waiting mtt
            if (mtt && Util.Rnd.NextDouble() < ratioJoin)
            {
                // Keeps only the earliest-starting MTT that is open and not full. The random index
                // below therefore always picks that one.
                var re = tournaments.Where(t => t.Type == TableType.MTT && t.CanRegister() && t.NbPlayerRegistered < t.MaxPlayers)
                                    .OrderBy(t => t.DateStarting).Take(1).ToList();

                if (re.Count > 0)
                {
                    JoinTournament(sender, re[Util.Rnd.Next(re.Count)]);
                    return;
                }
            }

            // Second roll for sit-and-go: always if ring is not set, half the time otherwise.
            ratioJoin = 1;

            if (ring)
                ratioJoin = 0.5;

            // Join a running sit and go
            if (sitNGo && Util.Rnd.NextDouble() < ratioJoin)
            {
                // Prefers the running sit-and-go with the most registered players. Ties get a
                // random order, and one of the top three is picked.
                var re = tournaments.Where(t => t.Type == TableType.SitNGo && t.Status2 == TournamentStatus2.InProgress)
                                    .OrderByDescending(t => t.NbPlayerRegistered).ThenBy(t => Util.Rnd.NextDouble()).Take(3).ToList();

                if (re.Count > 0)
                    JoinTournament(sender, re[Util.Rnd.Next(re.Count)]);
            }
        }

        private void TableHookEvents(Table table)
        {
            table.OnTableMsg += Table_OnTableMsg;
        }

        void c_OnServerMsg(CPGE sender, ServerMsg msg)
        {
            switch (msg.Type)
            {
                case ServerMsgType.ADD_PLAYERS_WAITING_LIST:
                    // Only my own waiting-list entry hooks the table, so its seat and bid messages
                    // reach this client.
                    if (msg.IdPlayer == MyId)
                    {
                        var t = GetTable((int)msg.Value);
                        TableHookEvents(t);
                    }
                    break;
                case ServerMsgType.CASHIER_GET_BALANCE:
                    // Play-money top-up whenever the chip balance falls below 50000.
                    if (GetMoneyBalance(BotCurrency, AccountType.Chips) < 50000)
                        Send(new ClientMsg
                        {
                            Type = ClientMsgType.CASHIER_ADD_FAKE_MONEY
                        });

                    // Gift check runs only on the first balance reply of this client.
                    if (!_checkBonus)
                    {
                        _checkBonus = true;
                        CheckIfGiftCanBeUnlocked(sender);
                    }
                    break;
                case ServerMsgType.MTT_REGISTER:
                    if (Settings.Current.MakeDeal)
                    {
                        // Make a deal
                        Send(new ClientMsg
                        {
                            Type = ClientMsgType.MTT_MAKE_DEAL,
                            IdTournament = msg.IdTournament,
                            Value = 1
                        });
                    }
                    break;
                case ServerMsgType.MTT_DEREGISTER:
                    if (!Settings.Current.ReEntry)
                        break;

                    // Register again
                    Send(ClientMsg.MTTRegister(msg.IdTournament, true));
                    Log(this, "Re-Entry tournament #" + Mtt.Id);
                    break;
                case ServerMsgType.HELLO:
                    // Only an unknown-user greeting triggers account creation. Other greetings are
                    // ignored here.
                    if (msg.ErrorCode != Error.UNKNOWN_USER)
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

                    // Avatars matching the bot's gender and the free, adult and human classes.
                    // Next(Count) throws if this list is empty.
                    var avatars = ResourceManager.GetAvatars(Gender | AvatarClass.Free | AvatarClass.Adult | AvatarClass.Human);
                    profile.Avatar = avatars[Util.Rnd.Next(avatars.Count)];

                    Send(profile, ClientMsgType.CREATE_ACCOUNT);
                    // Logs in again right after the create request so the new account is used.
                    Connect(Username, BotPassword, null);
                    break;
                case ServerMsgType.ERROR:
                    var error = (Error)(int)msg.Value;
                    msg.Handled();

                    // Dangling-connection errors never count, because of short-circuit evaluation.
                    // The counter is post-incremented, so the twelfth counted error disconnects.
                    if (error != Error.CONNECTION_DANGLING && _errorCount++ > 10)
                        Disconnect(error.ToString());
                    break;
            }
        }

        void Table_OnTableMsg(Table table, ServerMsg msg, Player me)
        {
            try
            {
                // Handles broadcast messages (player id 0) and messages about me; messages aimed
                // at other players are skipped.
                if (msg.IdPlayer == 0 || msg.IdPlayer == MyId)
                {
                    switch (msg.Type)
                    {
                        // Sits down either when the seat list lacks me or when the table has not
                        // yet bound me as its player.
                        case ServerMsgType.TAKE_SEAT:
                            // We are not seated
                            if (msg.Info.Players.FirstOrDefault(p => p != null && p.Id == MyId) == null)
                            {
                                TakeSeat(msg.Info.Id);
                            }
                            else if (table.Me == null)
                            {
                                TakeSeat(msg.Info.Id);
                            }
                            break;

                        // Value, Value2 and Value3 carry the minimum bid, minimum raise and
                        // maximum bid.
                        case ServerMsgType.BID_NEXT:
                            if (msg.IdPlayer != MyId)
                                break;

                            // Choose a bit according to specifity named in settings
                            BidRandomAsync(msg.Value, msg.Value2, msg.Value3, me, table);
                            break;
                        case ServerMsgType.NEW_HAND:
                            if (table.Type == TableType.Training)
                            {
                                Send(new ClientMsg
                                {
                                    Type = ClientMsgType.TRAINING_GAME_PLAY,
                                    Value2 = 1,
                                    Value3 = 2
                                });

                                Send(ClientMsg.PayBBOnNextHand(table.Id, true));

                                // On training tables a busted bot rebuys at the start of the hand.
                                if (me.Id == msg.IdPlayer && me.Money == 0)
                                    BuyChips(me, table);
                            }
                            break;
                        case ServerMsgType.PLAYER_STATUS:
                            // A training bot with chips left abandons and blacklists the table. On
                            // other tables it asks the server for a new seat.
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
                        // Tournament tables are kept; only ring tables are left and blacklisted.
                        case ServerMsgType.LEFT:
                            // Time to join a new table
                            if (table.IsTournament)
                                return;

                            Send(ClientMsg.LeaveTable(table.Id));

                            // Remember that this table don't want bot
                            _tablesToNotJoin.Add(table.Id);

                            // And join another table
                            JoinAnotherTable();
                            break;
                        case ServerMsgType.SHOWDOWN:
                            // Sometimes show the cards
                            if (Util.Rnd.NextDouble() < 0.3)
                                Send(ClientMsg.ShowCard(table.Id, table.Info.HandNumber, true));
                            break;
                        case ServerMsgType.BUYIN:
                            // Answers only a buy-in request that lists my id. Tournaments send 1
                            // one time in ten, else -1. Ring tables buy the seat minimum in big
                            // blinds half the time, else -1.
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
            catch (Exception)
            {
            }
        }

        private void BuyChips(Player me, Table table)
        {
            // Buys chips toward a target stack, asking the cashier for play money first when the
            // balance is too low.
            var myMoney = GetMoneyBalance(BotCurrency, AccountType.Chips);

            // Not enough money to play
            if (myMoney < table.SummaryRing.TakeSeatMin * table.Blind * 2)
            {
                if (BotCurrency == Currency.Fake)
                    Send(new ClientMsg
                    {
                        Type = ClientMsgType.CASHIER_ADD_FAKE_MONEY
                    });
                else
                {
                    Disconnect("Not enough money");
                    ExceptionLog.Log("Not enough money to join table", new Exception(), false);
                }

                return;
            }

            // Target is twice the seat minimum in big blinds. With blind 10, TakeSeatMin 20 and
            // 300 on the table: 20 * 20 * 2 - 300 = 500, capped by the balance.
            var moneyBid = (table.SummaryRing.Blind * 2) * table.SummaryRing.TakeSeatMin * 2 - me.Money;

            moneyBid = Math.Min(myMoney, moneyBid);

            // Already at or above the target stack, so nothing is bought.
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

                Send(ClientMsg.ChangeStatus(t.Id, PlayerStatus.Left));

                // Remember that this table don't want bot
                _tablesToNotJoin.Add(t.Id);
            }
        }

        /// <summary>
        /// Join another table
        /// </summary>
        public void JoinAnotherTable()
        {
            RefreshListOfTables();
        }

        private void RefreshListOfTables()
        {
            // Reset on every refresh so a specialty picked earlier does not stay set.
            _tableFilter = BaseTableFilter;

            var specialties = new List<RefreshTableOption>();

            // Choose a specialty randomly
            if (Settings.Current.PlaySitNGo)
                specialties.Add(RefreshTableOption.PlayerlessTournament);

            if (Settings.Current.PlayRing)
                specialties.Add(RefreshTableOption.Normal);

            if (Settings.Current.PlayNow)
                specialties.Add(RefreshTableOption.PlayNow);

            if (Settings.Current.PlayMTT)
                specialties.Add(RefreshTableOption.WithPlayer);

            // With no game kind enabled, no refresh request is sent.
            if (specialties.Count == 0)
                return;

            _tableFilter |= RefreshTableOption.StatusPlay;
            // Exactly one specialty per refresh, chosen uniformly. All enabled variants are added
            // together.
            _tableFilter |= specialties[Util.Rnd.Next(specialties.Count)];

            if (Settings.Current.VariantTexasHoldEm)
                _tableFilter |= RefreshTableOption.Variant_Texas;

            if (Settings.Current.VariantOmaha)
            {
                _tableFilter |= RefreshTableOption.Variant_Omaha;
                _tableFilter |= RefreshTableOption.Variant_OmahaHI;
                _tableFilter |= RefreshTableOption.Variant_Omaha8;
                _tableFilter |= RefreshTableOption.Variant_Omaha8HI;
            }

            if (Settings.Current.Variant7Stud)
            {
                _tableFilter |= RefreshTableOption.Variant_7Stud;
            }

            // Refresh tables with status of play
            RefreshTables(BotCurrency, _tableFilter);
        }

        /// <summary>
        /// Picks a think time, then places the bid on the thread pool so the message handler does
        /// not block.
        /// </summary>
        private void BidRandomAsync(long minimumBid, long minimumRaise, long maximumBid, Player me, Table t)
        {
            var wait = 0;

            if (!Settings.Current.PlayInstant)
            {
                // Usually 1 to 1999 ms. One time in five it is 100 ms. About 4% of the time it
                // becomes 5001 to 6999 ms.
                wait = Util.Rnd.Next(1, AvegateTimeToWaitMs);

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
            // Returns with no bid when my cards are absent or hidden. Other paths send -1, a call,
            // or a raise.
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
                if (Util.Rnd.NextDouble() < ExtraWaitTimeChance)
                {
                    // Bid
                    var moneyToBid = Util.RoundBid(Util.RndBetween(minimumRaise, minimumRaise * 4), minimumRaise, maximumBid, blind);
                    Bid(t.Id, t.Info.HandNumber, moneyToBid);

                    return;
                }

                if (me.Cards == null || me.Cards.Count == 0 || me.Cards.FirstOrDefault().IsHidden)
                    return;

                Hand hand;

                var chance = t.ChanceToWin(out hand, ChancePlayInstant);

                // If does not really understand his cards
                if (chance < ChancePlayInstant && minimumBid > me.MoneyBid)
                {
                    Bid(t.Id, t.Info.HandNumber, -1);
                    return;
                }

                // A better hand
                var minBidDepacrated = ChanceToWinToMinBet(chance) * blind * 2;
                var maxBidDepacrated = ChanceToWinToMaxBet(chance) * blind * 2;

                // Remove money already bid
                minBidDepacrated -= me.MoneyBidTotal;
                maxBidDepacrated -= me.MoneyBidTotal;

                // Bid is too high 
                if (me.MoneyBid < minimumBid && minimumBid > maxBidDepacrated)
                {
                    Bid(t.Id, t.Info.HandNumber, -1);
                }
                else if (minBidDepacrated > minimumRaise)
                {
                    // Bid
                    var moneyToBid = Util.RoundBid(Util.RndBetween(minBidDepacrated, minBidDepacrated * 2), minimumRaise, maximumBid, blind * 2);
                    Bid(t.Id, t.Info.HandNumber, moneyToBid);
                }
                // Else sickout
                else
                {
                    // Otherwise calls, never above the maximum bid.
                    Bid(t.Id, t.Info.HandNumber, Math.Min(minimumBid, maximumBid));
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Log("Error while bidding", ex, false);
            }
        }

        /// <summary>
        /// Below 0.5 no bet is sought; above 0.95 it is unbounded. At 0.7: ceil(e^1.6) = 5 big
        /// blinds; at 0.5: ceil(e^0.8) = 3.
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
        /// Above 0.8 it is unbounded. At 0.5: ceil(e^2) = 8 big blinds; at 0.8: ceil(e^3.2) = 25.
        /// </summary>
        private static int ChanceToWinToMaxBet(double chance)
        {
            if (chance < ChancePlayInstant)
                return 0;

            if (chance > 0.8)
                return 10000;

            return (int)Math.Ceiling(Math.Exp(chance * 4));
        }

        private bool CanJoinTable(TableSummary t)
        {
            // Excludes MTTs, blacklisted tables, and full tables except tutorials.
            return t.Type != TableType.MTT &&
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
