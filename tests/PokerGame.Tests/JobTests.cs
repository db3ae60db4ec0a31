/*
 * Runs end-to-end tests in which CPGE clients and Benchmark Client bots play against the
 * GameServer that the StandInServer fixture starts once for the whole class. Each test connects
 * its own clients through the fixture and hooks OnServerMsg, OnTableMsg or OnCustomMessage
 * handlers that record replies in local variables. It then sends requests and polls with
 * StandInServer.WaitUntil until those variables reach the expected state. The server, its accounts
 * and static client state such as Settings.Current and BroadcastMessage carry over from one test
 * to the next, so each test uses its own user names or tables.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Benchmark;
using PokerGameServer;
using PokerGameServer.Models;
using PokerServer;
using Xunit;

namespace PokerGame.Tests
{
    /// <summary>
    /// The client's jobs through its own CPGE, Table and Tournament, and the bots through their
    /// own Client, against the stand-in server. One class: the client's state is static.
    /// </summary>
    public class JobTests : IClassFixture<StandInServer>
    {
        #region Fields

        /// <summary>
        /// ORs every limit, stake and speed flag with all three table types but only Hold'em, so
        /// one refresh fills both RingTablesSummaries and TournamentsSummaries.
        /// </summary>
        private const RefreshTableOption LobbyFilter = RefreshTableOption.LimitAny
            | RefreshTableOption.StakeAny | RefreshTableOption.SpeedAny
            | RefreshTableOption.TypeRing | RefreshTableOption.TypeSitnGo
            | RefreshTableOption.TypeTournament | RefreshTableOption.VariantHoldem;

        /// <summary>
        /// xUnit shares this one fixture across every test in the class, so accounts and tables
        /// made by one test are still there for the next.
        /// </summary>
        private readonly StandInServer _server;

        public JobTests(StandInServer server)
        {
            _server = server;
        }

        #endregion

        #region Lobby

        [Fact]
        public void LoginRefusesAWrongPasswordThenLoadsTheProfileAndBalance()
        {
            // With no name given, Connect only opens the connection; the logins happen below.
            CPGE client = _server.Connect();
            List<ServerMsg> responses = new List<ServerMsg>();
            MemberProfile connected = null;
            // Only ConnectResponse messages are kept; the lock covers the handler adding while the
            // test reads responses.
            client.OnServerMsg += (sender, msg) =>
            {
                if (msg.Type == ServerMsgType.ConnectResponse)
                    lock (responses)
                        responses.Add(msg);
            };
            client.OnConnected += (sender, profile) => connected = profile;

            // A wrong password must come back as LoginWrongPassword in the first ConnectResponse
            // and leave MyId at 0.
            client.Connect(GameServer.DemoUser, "wrong", null);
            Assert.True(StandInServer.WaitUntil(() => responses.Count > 0));
            Assert.Equal(Error.LoginWrongPassword, responses[0].ErrorCode);
            Assert.Equal(0, client.MyId);

            client.Connect(GameServer.DemoUser, GameServer.DemoPassword, null);
            // Waiting for Cash > 0 as well makes sure the balance messages that follow the login
            // have arrived, not only the profile.
            Assert.True(StandInServer.WaitUntil(() => connected != null
                && StandInServer.Cash(client) > 0));
            Assert.Equal(GameServer.DemoUser, connected.Username);
            Assert.Equal(connected.Id, client.MyId);

            // Three catch-all errors use up their boxes; a login elsewhere still ends this
            // connection's reconnecting.
            int errors = 0;
            // Counts only Error messages carrying InvalidParameters; Interlocked because the
            // handler writes while WaitUntil reads.
            client.OnServerMsg += (sender, msg) =>
            {
                if (msg.Type == ServerMsgType.Error && msg.ErrorCode == Error.InvalidParameters)
                    Interlocked.Increment(ref errors);
            };
            for (int attempt = 0; attempt < 3; attempt++)
                client.Send(new ClientMsg { Type = ClientMsgType.SubmitPhoneCode, Str1 = "0" });
            Assert.True(StandInServer.WaitUntil(() => errors == 3));
            // A second login of the demo user on another connection must make this client set
            // ForceDisconnect within 10 seconds.
            _server.Connect(GameServer.DemoUser);
            Assert.True(StandInServer.WaitUntil(() => client.ForceDisconnect, 10));
        }

        [Fact]
        public void LobbyListsTablesAndTournamentsAndTheDemoTickets()
        {
            CPGE client = _server.Connect();
            List<TicketInfo> tickets = null;
            // tickets stays null until the first OnTicketsChanged, which the wait below relies on.
            client.OnTicketsChanged += received => tickets = received;
            client.Connect(GameServer.DemoUser, GameServer.DemoPassword, null);
            Assert.True(StandInServer.WaitUntil(() => client.IsAuthenticated));

            // After the refresh the test expects a heads-up ring table, only play-money ring
            // tables, at least one sit'n'go and exactly two demo tickets.
            client.RefreshTables(Currency.PlayMoney, LobbyFilter, NumberOfSeats.SeatsAll);

            Assert.True(StandInServer.WaitUntil(() => client.RingTablesSummaries.Count > 0
                && client.TournamentsSummaries.Count > 0 && tickets != null));
            Assert.Contains(client.RingTablesSummaries, table => table.MaxPlayers == 2);
            Assert.All(client.RingTablesSummaries,
                table => Assert.Equal(Currency.PlayMoney, table.Currency));
            Assert.Contains(client.TournamentsSummaries, mtt => mtt.Type == TableType.SitnGo);
            Assert.Equal(2, tickets.Count);
        }

        [Fact]
        public void FindPlayerFindsALoggedInNameOnly()
        {
            // Logs the demo user in on its own connection so that FindPlayer sees it online.
            _server.Connect(GameServer.DemoUser);
            CPGE client = _server.Connect("seeker");
            ConcurrentDictionary<string, FindPlayerResult> results =
                new ConcurrentDictionary<string, FindPlayerResult>();
            // Holds the name being searched; because each request is awaited before the next is
            // sent, every result is filed under the name that was asked.
            string asked = null;
            client.OnCustomMessage += (sender, type, msg) =>
            {
                if (type == CustomMessageType.FindPlayerResult)
                    results[asked] = (FindPlayerResult)msg;
            };

            foreach (string name in new[] { GameServer.DemoUser, "nobody" })
            {
                asked = name;
                client.Send(new ClientMsg { Type = ClientMsgType.FindPlayer, Str1 = name });
                // Waiting here before the next send keeps asked from changing while a reply is
                // still pending.
                Assert.True(StandInServer.WaitUntil(() => results.ContainsKey(name)));
            }

            Assert.True(results[GameServer.DemoUser].Exist && results[GameServer.DemoUser].Online);
            Assert.False(results["nobody"].Exist);
        }

        #endregion

        #region Ring table

        /// <summary>
        /// Two players check and call through one heads-up hand; the hand then comes back in the
        /// history, the replay and the cashier's ledger.
        /// </summary>
        [Fact]
        public void RingHandPaysThePotAndShowsInHistoryReplayAndLedger()
        {
            CPGE first = _server.Connect("ring_a");
            CPGE second = _server.Connect("ring_b");
            first.RefreshTables(Currency.PlayMoney, LobbyFilter, NumberOfSeats.SeatsAll);
            Assert.True(StandInServer.WaitUntil(() => first.RingTablesSummaries.Count > 0));
            TableSummary summary = first.RingTablesSummaries
                .First(table => table.MaxPlayers == 2 && table.Type == TableType.Ring);
            // The buy-in is 100 big blinds, for example BB 20 gives 2000 chips per player.
            long buyIn = summary.BB * 100;
            // Stays null until the first EndOfHand; the betting handlers also check it, so they
            // stop acting after the first hand.
            Dictionary<int, long> stacks = null;
            int winner = 0;
            long handNumber = 0;
            Table table = null;
            foreach (CPGE player in new[] { first, second })
            {
                Table joined = player.JoinTable(summary);
                // Keeps the first player's Table; the end-of-hand and return handlers below are
                // hooked on that one.
                table = table ?? joined;
                joined.OnTableMsg += (sender, msg, me) =>
                {
                    TableInfo info = sender.Info;
                    // Each player acts only on its own turn and bids MinimunBid, so neither raises
                    // nor folds.
                    if (msg.Type == ServerMsgType.PlayerTurnChange && stacks == null
                        && info.CurrentPlayerTurn == player.MyId)
                        player.Bid(sender.Id, info.HandNumber, info.MinimunBid);
                };
                // Seats are 0 and 1, one per player, each bought in for buyIn.
                player.TakeSeat(summary.Id, player == first ? 0 : 1);
                player.BuyChips(summary.Id, buyIn);
            }
            table.OnTableMsg += (sender, msg, me) =>
            {
                // winner == 0 keeps only the first winner of the first PotResult.
                if (msg.Type == ServerMsgType.PotResult && winner == 0)
                    winner = msg.Pot.Winners[0].IdPlayer;
                if (msg.Type == ServerMsgType.EndOfHand && stacks == null)
                {
                    // Snapshot at the hand's end: the hand number for the requests below, and each
                    // seated player's money keyed by Id, with empty seats skipped.
                    handNumber = sender.Info.HandNumber;
                    stacks = sender.Info.Players.Where(player => player != null)
                        .ToDictionary(player => player.Id, player => player.Money);
                }
            };

            Assert.True(StandInServer.WaitUntil(() => stacks != null, 60));
            // No chips leave the table: with 2000 each, the two stacks must add up to 4000 however
            // the pot went.
            Assert.Equal(2 * buyIn, stacks.Values.Sum());
            Assert.Equal(stacks.Values.Max(), stacks[winner]);

            // Returned chips of a player this table can't place still reach its listeners.
            ServerMsg returned = null;
            // Catches only ReturnBackMoney messages whose IdTable is not this table's own.
            table.OnTableMsg += (sender, msg, me) =>
            {
                if (msg.Type == ServerMsgType.ReturnBackMoney && msg.IdTable != sender.Id)
                    returned = msg;
            };
            // The message is fed straight into ProcessMessage with another table's Id; there is no
            // WaitUntil, since the handler is expected to run before ProcessMessage returns.
            table.ProcessMessage(new ServerMsg(ServerMsgType.ReturnBackMoney)
            {
                IdTable = table.Id + 1, IdPlayer = first.MyId, Value = buyIn, Value2 = buyIn,
            }, first);
            Assert.NotNull(returned);

            // Keyed by message type, so a later reply of the same type replaces the earlier one.
            ConcurrentDictionary<CustomMessageType, object> replies =
                new ConcurrentDictionary<CustomMessageType, object>();
            CustomMessageType[] asked =
            {
                CustomMessageType.HandHistory, CustomMessageType.HandReplayData,
                CustomMessageType.TransactionsHistory,
            };
            first.OnCustomMessage += (sender, type, msg) => replies[type] = msg;
            // The hand history and the replay both ask for the hand just played, and the ledger is
            // requested in play money.
            first.Send(new ClientMsg { Type = ClientMsgType.HandHistory, Value = handNumber });
            first.Send(new ClientMsg { Type = ClientMsgType.HandReplay2, Value = handNumber });
            first.Send(new ClientMsg
            {
                Type = ClientMsgType.RequestTransactionHistory, Currency = Currency.PlayMoney,
            });
            Assert.True(StandInServer.WaitUntil(() => asked.All(replies.ContainsKey)));
            Assert.Contains(((HandHistory)replies[CustomMessageType.HandHistory]).Hands,
                hand => hand.HandNumber == handNumber);
            HandReplayData replay = (HandReplayData)replies[CustomMessageType.HandReplayData];
            Assert.Equal(handNumber, replay.HandNumber);
            Assert.Contains(replay.Events, msg => msg.Type == ServerMsgType.PotResult);
            List<TransactionsHistory> ledger =
                (List<TransactionsHistory>)replies[CustomMessageType.TransactionsHistory];
            // Buying chips appears as a BuyChips line of minus the buy-in, taken from the cash
            // balance.
            Assert.Contains(ledger,
                line => line.Type == TransactionLineType.BuyChips && line.Amount == -buyIn);
        }

        #endregion

        #region Tournament

        /// <summary>
        /// Two players fill the heads-up sit'n'go and go all-in until it ends: the winner is paid
        /// the first prize, and the next sit'n'go's opening reaches the lobby's banner.
        /// </summary>
        [Fact]
        public void SitNGoPaysTheWinnerAndAnnouncesTheNextOne()
        {
            CPGE[] players = { _server.Connect("sng_a"), _server.Connect("sng_b") };
            players[0].RefreshTables(Currency.PlayMoney, LobbyFilter, NumberOfSeats.SeatsAll);
            Assert.True(StandInServer.WaitUntil(() => players[0].TournamentsSummaries.Count > 0));
            TournamentSummary summary = players[0].TournamentsSummaries.First(mtt =>
                mtt.Type == TableType.SitnGo && mtt.MaxPlayers == 2 && mtt.CanRegister());
            // A player's full cost is entry fee plus house fee, for example 100 + 10 = 110.
            long buyIn = summary.EntryFee + summary.HouseFee;
            // Balances before registering, so that the prize check can compare changes.
            long[] before = players.Select(StandInServer.Cash).ToArray();
            Table[] tables = new Table[2];
            long[] places = new long[2];
            Tournament tournament = null;
            // Counts GameStart messages for this tournament on the first connection only; exactly
            // one is expected.
            int starts = 0;
            players[0].OnServerMsg += (sender, msg) =>
            {
                if (msg.Type == ServerMsgType.GameStart && msg.IdTournament == summary.Id)
                    Interlocked.Increment(ref starts);
            };
            // Empties the static banner queue so that Announced sees only messages posted after
            // this point.
            while (BroadcastMessage.GetTopMessage() != null)
                BroadcastMessage.RemoveTopMessage();

            for (int index = 0; index < 2; index++)
            {
                CPGE player = players[index];
                // seat copies index so each closure writes its own slot of tables and places.
                int seat = index;
                // After the loop this holds the second player's Tournament, whose Prizes are read
                // at the end.
                tournament = player.GetTournament(summary);
                player.Send(ClientMsg.MTTView(summary.Id, true));
                player.OnServerMsg += (sender, msg) =>
                {
                    // Only this player's own table assignment matters; its Value carries the
                    // table's Id.
                    if (msg.Type != ServerMsgType.MTTTableAssigned || msg.IdPlayer != sender.MyId)
                        return;
                    tables[seat] = sender.GetTable((int)msg.Value);
                    tables[seat].OnTableMsg += (table, tableMsg, me) =>
                    {
                        // Bidding MaximumBid on every turn puts the player all-in each hand, so
                        // one player is soon knocked out.
                        if (tableMsg.Type == ServerMsgType.PlayerTurnChange
                            && table.Info.CurrentPlayerTurn == sender.MyId)
                            sender.Bid(table.Id, table.Info.HandNumber, table.Info.MaximumBid);
                        // The finishing place arrives in Value of this player's
                        // TournamentEndResult.
                        if (tableMsg.Type == ServerMsgType.TournamentEndResult
                            && tableMsg.IdPlayer == sender.MyId)
                            places[seat] = tableMsg.Value;
                    };
                };
                // TournamentRegister is static, so the current client is switched to this player
                // before each call.
                CPGE.ChangeCurrent(player);
                CPGE.TournamentRegister(summary.Id, true);
            }

            Assert.True(StandInServer.WaitUntil(() => tables.All(table => table != null)));
            Assert.True(StandInServer.WaitUntil(() => places.All(place => place > 0), 90));
            // Sorted, the two places must be exactly 1 and 2.
            Assert.Equal(new long[] { 1, 2 }, places.OrderBy(place => place));
            Assert.Equal(1, starts);
            Assert.True(StandInServer.WaitUntil(() =>
            {
                // Counts as 0 while Prizes is null or empty, which keeps the poll going.
                long prize = tournament.Prizes?.FirstOrDefault()?.Amount ?? 0;
                long[] won = players
                    .Select((player, index) => StandInServer.Cash(player) - before[index])
                    .OrderBy(change => change).ToArray();
                // Sorted changes: the loser is down the buy-in and the winner up the prize less
                // the buy-in, for example -110 and 200 - 110 = 90.
                return prize > 0 && won[0] == -buyIn && won[1] == prize - buyIn;
            }));
            Assert.True(StandInServer.WaitUntil(() => Announced(summary), 10));
        }

        /// <summary>
        /// Reads the banner's messages as it does, top first: true once one invites to another
        /// tournament of that name.
        /// </summary>
        private static bool Announced(TournamentSummary played)
        {
            // Each message that doesn't match is removed and the next top is read; a match returns
            // true without removing it, and an empty queue returns false so the caller's poll
            // tries again.
            for (BroadcastMessage.Item top = BroadcastMessage.GetTopMessage(); top != null;
                top = BroadcastMessage.GetTopMessage())
            {
                // A match points to a tournament template other than the one just played and its
                // text ends with that tournament's name.
                if (top.IdTournamentTemplate > 0 && top.IdTournamentTemplate != played.Id
                    && top.Message.EndsWith(played.Name))
                    return true;
                BroadcastMessage.RemoveTopMessage();
            }
            return false;
        }

        #endregion

        #region Bots

        /// <summary>
        /// Two bots, ring play only, as the Benchmark window starts them: each creates its account,
        /// logs in, joins and buys a seat; together they play a hand to its end.
        /// </summary>
        [Fact]
        public void BotsCreateTheirAccountsSitAndPlayAHand()
        {
            // Omaha only: the one table that no other test plays.
            Settings.Current.PlayRing = true;
            // Settings.Current is static, so these variant choices stay in force for any test that
            // runs after this one.
            Settings.Current.VariantTexasHoldEm = Settings.Current.Variant7Stud = false;
            Client[] bots = new Client[2];
            bool ended = false;
            for (int index = 0; index < 2; index++)
            {
                // Each bot gets a generated name and gender, and with them an account of its own.
                string name = NameGenerator.GetRandomName(out AvatarClass gender);
                Client bot = bots[index] = new Client(name, gender);
                bot.Log += (client, text) => Console.WriteLine($"{client.Username}: {text}");
                // Tracked so that the fixture's Dispose disconnects the bot.
                _server.Track(bot);
                bot.Connect();
                // Waits until the bot has a table on which its own player, Me, is set.
                Assert.True(
                    StandInServer.WaitUntil(() => bot.Tables.Any(table => table.Me != null)));
            }

            // Single: each bot must be at exactly one table, and both at the same one.
            Table shared = bots[0].Tables.Single();
            // The |= keeps ended true once any EndOfHand has arrived.
            shared.OnTableMsg += (table, msg, me) => ended |= msg.Type == ServerMsgType.EndOfHand;

            Assert.Equal(shared.Id, bots[1].Tables.Single().Id);
            Assert.True(StandInServer.WaitUntil(() => ended, 60));
            // Each bot's profile name must equal its chosen name, which shows the account was
            // created and logged in.
            Assert.All(bots, bot => Assert.Equal(bot.Username, bot.Profile.Username));
        }

        #endregion
    }
}
