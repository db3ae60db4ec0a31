using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using PokerGameServer;
using PokerGameServer.Models;
using PokerServer;
using WebSocketSharp;
using Xunit;

namespace PokerGame.Tests
{
    /// <summary>
    /// A loopback client that sends what CPGE sends and keeps every frame it receives, one entry
    /// per ServerMsg; Next takes the first entry not taken yet that matches, waiting for it.
    /// </summary>
    internal sealed class TestClient : IDisposable
    {
        private readonly WebSocket _ws;
        private readonly List<(CustomMessageType Type, JToken Data)> _all = new List<(CustomMessageType, JToken)>();
        private readonly HashSet<int> _taken = new HashSet<int>();
        public int Id;

        public TestClient(int basePort)
        {
            _ws = new WebSocket($"ws://127.0.0.1:{basePort + 1}");
            _ws.Log.Level = LogLevel.Fatal;
            _ws.OnMessage += (s, e) =>
            {
                var o = JObject.Parse(e.Data);
                var type = Enum.Parse<CustomMessageType>(o["Response"].ToString());
                lock (_all)
                {
                    _all.AddRange(type == CustomMessageType.ServerMsg ? o[type.ToString()].Select(m => (type, m)) : new[] { (type, o[type.ToString()]) });
                    Monitor.PulseAll(_all);
                }
            };
            _ws.Connect();
            if (_ws.ReadyState != WebSocketState.Open)
                throw new InvalidOperationException($"cannot connect to port {basePort + 1}");
            Send(new ClientMsg { Type = ClientMsgType.Version, Str3 = "1.0.0" });
        }

        /// <summary>As WebsocketConnection.Send: any payload, with Type set to the request number.</summary>
        public void Send<T>(T data, ClientMsgType type)
        {
            var d = JObject.FromObject(data);
            d["Type"] = (int)type;
            _ws.Send(d.ToString(Newtonsoft.Json.Formatting.None));
        }

        public void Send(ClientMsg m) => Send(m, m.Type);
        public void Send(ClientMsgType type, long value = 0, string str1 = null, int idTable = 0, Currency currency = Currency.PlayMoney) =>
            Send(new ClientMsg { Type = type, Value = value, Str1 = str1, IdTable = idTable, Currency = currency });

        public JToken Next(CustomMessageType type, Func<JToken, bool> match = null, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            lock (_all)
            {
                while (true)
                {
                    for (int i = 0; i < _all.Count; i++)
                        if (!_taken.Contains(i) && _all[i].Type == type && (match == null || match(_all[i].Data)) && _taken.Add(i))
                            return _all[i].Data;
                    long left = timeoutMs - watch.ElapsedMilliseconds;
                    if (left <= 0)
                        throw new TimeoutException($"no {type} within {timeoutMs} ms");
                    Monitor.Wait(_all, (int)left);
                }
            }
        }

        public T Next<T>(CustomMessageType type) => Next(type).ToObject<T>();
        public ServerMsg Msg(Func<ServerMsg, bool> match) => Next(CustomMessageType.ServerMsg, d => match(d.ToObject<ServerMsg>())).ToObject<ServerMsg>();
        public ServerMsg Msg(ServerMsgType type, Func<ServerMsg, bool> match = null) => Msg(m => m.Type == type && (match == null || match(m)));
        public ServerMsg Msg(ServerMsgType type, ServerMsgType other) => Msg(m => m.Type == type || m.Type == other);

        /// <summary>Every message of that type received so far.</summary>
        public List<ServerMsg> Seen(ServerMsgType type)
        {
            lock (_all)
                return _all.Where(x => x.Type == CustomMessageType.ServerMsg).Select(x => x.Data.ToObject<ServerMsg>()).Where(m => m.Type == type).ToList();
        }

        public void Dispose() => _ws.Close();
    }

    public class ServerStubTests : IDisposable
    {
        private GameServer _server;
        private int _port;
        private readonly List<TestClient> _clients = new List<TestClient>();

        /// <summary>A server of its own on a free loopback port; the websocket is on port + 1.</summary>
        private void Start(int actionTimeoutMs = 5000, int breakEveryMs = 600_000)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port - 1;
            listener.Stop();
            _server = new GameServer(new ServerOptions { HandStartDelayMs = 30, HandEndDelayMs = 30, TournamentStartDelayMs = 100, RebuyWaitMs = 300, ActionTimeoutMs = actionTimeoutMs,
                BreakEveryMs = breakEveryMs, BreakMs = 1000 });
            _server.Start(_port);
        }

        public void Dispose()
        {
            _clients.ForEach(c => c.Dispose());
            _server?.Stop();
        }

        private TestClient Client()
        {
            if (_server == null)
                Start();
            _clients.Add(new TestClient(_port));
            return _clients[^1];
        }

        private static Error Login(TestClient c, string name, string password)
        {
            c.Send(new ClientMsg { Type = ClientMsgType.Connect, Str1 = name, Str2 = password });
            return c.Msg(ServerMsgType.ConnectResponse).ErrorCode;
        }
        /// <summary>Creates the account as the bots do (a MemberProfile with Type = MemberProfile), then logs in.</summary>
        private TestClient LoggedIn(string name)
        {
            var c = Client();
            c.Send(new MemberProfile { Username = name, Password = "pw", Email = name + "@example.com", Gender = 'F', AgeGroup = 2 }, ClientMsgType.MemberProfile);
            Assert.Equal(Error.NoError, c.Msg(ServerMsgType.AccountCreateResponse).ErrorCode);
            Assert.Equal(Error.NoError, Login(c, name, "pw"));
            c.Id = c.Next<MemberProfile>(CustomMessageType.MemberProfile).Id;
            return c;
        }

        private static Hand Rank(List<Card> cards, List<Card> board)
        {
            var h = new Hand(VariantType.TexasHoldEm, false) { PlayerCards = cards, PublicCards = board };
            h.Analyse();
            return h;
        }

        private static long Balance(TestClient c, Currency cur) =>
            c.Msg(ServerMsgType.PlayerBalance, m => m.Value2 == (int)cur && m.Values[0] == (int)AccountType.CashAvailable).Value;

        private static List<TableSummary> Tables(TestClient c, Currency cur, RefreshTableOption f, NumberOfSeats seats = NumberOfSeats.SeatsAll)
        {
            c.Send(ClientMsg.GetTables(cur, f, seats));
            return c.Next<List<TableSummary>>(CustomMessageType.TableSummaries);
        }

        /// <summary>Both players sit at the heads-up table and buy 100 big blinds.</summary>
        private (TestClient A, TestClient B, TableSummary T) HeadsUp()
        {
            var a = LoggedIn("ann");
            var b = LoggedIn("bob");
            var t = Tables(a, Currency.PlayMoney, RefreshTableOption.TypeRing, NumberOfSeats.Seats2).Single(x => x.Type == TableType.Ring);
            foreach (var (c, seat) in new[] { (a, 0), (b, 1) })
            {
                c.Send(ClientMsg.JoinTable(t.Id));
                c.Msg(ServerMsgType.Info);
                c.Send(ClientMsg.TakeSeat(t.Id, seat));
                c.Msg(ServerMsgType.AskPlayerRebuy, m => m.Values.Contains(c.Id));
                c.Send(ClientMsg.BuyChips(t.Id, t.TakeSeatMax * t.BB));
                c.Msg(ServerMsgType.PlayerBuyChips, m => m.IdPlayer == c.Id);
            }
            return (a, b, t);
        }

        [Fact]
        public void LoginRefusesUnknownUsersAndWrongPasswordsAndAccountCreationRefusesATakenName()
        {
            LoggedIn("carol").Send(new MemberProfile { Username = "Carol", Password = "other" }, ClientMsgType.MemberProfile);
            Assert.Equal(Error.CreateAccountUsernameTaken, _clients[0].Msg(ServerMsgType.AccountCreateResponse).ErrorCode);
            var c = Client();
            Assert.Equal("PlayMoney,USD", c.Next<Dictionary<string, string>>(CustomMessageType.Settings)["Currencies"]);
            Assert.Equal(2, c.Next<List<CurrencyInfo>>(CustomMessageType.CurrenciesInfo).Count);
            Assert.Equal(Error.LoginUserNotFound, Login(c, "nobody", "x"));
            Assert.Equal(Error.LoginWrongPassword, Login(c, GameServer.DemoUser, "wrong"));
            Assert.Equal(new[] { Error.LoginUserNotFound, Error.LoginWrongPassword }, new[] { c.Msg(ServerMsgType.Error), c.Msg(ServerMsgType.Error) }.Select(m => (Error)m.Value));
            Assert.Equal(Error.NoError, Login(c, GameServer.DemoUser, GameServer.DemoPassword));
            Assert.Equal(GameServer.DemoUser, c.Next<MemberProfile>(CustomMessageType.MemberProfile).Username);
            Assert.True(Balance(c, Currency.PlayMoney) > 0);
        }

        [Fact]
        public void GetTablesHonoursItsFiltersAndThePrivateTableWantsItsPassword()
        {
            var c = LoggedIn("dan");
            Assert.All(Tables(c, Currency.USD, RefreshTableOption.TypeRing), t => Assert.Equal(Currency.USD, t.Currency));
            Assert.All(Tables(c, Currency.PlayMoney, RefreshTableOption.TypeRing | RefreshTableOption.VariantOmaha), t => Assert.Equal(VariantType.Omaha, t.Variant));
            Assert.All(Tables(c, Currency.PlayMoney, RefreshTableOption.TypeRing, NumberOfSeats.Seats2), t => Assert.Equal(2, t.MaxPlayers));
            var ring = Tables(c, Currency.PlayMoney, RefreshTableOption.TypeRing);
            Assert.Equal((5, 1, 1), (ring.Count(x => x.Type == TableType.Ring), ring.Count(x => x.Type == TableType.Training), ring.Count(x => x.Type == TableType.Tutorial)));
            Assert.Equal(TableType.PlayNow, Tables(c, Currency.PlayMoney, RefreshTableOption.TypePlayNow).Single().Type);
            Assert.Empty(Tables(c, Currency.PlayMoney, RefreshTableOption.TypeRing | RefreshTableOption.HideEmpty));
            c.Send(ClientMsg.GetTables(Currency.PlayMoney, RefreshTableOption.TypeSitnGo, NumberOfSeats.SeatsAll));
            Assert.All(c.Next<List<TournamentSummary>>(CustomMessageType.SitNGoSummaries), t => Assert.Equal(TableType.SitnGo, t.Type));

            Assert.DoesNotContain(ring, x => x.Name.StartsWith("Private"));
            var secret = Tables(c, Currency.PlayMoney, RefreshTableOption.TypeRing | RefreshTableOption.ShowPrivate).Single(x => x.Name.StartsWith("Private"));
            c.Send(ClientMsg.JoinTable(secret.Id));
            var refused = c.Msg(ServerMsgType.Error);
            Assert.Equal((Error.PasswordMismatch, (long)Error.PasswordMismatch, 0, (long)secret.Id), (refused.ErrorCode, refused.Value, refused.IdTable, refused.Value2));
            c.Send(ClientMsgType.PrivateTablePassword, str1: "wrong", idTable: secret.Id);
            Assert.Equal(0, c.Msg(ServerMsgType.PrivateTablePasswordResponse).Value);
            c.Send(ClientMsgType.PrivateTablePassword, str1: "secret", idTable: secret.Id);
            Assert.Equal(1, c.Msg(ServerMsgType.PrivateTablePasswordResponse).Value);
            Assert.Equal(secret.Id, c.Msg(ServerMsgType.Info).Info.Id);
        }

        [Fact]
        public void BuyInOutsideTheLimitsIsRefusedAndChatReachesTheTable()
        {
            var (a, b, t) = HeadsUp();
            var c = LoggedIn("eve");
            c.Send(ClientMsg.JoinTable(t.Id));
            c.Send(ClientMsg.TakeSeat(t.Id, 0));
            Assert.Equal(Error.TakeSeatAlreadyTaken, c.Msg(ServerMsgType.Error).ErrorCode);
            a.Send(ClientMsg.LeaveTable(t.Id));
            c.Msg(ServerMsgType.PlayerLeave, m => m.IdPlayer == a.Id);
            c.Send(ClientMsg.TakeSeat(t.Id, 0));
            c.Msg(ServerMsgType.PlayerTakeSeat, m => m.IdPlayer == c.Id);
            c.Send(ClientMsg.BuyChips(t.Id, t.BB));
            Assert.Equal(Error.BuyChipsUnderMinimumBuyIn, c.Msg(ServerMsgType.Error).ErrorCode);
            c.Send(ClientMsg.BuyChips(t.Id, (t.TakeSeatMax + 1) * t.BB));
            Assert.Equal(Error.BuyChipsOverMaximumBuyIn, c.Msg(ServerMsgType.Error).ErrorCode);
            c.Send(ClientMsg.Chat(t.Id, "hello"));
            var chat = b.Msg(ServerMsgType.Chat);
            Assert.Equal(("hello", "eve"), (chat.Text, chat.PlayerData.Name));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HandPlayedDownGoesToTheHandTheSharedEvaluatorRanksHigher(bool allIn)
        {
            var (a, b, t) = HeadsUp();
            long stack = t.TakeSeatMax * t.BB, pot = allIn ? 2 * stack : 2 * t.BB;
            var hand = a.Msg(ServerMsgType.HandStart).Value;
            a.Send(ClientMsg.ChangeStatus(t.Id, PlayerStatus.Sitout)); // no next hand: the stacks stay as this one leaves them
            while (true)
            {
                var m = a.Msg(ServerMsgType.PlayerTurnChange, ServerMsgType.PotResult);
                if (m.Type == ServerMsgType.PotResult)
                    break;
                (m.IdPlayer == a.Id ? a : b).Send(ClientMsg.Bid(t.Id, hand, allIn && m.Value2 > 0 ? m.Value3 : m.Value));
            }
            var board = a.Seen(ServerMsgType.GameStatusChanged).Where(m => m.Cards != null).SelectMany(m => m.Cards).ToList();
            Assert.Equal(5, board.Count);
            var (ha, hb) = (Rank(a.Msg(ServerMsgType.RevealCard, m => m.IdPlayer == a.Id).Cards, board), Rank(a.Msg(ServerMsgType.RevealCard, m => m.IdPlayer == b.Id).Cards, board));
            var winners = a.Seen(ServerMsgType.PotResult).SelectMany(m => m.Pot.Winners).ToList();
            var expected = ha.IsBetterThan(hb) ? new[] { a.Id } : hb.IsBetterThan(ha) ? new[] { b.Id } : new[] { a.Id, b.Id };
            Assert.Equal(expected.OrderBy(x => x), winners.Select(w => w.IdPlayer).OrderBy(x => x));
            Assert.Equal(pot, winners.Sum(w => w.MoneyWin));
            Assert.Equal((ha.IsBetterThan(hb) ? ha : hb).Type, winners[0].HandResult);

            a.Send(ClientMsgType.GetTableDetail, idTable: t.Id);
            var players = a.Msg(ServerMsgType.Info).Info.Players.Where(p => p != null).ToDictionary(p => p.Id, p => p.Money);
            Assert.Equal(2 * stack, players.Values.Sum());
            foreach (var id in new[] { a.Id, b.Id })
                Assert.Equal(stack - pot / 2 + winners.Where(w => w.IdPlayer == id).Sum(w => w.MoneyWin), players[id]);
        }

        [Fact]
        public void FoldGivesThePotToTheOtherPlayerAndTheHandCanBeReplayed()
        {
            var (a, b, t) = HeadsUp();
            var hand = a.Msg(ServerMsgType.HandStart).Value;
            var turn = a.Msg(ServerMsgType.PlayerTurnChange);
            // Stack, bet, seconds, pot bet, highest bet and the seconds again at [5] (ucPlayer), for the small blind who acts first.
            Assert.Equal(new[] { t.TakeSeatMax * t.BB - t.BB / 2, t.BB / 2, 5, 3 * t.BB, t.BB, 5 }, turn.Values);
            var (folder, other) = turn.IdPlayer == a.Id ? (a, b) : (b, a);
            folder.Send(ClientMsg.Bid(t.Id, hand, -1));
            var won = a.Msg(ServerMsgType.PotResult).Pot.Winners.Single();
            Assert.Equal(other.Id, won.IdPlayer);
            Assert.Equal(t.BB, won.MoneyWin);

            a.Send(ClientMsgType.HandReplay2, hand);
            var replay = a.Next<HandReplayData>(CustomMessageType.HandReplayData);
            Assert.Equal(HandReplayDataError.None, replay.Error);
            Assert.Equal(new[] { ServerMsgType.InfoTable, ServerMsgType.InfoCurrency, ServerMsgType.InfoPlayer }, replay.Events.Take(3).Select(e => e.Type));
            Assert.All(replay.Events.Where(e => e.Type == ServerMsgType.SendCardHidden), e => Assert.True(e.Cards.Single().IsHidden));
            // The requester's own cards, where they came: after the deal.
            var own = replay.Events.SkipWhile(e => e.Type != ServerMsgType.SendCardHidden).SkipWhile(e => e.Type == ServerMsgType.SendCardHidden).First();
            Assert.Equal((ServerMsgType.SendAllCardsToPlayer, a.Id, 2), (own.Type, own.IdPlayer, own.Cards.Count(x => !x.IsHidden)));
            a.Send(ClientMsgType.HandHistory, hand);
            Assert.Contains(hand, a.Next<HandHistory>(CustomMessageType.HandHistory).Hands.Select(h => h.HandNumber));
            var c = LoggedIn("gus");
            c.Send(ClientMsgType.HandReplay2, hand);
            Assert.Equal(HandReplayDataError.NotFound, c.Next<HandReplayData>(CustomMessageType.HandReplayData).Error);
        }

        [Fact]
        public void APlayerWhoDoesNotActIsFoldedWhenHisTimeRunsOut()
        {
            Start(300);
            var (a, _, _) = HeadsUp();
            var turn = a.Msg(ServerMsgType.PlayerTurnChange);
            var fold = a.Msg(ServerMsgType.Fold);
            Assert.Equal((turn.IdPlayer, "timeout"), (fold.IdPlayer, fold.Text));
        }

        [Fact]
        public void LookingForTableGivesTheChipsBackAndSendsAnotherTablesSummary()
        {
            var c = LoggedIn("kim");
            var t = Tables(c, Currency.PlayMoney, RefreshTableOption.TypeRing).Single(x => x.Type == TableType.Training);
            Assert.Equal(GameServer.PlayMoneyStart, Balance(c, Currency.PlayMoney));
            c.Send(ClientMsg.TakeSeat(t.Id, 3));
            c.Send(ClientMsg.BuyChips(t.Id, t.TakeSeatMin * t.BB));
            Assert.Equal(GameServer.PlayMoneyStart - t.TakeSeatMin * t.BB, Balance(c, Currency.PlayMoney));
            c.Send(ClientMsg.ChangeStatus(t.Id, PlayerStatus.LookingForTable));
            var other = c.Next<TableSummary>(CustomMessageType.TableSummary);
            Assert.True(other.Id != t.Id && other.Currency == Currency.PlayMoney && other.PlayerCount < other.MaxPlayers);
            c.Msg(ServerMsgType.PlayerLeave, m => m.IdPlayer == c.Id);
            Assert.Equal(GameServer.PlayMoneyStart, Balance(c, Currency.PlayMoney));
        }

        /// <summary>Played all in, or with a deal: both only call (nobody busts) and agree when asked, after the first hand.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HeadsUpSitAndGoStartsWhenFullAndPaysTheWinnerOrTheDeal(bool deal)
        {
            var a = LoggedIn("hal");
            var b = LoggedIn("ivy");
            a.Send(ClientMsg.GetTables(Currency.PlayMoney, RefreshTableOption.TypeSitnGo, NumberOfSeats.Seats2));
            var sng = a.Next<List<TournamentSummary>>(CustomMessageType.SitNGoSummaries).Single();
            long before = Balance(a, Currency.PlayMoney);
            foreach (var c in new[] { a, b })
                c.Send(ClientMsg.MTTRegister(sng.Id, true));
            Assert.Equal(before - sng.EntryFeeWithHouseFee, Balance(a, Currency.PlayMoney));
            var table = (int)a.Msg(ServerMsgType.MTTTableAssigned, m => m.IdPlayer == a.Id).Value;
            Assert.Equal(sng.Id, a.Msg(ServerMsgType.Info).IdTournament);
            bool asked = false;
            while (a.Seen(ServerMsgType.TournamentEndResult).Count < 2 && a.Seen(ServerMsgType.HandStart).Count < 50)
            {
                var m = a.Msg(ServerMsgType.PlayerTurnChange, ServerMsgType.TournamentEndResult);
                if (deal && !asked && (asked = a.Seen(ServerMsgType.AskMakeDeal).Count > 0))
                    new[] { a, b }.ToList().ForEach(c => c.Send(new ClientMsg { Type = ClientMsgType.SetMakeDeal, IdTournament = sng.Id, Value = 1 }));
                if (m.Type == ServerMsgType.PlayerTurnChange)
                    (m.IdPlayer == a.Id ? a : b).Send(ClientMsg.Bid(table, a.Seen(ServerMsgType.HandStart).Last().Value, !deal && m.Value2 > 0 ? m.Value3 : m.Value));
            }
            var results = a.Seen(ServerMsgType.TournamentEndResult).ToDictionary(m => m.Value, m => m);
            Assert.Equal(deal ? (sng.EntryFee, sng.EntryFee) : (2 * sng.EntryFee, 0L), (results[1].Value2, results[2].Value2));
            var winner = results[1].IdPlayer == a.Id ? a : b;
            long paid = before - sng.EntryFeeWithHouseFee + results[1].Value2;
            winner.Msg(ServerMsgType.PlayerBalance, m => m.Value2 == (int)Currency.PlayMoney && m.Values[0] == (int)AccountType.CashAvailable && m.Value == paid);
            a.Next(CustomMessageType.LiveLobbyTournament, d => d.ToObject<LiveLobbyTournament>().Status2 == TournamentStatus2.Completed);
        }

        [Fact]
        public void ABustedPlayerReEntersDuringTheLateRegistration()
        {
            var all = new[] { LoggedIn("liz"), LoggedIn("max"), LoggedIn("ned") };
            var a = all[0];
            a.Send(ClientMsg.GetTables(Currency.PlayMoney, RefreshTableOption.TypeTournament, NumberOfSeats.SeatsAll));
            var mtt = a.Next<List<TournamentSummary>>(CustomMessageType.TournamentsSummaries).Single();
            foreach (var c in all)
                c.Send(ClientMsg.MTTRegister(mtt.Id, true));
            int table = (int)a.Msg(ServerMsgType.MTTTableAssigned).Value;
            a.Next(CustomMessageType.LiveLobbyTournament, d => d.ToObject<LiveLobbyTournament>().Status2 == TournamentStatus2.RunningWithLateRegistration);
            // All in until someone busts: with no rebuy he leaves the table, offered a re-entry.
            ServerMsg m;
            while ((m = a.Msg(ServerMsgType.PlayerTurnChange, ServerMsgType.PlayerLeave)).Type == ServerMsgType.PlayerTurnChange)
                all.Single(c => c.Id == m.IdPlayer).Send(ClientMsg.Bid(table, a.Seen(ServerMsgType.HandStart).Last().Value, m.Value2 > 0 ? m.Value3 : m.Value));
            var busted = all.Single(c => c.Id == m.IdPlayer);
            Assert.Equal(0, busted.Msg(ServerMsgType.AskPlayerReEntry).Value);
            busted.Send(ClientMsg.MTTRegister(mtt.Id, true));
            Assert.Equal(mtt.TournamentStartupChips, busted.Msg(ServerMsgType.Info, x => x.Info.HandNumber > 0).Info.Players.Single(p => p?.Id == busted.Id).Money);
            Assert.Equal(2, busted.Seen(ServerMsgType.MTTTableAssigned).Count(x => x.IdPlayer == busted.Id));
            busted.Msg(ServerMsgType.PlayerBalance, x => x.Values[0] == (int)AccountType.CashAvailable && x.Value == GameServer.PlayMoneyStart - 2 * mtt.EntryFeeWithHouseFee);
        }

        [Fact]
        public void TheAddOnDuringABreakAddsTheStartupChipsForTheRebuyFeeOnceAndTheHandsResume()
        {
            Start(breakEveryMs: 300);
            var all = new[] { LoggedIn("oli"), LoggedIn("pam"), LoggedIn("quin") };
            var a = all[0];
            a.Send(ClientMsg.GetTables(Currency.PlayMoney, RefreshTableOption.TypeTournament, NumberOfSeats.SeatsAll));
            var mtt = a.Next<List<TournamentSummary>>(CustomMessageType.TournamentsSummaries).Single();
            Assert.True(mtt.HasAddOn);
            foreach (var c in all)
                c.Send(ClientMsg.MTTRegister(mtt.Id, true));
            int table = (int)a.Msg(ServerMsgType.MTTTableAssigned).Value;
            // Checks and calls until the break, which comes between hands.
            ServerMsg m;
            while ((m = a.Msg(ServerMsgType.PlayerTurnChange, ServerMsgType.GamePause)).Type == ServerMsgType.PlayerTurnChange)
                all.Single(c => c.Id == m.IdPlayer).Send(ClientMsg.Bid(table, a.Seen(ServerMsgType.HandStart).Last().Value, m.Value));
            Assert.Equal((table, 1L), (m.IdTable, m.Value3));
            long last = a.Seen(ServerMsgType.HandStart).Max(h => h.Value);
            a.Next(CustomMessageType.LiveLobbyTournament, d => d.ToObject<LiveLobbyTournament>().BreakEndIn > 0);
            a.Msg(ServerMsgType.AskPlayerAddOn);
            a.Send(ClientMsgType.GetTableDetail, idTable: table);
            var stack = a.Msg(ServerMsgType.Info, x => x.Info.BreakEndIn > 0).Info.Players.Single(p => p?.Id == a.Id).Money;
            a.Send(ClientMsg.BuyChips(table, 1, mtt.Id));
            var bought = a.Msg(ServerMsgType.PlayerBuyChips, x => x.IdPlayer == a.Id);
            Assert.Equal((stack + mtt.TournamentStartupChips, 2L), (bought.Value, bought.Value2));
            a.Msg(ServerMsgType.PlayerBalance, x => x.Values[0] == (int)AccountType.CashAvailable && x.Value == GameServer.PlayMoneyStart - mtt.EntryFeeWithHouseFee - mtt.RebuyFeeWithHouseFee);
            a.Send(ClientMsg.BuyChips(table, 1, mtt.Id));
            Assert.Equal(Error.AddOnRejectedAlreadyTookThisBreak, a.Msg(ServerMsgType.Error).ErrorCode);
            a.Msg(ServerMsgType.HandStart, x => x.Value > last);
        }

        [Fact]
        public void ATdsTransferMovesTheBalancesBetweenRupeesAndTds()
        {
            var c = Client();
            Assert.Equal(Error.NoError, Login(c, GameServer.DemoUser, GameServer.DemoPassword));
            long rupees = Balance(c, Currency.IndianRupee), tds = Balance(c, Currency.TDS);
            c.Send(ClientMsgType.TDSTransferPreview, 1);
            var preview = c.Msg(ServerMsgType.TDSTransferPreviewResponse);
            Assert.Equal((Error.NoError, tds, 0L), (preview.ErrorCode, preview.Value3, preview.Value2));
            foreach (var (value, from, to) in new[] { (1L, rupees + tds, 0L), (-rupees, tds, rupees) })
            {
                c.Send(ClientMsgType.TDSTransfer, value);
                Assert.Equal(Error.NoError, c.Msg(ServerMsgType.TDSTransferResponse).ErrorCode);
                Assert.Equal((from, to), (Balance(c, Currency.IndianRupee), Balance(c, Currency.TDS)));
            }
            c.Send(ClientMsgType.TDSTransferPreview, -rupees - 1);
            Assert.Equal(Error.InsuficientFunds, c.Msg(ServerMsgType.TDSTransferPreviewResponse).ErrorCode);
        }

        [Fact]
        public void PlayMoneyGiftsAndTheLedgerAnswerFromTheAccount()
        {
            var c = LoggedIn("joe");
            long before = Balance(c, Currency.PlayMoney);
            c.Send(ClientMsgType.RequestPlayMoney);
            Assert.Equal(before + GameServer.PlayMoneyGiven, Balance(c, Currency.PlayMoney));
            c.Send(ClientMsgType.GiftUnlock, c.Next<List<Gift>>(CustomMessageType.Gifts)[0].Id);
            Assert.Equal(Error.GiftError, c.Msg(ServerMsgType.Error).ErrorCode);
            c.Send(ClientMsgType.RequestTransactionHistory);
            Assert.Contains(c.Next<List<TransactionsHistory>>(CustomMessageType.TransactionsHistory), l => l.Type == TransactionLineType.Deposit && l.Amount == GameServer.PlayMoneyGiven);
            c.Send(ClientMsgType.DepositInitiate);
            Assert.NotEqual(Error.NoError, c.Msg(ServerMsgType.DepositInitiateResponse).ErrorCode);
            c.Send(ClientMsgType.FindPlayer, str1: "JOE");
            var found = c.Next<FindPlayerResult>(CustomMessageType.FindPlayerResult);
            Assert.True(found.Exist && found.Online);
        }
    }
}
