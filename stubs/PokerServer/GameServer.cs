/*
 * Serves poker clients over WebSocket on the loopback address. Start accepts TCP connections,
 * Serve performs the upgrade handshake and wraps the stream, and each Session reads text frames in
 * order and passes them to Receive while one writer task drains its outgoing queue. Receive parses
 * the JSON and, under the single Lock, Handle dispatches on the numeric Type: version, login,
 * table lists and tournament summaries need no login, everything else needs an account, and table
 * requests go through the TableRequests map to a GameTable. Accounts, balances, ledgers, hand
 * records and listings exist only in memory, seeded by the constructor with a demo account, ring
 * tables and tournaments. Live lobby updates go only to the sessions whose last list held that
 * table or tournament.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PokerGameServer;
using PokerGameServer.Models;

namespace PokerServer
{
    internal class Account
    {
        public int Id, AgeGroup;
        public string Username, Password, Email, Avatar, PhoneCode;
        public char Gender;
        public bool AutoRebuy;
        public Session Session;
        public readonly Dictionary<Currency, long> Cash = new Dictionary<Currency, long>();
        public readonly Dictionary<Currency, long> Points = new Dictionary<Currency, long>();
        public readonly List<TransactionsHistory> Ledger = new List<TransactionsHistory>();
        public readonly List<TicketInfo> Tickets = new List<TicketInfo>();
        public readonly List<(long Hand, int Table)> Hands = new List<(long, int)>();
        public readonly HashSet<int> UnlockedTables = new HashSet<int>();
        public readonly MemberPreference Preference =
            new MemberPreference { PlayerNotes = new Dictionary<int, string>() };

        public long CashOf(Currency currency) => Cash.GetValueOrDefault(currency);
        public long PointsOf(Currency currency) => Points.GetValueOrDefault(currency);
    }

    /// <summary>
    /// One connection: text frames in, in order, to GameServer.Receive; frames out through a
    /// queue, so sending never blocks the lock.
    /// </summary>
    internal class Session
    {
        private readonly GameServer _server;
        private readonly WebSocket _socket;
        private readonly Channel<string> _outgoing =
            Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        public Account Account;
        public bool WelcomeSent;
        public HashSet<int> ListedTables = new HashSet<int>(), ListedTournaments = new HashSet<int>();

        public Session(GameServer server, WebSocket socket)
        {
            _server = server;
            _socket = socket;
        }

        /// <summary>
        /// Ends once the frames queued before Close are sent (or the peer went away).
        /// </summary>
        public Task Writer { get; private set; } = Task.CompletedTask;

        public void SendText(string json) => _outgoing.Writer.TryWrite(json);

        /// <summary>The last frame: nothing is queued after it.</summary>
        public void Close(string last)
        {
            SendText(last);
            _outgoing.Writer.TryComplete();
        }

        public void Abort() => _socket.Abort();

        public async Task Run()
        {
            Task writer = Writer = Task.Run(async () =>
            {
                await foreach (string text in _outgoing.Reader.ReadAllAsync())
                    await _socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text,
                        true, CancellationToken.None);
            });
            try
            {
                // The client's WebSocketSharp drops the connection if a frame reaches it while it
                // is still opening it, and CPGE sends Version while opening: the first answer
                // waits a little.
                await Task.Delay(50);
                byte[] buffer = new byte[8192];
                MemoryStream message = new MemoryStream();
                WebSocketReceiveResult received =
                    await _socket.ReceiveAsync(buffer, CancellationToken.None);
                while (received.MessageType != WebSocketMessageType.Close)
                {
                    message.Write(buffer, 0, received.Count);
                    if (received.EndOfMessage)
                    {
                        if (received.MessageType == WebSocketMessageType.Text)
                            _server.Receive(this,
                                Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                        message.SetLength(0);
                    }
                    received = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                }
                _outgoing.Writer.TryComplete();
                await writer;
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null,
                    CancellationToken.None);
            }
            catch (Exception)
            {
                // The peer went away.
            }
            finally
            {
                _outgoing.Writer.TryComplete();
                _server.Closed(this);
            }
        }
    }

    /// <summary>The server messages of one hand as a spectator saw them, for the replay.</summary>
    internal class HandRecord
    {
        public long HandNumber;
        public int IdTable;
        public HashSet<int> Players;
        public List<ServerMsg> Events = new List<ServerMsg>();
        /// <summary>
        /// Each player's own cards (SendAllCardsToPlayer) and where they came among the Events:
        /// his replay shows them.
        /// </summary>
        public Dictionary<int, (int At, ServerMsg Msg)> Own = new Dictionary<int, (int, ServerMsg)>();
    }

    /// <summary>
    /// The stand-in game server: one lock guards all state; every answer comes from what the
    /// clients sent.
    /// </summary>
    public class GameServer
    {
        #region Constants

        public const string DemoUser = "demo", DemoPassword = "demo";
        public const long PlayMoneyStart = 100_000_000, PlayMoneyGiven = 10_000_000;
        internal const Currency RealCurrency = Currency.USD;
        private const string NoBilling = "Billing is not part of the stand-in server.";
        private const string WelcomeText = "Welcome to the stand-in game server.";
        /// <summary>
        /// The pause before a hand; the pause on a hand's result: the muck box (ucMuck) stays up
        /// at least 5 s after AskShowCard, and a late "Show" still counts.
        /// </summary>
        internal const int HandStartDelayMs = 2000, HandEndDelayMs = 6000;
        /// <summary>
        /// A tournament starts this long after MinPlayers registered; a busted player has this
        /// long to rebuy.
        /// </summary>
        internal const int TournamentStartDelayMs = 60000, RebuyWaitMs = 20000;
        /// <summary>
        /// Tournaments with an add-on break between hands once this much play went by since the
        /// start or the last break, for BreakMs.
        /// </summary>
        internal const int BreakEveryMs = 10 * 60_000, BreakMs = 60_000;
        private const long GiftAmount = 5_000_000;
        private static readonly JsonSerializer Json = JsonSerializer.CreateDefault();

        /// <summary>Requests about one table (IdTable).</summary>
        private static readonly Dictionary<ClientMsgType, Action<GameTable, Account, ClientMsg>>
            TableRequests = new Dictionary<ClientMsgType, Action<GameTable, Account, ClientMsg>>
            {
                [ClientMsgType.JoinTable] = (table, account, msg) => table.Join(account, msg.Str1),
                [ClientMsgType.GetTableDetail] = (table, account, msg) => table.Join(account, msg.Str1),
                [ClientMsgType.LeaveTable] = (table, account, msg) => table.Leave(account),
                [ClientMsgType.TakeSeat] =
                    (table, account, msg) => table.TakeSeat(account, (int)msg.Value2),
                [ClientMsgType.ChangeStatus] =
                    (table, account, msg) => table.ChangeStatus(account, (PlayerStatus)msg.Value2),
                [ClientMsgType.BuyChips] = (table, account, msg) => table.BuyChips(account, msg.Value2),
                [ClientMsgType.Bid] =
                    (table, account, msg) => table.Bid(account, msg.HandNumber, msg.Value2),
                [ClientMsgType.Muck] =
                    (table, account, msg) => table.ShowCards(account, msg.HandNumber, msg.Value2 == 1),
                [ClientMsgType.SetRunItTwice] =
                    (table, account, msg) => table.SetRunItTwice(account, msg.Value == 1),
                [ClientMsgType.SitoutOnNextBb] =
                    (table, account, msg) => table.SitOutNextBigBlind(account, msg.Value == 1),
                [ClientMsgType.TipUpgrade] = (table, account, msg) => table.Tip(account, true),
                [ClientMsgType.TipChange] = (table, account, msg) => table.Tip(account, false),
                [ClientMsgType.Chat] = (table, account, msg) => table.Chat(account, msg.Str1),
                [ClientMsgType.TableSetWaiting] =
                    (table, account, msg) => table.SetWaiting(account, msg.Value2 == 1),
            };

        #endregion

        #region Members

        internal readonly object Lock = new object();
        /// <summary>The time a player has to act.</summary>
        internal readonly int ActionTimeoutMs;
        internal readonly Random Rnd = new Random();
        internal readonly Dictionary<int, GameTable> Tables = new Dictionary<int, GameTable>();
        internal readonly Dictionary<int, Tournament> Tournaments = new Dictionary<int, Tournament>();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly HashSet<Session> _sessions = new HashSet<Session>();
        private readonly Dictionary<long, HandRecord> _hands = new Dictionary<long, HandRecord>();
        /// <summary>GiftAmount of play money for PointsRequired points.</summary>
        private readonly List<Gift> _gifts =
            new List<Gift> { new Gift { Id = 1, Currency = Currency.PlayMoney, PointsRequired = 20 } };
        private TcpListener _listener;
        private int _basePort, _nextTableId = 1, _nextTournamentId = 100;
        private long _handNumber = 1000;

        #endregion

        public GameServer(int actionTimeoutMs)
        {
            ActionTimeoutMs = actionTimeoutMs;
            Account demo = NewAccount(new MemberProfile
            {
                Username = DemoUser, Password = DemoPassword, Email = "demo@example.com", Gender = 'M',
                AgeGroup = 2,
            });
            Credit(demo, RealCurrency, 500_000, TransactionLineType.GiftSignupBonus);
            Credit(demo, Currency.IndianRupee, 50_000, TransactionLineType.GiftSignupBonus);
            Credit(demo, Currency.TDS, 12_000, TransactionLineType.GiftSignupBonus);
            demo.Tickets.Add(new TicketInfo
            {
                Currency = Currency.PlayMoney, Name = "Heads-up Sit'n'Go", Value = 110_000,
                Quantity = 2,
            });
            demo.Tickets.Add(new TicketInfo
            {
                Currency = Currency.PlayMoney, Name = "6-max Sit'n'Go", Value = 110_000, Quantity = 1,
            });

            const VariantType Holdem = VariantType.TexasHoldEm;
            AddTable("Hold'em 1/2", Currency.PlayMoney, Holdem, LimitType.NoLimit, 9, 10_000);
            AddTable("Hold'em 6-max 5/10", Currency.PlayMoney, Holdem, LimitType.NoLimit, 6, 50_000);
            AddTable("Heads-up 1/2", Currency.PlayMoney, Holdem, LimitType.NoLimit, 2, 10_000);
            AddTable("Omaha PL 1/2", Currency.PlayMoney, VariantType.Omaha, LimitType.PotLimit, 6,
                10_000);
            AddTable("7 Stud 2/4", Currency.PlayMoney, VariantType.SevenStud, LimitType.FixedLimit, 7,
                10_000);
            AddTable("Hold'em FL 0.10/0.20", RealCurrency, Holdem, LimitType.FixedLimit, 9, 500);
            AddTable("Hold'em 0.01/0.02 fast", RealCurrency, Holdem, LimitType.NoLimit, 6, 100, true);
            AddTable("Private Hold'em 1/2", Currency.PlayMoney, Holdem, LimitType.NoLimit, 6, 10_000,
                false, "secret");
            AddTable("Training Hold'em 1/2", Currency.PlayMoney, Holdem, LimitType.NoLimit, 9, 10_000,
                type: TableType.Training);
            AddTable("Tutorial Heads-up 1/2", Currency.PlayMoney, Holdem, LimitType.NoLimit, 2, 10_000,
                type: TableType.Tutorial);
            AddTable("Play Now Hold'em 6-max 1/2", Currency.PlayMoney, Holdem, LimitType.NoLimit, 6,
                10_000, type: TableType.PlayNow);

            AddTournament(new TournamentSummary
            {
                Name = "Heads-up Sit'n'Go", Type = TableType.SitnGo, MinPlayers = 2, MaxPlayers = 2,
                TournamentNbSeatsPerTable = 2, IsFast = true, EntryFee = 100_000, HouseFee = 10_000,
                TournamentStartupChips = 1500, BlindStart = 10, PeriodDuration = 3,
            });
            AddTournament(new TournamentSummary
            {
                Name = "6-max Sit'n'Go", Type = TableType.SitnGo, MinPlayers = 6, MaxPlayers = 6,
                TournamentNbSeatsPerTable = 6, EntryFee = 100_000, HouseFee = 10_000,
                TournamentStartupChips = 1500, BlindStart = 10, PeriodDuration = 5,
            });
            AddTournament(new TournamentSummary
            {
                Name = "Rebuy Tournament", Type = TableType.Tournament, MinPlayers = 3, MaxPlayers = 9,
                TournamentNbSeatsPerTable = 9, EntryFee = 50_000, HouseFee = 5_000,
                TournamentStartupChips = 2000, BlindStart = 10, PeriodDuration = 5, ReBuyNbLimit = 1,
                ReBuyPeriod = 2, OptionReEntry = true, LateRegistrationDuration = 2, HasAddOn = true,
            });
        }

        #region Connections

        /// <summary>
        /// Listens on 127.0.0.1, port basePort + 1, as WebsocketConnection.ConnectSocket connects.
        /// The runtime's websocket serves the connections: WebSocketSharp's server drops a
        /// connection whose first frame arrives while it is opening it (it calls
        /// Delegate.BeginInvoke, not supported on .NET).
        /// </summary>
        public void Start(int basePort)
        {
            _basePort = basePort;
            TcpListener listener = _listener = new TcpListener(IPAddress.Loopback, basePort + 1);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient tcp;
                    try
                    {
                        tcp = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return; // stopped
                    }
                    _ = Task.Run(() => Serve(tcp));
                }
            });
        }

        /// <summary>
        /// AdminShuttingDown to everyone, a second at most for it to leave, then the connections
        /// are dropped.
        /// </summary>
        public void Stop()
        {
            _listener?.Stop();
            List<Session> sessions;
            lock (Lock)
            {
                Tables.Values.ToList().ForEach(table => table.Stop());
                Tournaments.Values.ToList().ForEach(tournament => tournament.Stop());
                sessions = _sessions.ToList();
                string bye = Frame(CustomMessageType.ServerMsg,
                    new[] { new ServerMsg(ServerMsgType.AdminShuttingDown) });
                sessions.ForEach(session => session.Close(bye));
            }
            Task.WaitAny(Task.WhenAll(sessions.Select(session => session.Writer)), Task.Delay(1000));
            sessions.ForEach(session => session.Abort());
        }

        /// <summary>
        /// A line from the server's operator: AdminMsg (IdTable 0, Text) to every logged-in player
        /// (ucMessage shows it at his tables).
        /// </summary>
        public void AdminMessage(string text)
        {
            lock (Lock)
                foreach (Session session in _sessions.Where(session => session.Account != null))
                    Send(session, new ServerMsg(ServerMsgType.AdminMsg) { Text = text });
        }

        /// <summary>The HTTP upgrade of RFC 6455, then the session.</summary>
        private async Task Serve(TcpClient tcp)
        {
            using (tcp)
            {
                try
                {
                    tcp.NoDelay = true;
                    NetworkStream stream = tcp.GetStream();
                    StringBuilder head = new StringBuilder();
                    byte[] one = new byte[1];
                    while (!head.ToString().EndsWith("\r\n\r\n")
                        && await stream.ReadAsync(one, 0, 1) == 1)
                        head.Append((char)one[0]);
                    string key = head.ToString().Split("\r\n").Select(line => line.Split(':', 2))
                        .FirstOrDefault(header => header.Length == 2 && header[0].Trim().Equals(
                            "Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))?[1].Trim();
                    if (key == null)
                        return;
                    string accept = Convert.ToBase64String(SHA1.HashData(
                        Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols"
                        + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                        + $"Sec-WebSocket-Accept: {accept}\r\n\r\n"));
                    WebSocket socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions
                    {
                        IsServer = true, KeepAliveInterval = TimeSpan.FromSeconds(30),
                    });
                    Session session = new Session(this, socket);
                    lock (Lock)
                        _sessions.Add(session);
                    await session.Run();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("connection error: " + ex.Message);
                }
            }
        }

        /// <summary>A closed connection: its player leaves his ring seats after the hand.</summary>
        internal void Closed(Session session)
        {
            lock (Lock)
            {
                _sessions.Remove(session);
                if (session.Account?.Session == session)
                {
                    session.Account.Session = null;
                    Safely(() => LeaveRingSeats(session.Account));
                }
            }
        }

        internal static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex);
            }
        }

        /// <summary>{"Response": name, name: payload}, as WebsocketConnection reads it.</summary>
        internal static string Frame(CustomMessageType type, object payload)
        {
            JToken body = payload == null ? JValue.CreateNull() : JToken.FromObject(payload, Json);
            return new JObject { ["Response"] = type.ToString(), [type.ToString()] = body }
                .ToString(Newtonsoft.Json.Formatting.None);
        }

        internal void Send(Session session, CustomMessageType type, object payload) =>
            session?.SendText(Frame(type, payload));
        internal void Send(Account account, CustomMessageType type, object payload) =>
            Send(account?.Session, type, payload);
        internal void Send(Session session, ServerMsg msg) =>
            Send(session, CustomMessageType.ServerMsg, new[] { msg });
        internal void Send(Account account, ServerMsg msg) => Send(account?.Session, msg);

        /// <summary>
        /// An error as the client reads it: Value = the error number (CPGE.RaiseEvent), ErrorCode =
        /// the error.
        /// </summary>
        internal static ServerMsg Err(Error error, int idTable = 0,
            ServerMsgType type = ServerMsgType.Error, string text = null) => new ServerMsg(type)
        {
            ErrorCode = error, Value = (int)error, IdTable = idTable, Text = text,
        };

        #endregion

        #region Requests

        // JSON with a numeric Type (WebsocketConnection.Send), a ClientMsg or, to create an
        // account, a MemberProfile.

        internal void Receive(Session session, string data)
        {
            JObject json;
            try
            {
                json = JObject.Parse(data);
            }
            catch (JsonException)
            {
                return;
            }
            ClientMsgType type = (ClientMsgType)(json.Value<int?>("Type") ?? 0);
            lock (Lock)
                Safely(() => Handle(session, type, json));
        }

        private void Handle(Session session, ClientMsgType type, JObject json)
        {
            if (type == ClientMsgType.MemberProfile)
            {
                CreateAccount(json.ToObject<MemberProfile>());
                return;
            }
            json.Remove("MsgTypeLog");
            ClientMsg msg = json.ToObject<ClientMsg>();
            Account account = session.Account;
            Tables.TryGetValue(msg.IdTable, out GameTable table);
            Tournaments.TryGetValue(msg.IdTournament, out Tournament tournament);
            switch (type)
            {
                case ClientMsgType.Version:
                    Console.WriteLine($"client {msg.Str3} on {(Platform)msg.Value2}");
                    SendWelcome(session);
                    return;
                case ClientMsgType.Connect:
                    Login(session, msg);
                    return;
                case ClientMsgType.GetTables:
                    SendLists(session, msg);
                    return;
                case ClientMsgType.GetTournamentSummary:
                    if (tournament != null)
                        Send(session, CustomMessageType.TournamentSummary,
                            tournament.GetSummary(account));
                    else
                        Send(session, Err(Error.TournamentDoNotExist));
                    return;
            }
            if (account == null)
            {
                Send(session, Err(Error.NotConnected));
                return;
            }
            if (TableRequests.TryGetValue(type, out Action<GameTable, Account, ClientMsg> request))
            {
                if (table == null)
                    Send(account, Err(Error.TableDoesntExist));
                else
                    request(table, account, msg);
                return;
            }
            switch (type)
            {
                case ClientMsgType.Disconnect:
                    account.Session = null;
                    session.Account = null;
                    LeaveRingSeats(account);
                    break;
                case ClientMsgType.WithdrawalCancel:
                    Send(account, Err(Error.NotFound, 0, ServerMsgType.Error, NoBilling));
                    break;
                case ClientMsgType.PrivateTablePassword:
                    bool unlocked = table?.Password != null && msg.Str1 == table.Password;
                    Send(account, new ServerMsg(ServerMsgType.PrivateTablePasswordResponse)
                    {
                        Value = unlocked ? 1 : 0, Value2 = msg.IdTable,
                        ErrorCode = unlocked ? Error.NoError : Error.PasswordMismatch,
                    });
                    if (unlocked)
                        table.Join(account, msg.Str1);
                    break;
                case ClientMsgType.MTTView:
                case ClientMsgType.MTTRegister:
                    if (tournament == null)
                        Send(account, Err(Error.TournamentDoNotExist));
                    else if (type == ClientMsgType.MTTView)
                        tournament.View(account, msg.Value2 == 1);
                    else
                        tournament.Register(account, msg.Value2 == 1);
                    break;
                case ClientMsgType.SetMakeDeal:
                    tournament?.MakeDeal(account, msg.Value == 1);
                    break;
                case ClientMsgType.SetMTTAutoRebuy:
                    account.AutoRebuy = msg.Value > 0;
                    break;
                case ClientMsgType.RequestPlayMoney:
                    Credit(account, Currency.PlayMoney, PlayMoneyGiven, TransactionLineType.Deposit);
                    SendBalance(account, Currency.PlayMoney);
                    break;
                case ClientMsgType.GiftUnlock:
                    UnlockGift(account, (int)msg.Value);
                    break;
                case ClientMsgType.TDSTransferPreview:
                case ClientMsgType.TDSTransfer:
                    TdsTransfer(account, type == ClientMsgType.TDSTransfer, msg.Value);
                    break;
                case ClientMsgType.RequestTransactionHistory:
                    Send(account, CustomMessageType.TransactionsHistory, account.Ledger
                        .Where(line => msg.Currency == Currency.All || line.Currency == msg.Currency)
                        .OrderByDescending(line => line.Date).ToList());
                    break;
                case ClientMsgType.RequestPhoneCode:
                    account.PhoneCode = Rnd.Next(100000, 1000000).ToString();
                    Console.WriteLine(
                        $"Phone verification code for {account.Username}: {account.PhoneCode}");
                    break;
                case ClientMsgType.SubmitPhoneCode:
                    SubmitPhoneCode(account, msg.Str1);
                    break;
                case ClientMsgType.HandReplay2:
                    SendReplay(account, msg.Value);
                    break;
                case ClientMsgType.HandHistory:
                    SendHandHistory(account, msg.Value);
                    break;
                case ClientMsgType.FindPlayer:
                    FindPlayer(account, msg.Str1);
                    break;
                case ClientMsgType.SetPlayerNotes:
                    if (string.IsNullOrWhiteSpace(msg.Str1))
                        account.Preference.PlayerNotes.Remove((int)msg.Value);
                    else
                        account.Preference.PlayerNotes[(int)msg.Value] = msg.Str1;
                    Send(account, CustomMessageType.MemberPreference, account.Preference);
                    break;
                case ClientMsgType.LogError:
                    Console.WriteLine($"client log from {account.Username}: {msg.Str1}");
                    break;
                case ClientMsgType.SetAutoReload:
                case ClientMsgType.PayBBOnNextHand:
                case ClientMsgType.TrainingGamePlay:
                case ClientMsgType.SetMTTAutoAddOn:
                case ClientMsgType.PlayStatisticsReset:
                    break; // accepted, no effect in the stand-in
                default:
                    Console.WriteLine($"not answered: {type} from {account.Username}");
                    break;
            }
        }

        /// <summary>
        /// GiftUnlock (Value = the gift): its points spent, its amount credited, GiftUnlocked.
        /// </summary>
        private void UnlockGift(Account account, int idGift)
        {
            Gift gift = _gifts.FirstOrDefault(candidate => candidate.Id == idGift);
            if (gift == null || account.PointsOf(gift.Currency) < gift.PointsRequired)
            {
                Send(account, Err(Error.GiftError));
                return;
            }
            account.Points[gift.Currency] -= gift.PointsRequired;
            Credit(account, gift.Currency, GiftAmount, TransactionLineType.GiftOther);
            Send(account, CustomMessageType.GiftUnlocked, gift);
            SendBalance(account, gift.Currency);
        }

        /// <summary>
        /// SubmitPhoneCode (Str1): WinPhoneVerification closes without listening, so a wrong code
        /// comes as an Error for CPGE's catch-all box.
        /// </summary>
        private void SubmitPhoneCode(Account account, string code)
        {
            if (account.PhoneCode != null && code?.Trim() == account.PhoneCode)
                Console.WriteLine($"phone verified: {account.Username}");
            else
                Send(account, Err(Error.InvalidParameters, text: "Wrong phone verification code."));
        }

        /// <summary>
        /// HandReplay2 (Value = the hand): the hand's events, if the player played it.
        /// </summary>
        private void SendReplay(Account account, long handNumber)
        {
            HandReplayData data = new HandReplayData { HandNumber = handNumber };
            if (_hands.TryGetValue(handNumber, out HandRecord record)
                && record.Players.Contains(account.Id))
            {
                data.Events = record.Events.ToList();
                if (record.Own.TryGetValue(account.Id, out (int At, ServerMsg Msg) own))
                    data.Events.Insert(own.At, own.Msg);
            }
            else
                data.Error = HandReplayDataError.NotFound;
            Send(account, CustomMessageType.HandReplayData, data);
        }

        /// <summary>
        /// HandHistory: the player's hands at the table of that hand, the 20 nearest, newest first.
        /// </summary>
        private void SendHandHistory(Account account, long handNumber)
        {
            int idTable = _hands.TryGetValue(handNumber, out HandRecord near)
                ? near.IdTable
                : account.Hands.LastOrDefault().Table;
            Send(account, CustomMessageType.HandHistory, new HandHistory
            {
                NearHandNumber = handNumber,
                Hands = account.Hands.Where(hand => hand.Table == idTable)
                    .OrderBy(hand => Math.Abs(hand.Hand - handNumber)).Take(20)
                    .OrderByDescending(hand => hand.Hand)
                    .Select(hand => new HandPlayed { HandNumber = hand.Hand }).ToList(),
            });
        }

        /// <summary>
        /// FindPlayer (Str1 = the name): whether he exists, is online, and where he plays.
        /// </summary>
        private void FindPlayer(Account account, string name)
        {
            Account player = FindAccount(name?.Trim(), false);
            FindPlayerResult found = new FindPlayerResult
            {
                Exist = player != null, Online = player?.Session != null,
            };
            if (found.Online)
            {
                found.Tables = Tables.Values
                    .Where(table => table.Tour == null && table.FindSeat(player) != null)
                    .Select(table => table.Summary()).ToList();
                found.Tournaments = Tournaments.Values
                    .Where(tournament => tournament.Players.Contains(player)
                        && tournament.Summary.Status2 != TournamentStatus2.Completed)
                    .Select(tournament => tournament.GetSummary(account)).ToList();
            }
            Send(account, CustomMessageType.FindPlayerResult, found);
        }

        #endregion

        #region Accounts

        private Account FindAccount(string nameOrEmail, bool email = true) =>
            _accounts.FirstOrDefault(account =>
                string.Equals(account.Username, nameOrEmail, StringComparison.OrdinalIgnoreCase)
                || (email && account.Email != null
                    && string.Equals(account.Email, nameOrEmail, StringComparison.OrdinalIgnoreCase)));

        private Account NewAccount(MemberProfile profile)
        {
            Account account = new Account
            {
                Id = _accounts.Count + 1, Username = profile.Username.Trim(),
                Password = profile.Password ?? "", Email = profile.Email, Gender = profile.Gender,
                AgeGroup = profile.AgeGroup, Avatar = profile.Avatar,
            };
            _accounts.Add(account);
            Credit(account, Currency.PlayMoney, PlayMoneyStart, TransactionLineType.GiftSignupBonus);
            return account;
        }

        /// <summary>
        /// A MemberProfile sent with Type = MemberProfile (the bots): the account, or the refusal
        /// on the console.
        /// </summary>
        private void CreateAccount(MemberProfile profile)
        {
            Error error = Error.NoError;
            if (string.IsNullOrWhiteSpace(profile?.Username))
                error = Error.UsernameTooShort;
            else if (FindAccount(profile.Username.Trim(), false) != null)
                error = Error.CreateAccountUsernameTaken;
            else if (profile.Email != null && FindAccount(profile.Email) != null)
                error = Error.CreateAccountEmailTaken;
            if (error == Error.NoError)
                Console.WriteLine($"account created: {NewAccount(profile).Username}");
            else
                Console.WriteLine($"account not created: {error}");
        }

        /// <summary>
        /// What the client waits for once connected (ucConnecting): the currencies and the
        /// settings SettingsLocal.Hydrate reads.
        /// </summary>
        private void SendWelcome(Session session)
        {
            session.WelcomeSent = true;
            Send(session, CustomMessageType.CurrenciesInfo, new[]
            {
                CurrencyInfo.GetCurrencyInfo(Currency.PlayMoney),
                CurrencyInfo.GetCurrencyInfo(RealCurrency),
            });
            string seconds = (ActionTimeoutMs / 1000).ToString();
            Send(session, CustomMessageType.Settings, new Dictionary<string, string>
            {
                ["Currencies"] = $"{Currency.PlayMoney},{RealCurrency}",
                ["PlayMoneyGiven"] = PlayMoneyGiven.ToString(),
                ["ChipExchangeRateUsd"] = "0", ["ChipExchangeRateEur"] = "0",
                ["PointExchangeRatePoints"] = "0", ["PointExchangeRateValue"] = "0",
                ["Banner1"] = "", ["Banner2"] = "", ["AddText"] = "", ["AddLink"] = "",
                ["AddTextTournaments"] = "",
                ["Welcome"] = WelcomeText,
                // Card faces are looked up under this address; the stand-in serves no files there.
                ["EmailTemplates"] = $"http://127.0.0.1:{_basePort}",
                ["PopupTitle"] = "", ["PopupBannerUrl"] = "", ["PopupDescription"] = "",
                ["PopupIdTournament"] = "0", ["PopupExpiration"] = "0",
                ["TimeToPlayNormal"] = seconds, ["TimeToPlayFast"] = seconds,
                ["TimeWaitWinnerOfPot"] = "4", ["TimeWaitMoveChipsToPot"] = "1",
                ["SpectroCoin"] = "0", ["EmailMustBeVerified"] = "0", ["Club"] = "",
                ["ClubDescription"] = "", ["LobbyClubLogo"] = "", ["TableClubLogo"] = "",
            });
        }

        /// <summary>
        /// Connect (Str1 = username or email, Str2 = password): the ConnectResponse (a refusal
        /// only that, its ErrorCode read by the bots and the lobby's login form), then the
        /// profile, preferences, gifts, balances, tickets and the welcome banner.
        /// </summary>
        private void Login(Session session, ClientMsg msg)
        {
            Account account = FindAccount(msg.Str1?.Trim());
            Error error = Error.NoError;
            if (account == null)
                error = Error.LoginUserNotFound;
            else if (account.Password != msg.Str2)
                error = Error.LoginWrongPassword;
            ServerMsg response = Err(error, 0, ServerMsgType.ConnectResponse);
            response.IdPlayer = error == Error.NoError ? account.Id : 0;
            Send(session, response);
            if (error != Error.NoError)
                return;
            if (account.Session != null && account.Session != session)
            {
                Send(account.Session, Err(Error.LoginConnectionFromAnotherDevice));
                account.Session.Account = null;
            }
            account.Session = session;
            session.Account = account;
            if (!session.WelcomeSent)
                SendWelcome(session);
            Send(session, CustomMessageType.MemberProfile, new MemberProfile
            {
                Id = account.Id, Username = account.Username, Email = account.Email,
                Gender = account.Gender, AgeGroup = account.AgeGroup, Avatar = account.Avatar,
            });
            Send(session, CustomMessageType.MemberPreference, account.Preference);
            // The gifts come before the balances: the bots check for a gift on their first balance.
            Send(session, CustomMessageType.Gifts, _gifts);
            SendBalance(account, Currency.PlayMoney, RealCurrency, Currency.IndianRupee, Currency.TDS);
            Send(session, CustomMessageType.Tickets, account.Tickets);
            // The lobby's banner (ucBroadcastMessage): Text, Value = priority (lowest first),
            // IdTournament = what its Register button opens (none).
            Send(session, new ServerMsg(ServerMsgType.MessageInfo) { Text = WelcomeText });
        }

        private static ServerMsg Balance(Currency currency, AccountType type, long amount) =>
            new ServerMsg(ServerMsgType.PlayerBalance)
            {
                Value = amount, Value2 = (int)currency, Values = new List<long> { (int)type },
            };

        /// <summary>
        /// PlayerBalance: Value = amount, Value2 = currency, Values[0] = account type; no IdTable,
        /// so CPGE keeps it. The points come before the cash: a bot looks for a gift once, on its
        /// first balance.
        /// </summary>
        internal void SendBalance(Account account, params Currency[] currencies)
        {
            List<ServerMsg> balances = currencies
                .Select(currency =>
                    Balance(currency, AccountType.PointsToUnlock, account.PointsOf(currency)))
                .ToList();
            foreach (Currency currency in currencies)
            {
                long onTables = Tables.Values
                    .Where(table => table.Tour == null && table.Currency == currency)
                    .Select(table => table.FindSeat(account)).Where(seat => seat != null)
                    .Sum(seat => seat.Player.Money + seat.Player.MoneyBid);
                balances.Add(Balance(currency, AccountType.CashAvailable, account.CashOf(currency)));
                balances.Add(Balance(currency, AccountType.CashOnTable, onTables));
            }
            Send(account, CustomMessageType.ServerMsg, balances);
        }

        /// <summary>
        /// A player gone (connection closed, or Disconnect) leaves his ring seats, after the hand
        /// he plays.
        /// </summary>
        private void LeaveRingSeats(Account account)
        {
            foreach (GameTable table in Tables.Values.Where(table => table.Tour == null).ToList())
                table.ChangeStatus(account, PlayerStatus.LeftNextHand);
        }

        /// <summary>
        /// TDSTransferPreview / TDSTransfer (WinExchangeCurrency), a transfer between the player's
        /// own cash accounts: Value 1 moves the whole TDS balance to rupees, Value &lt; 0 moves
        /// -Value rupees to TDS. The response: ErrorCode, Value3 = the amount, Value2 = the tax
        /// (none); a transfer is followed by the two balances.
        /// </summary>
        private void TdsTransfer(Account account, bool transfer, long value)
        {
            (Currency from, Currency to, long amount) = value == 1
                ? (Currency.TDS, Currency.IndianRupee, account.CashOf(Currency.TDS))
                : (Currency.IndianRupee, Currency.TDS, -value);
            Error error = Error.NoError;
            if (value >= 0 && value != 1)
                error = Error.InvalidParameters;
            else if (amount <= 0 || amount > account.CashOf(from))
                error = Error.InsuficientFunds;
            ServerMsg reply = Err(error, 0, transfer
                ? ServerMsgType.TDSTransferResponse
                : ServerMsgType.TDSTransferPreviewResponse);
            reply.Value3 = error == Error.NoError ? amount : 0;
            Send(account, reply);
            if (!transfer || error != Error.NoError)
                return;
            Credit(account, from, -amount, TransactionLineType.TDSTransfer);
            Credit(account, to, amount, TransactionLineType.TDSTransfer);
            Send(account, CustomMessageType.ServerMsg, new[]
            {
                Balance(from, AccountType.CashAvailable, account.CashOf(from)),
                Balance(to, AccountType.CashAvailable, account.CashOf(to)),
            });
        }

        /// <summary>
        /// Moves money on the account and writes it in the ledger the cashier history shows.
        /// </summary>
        internal void Credit(Account account, Currency currency, long amount, TransactionLineType type)
        {
            if (amount == 0)
                return;
            account.Cash[currency] = account.CashOf(currency) + amount;
            account.Ledger.Add(new TransactionsHistory
            {
                Date = DateTime.UtcNow, Type = type, Currency = currency, Amount = amount,
                Status = TransactionsHistoryStatus.Confirmed,
            });
        }

        /// <summary>
        /// A point per hand dealt at a ring table, in its currency, towards the gifts.
        /// </summary>
        internal void AddPoints(Account account, Currency currency, long points)
        {
            account.Points[currency] = account.PointsOf(currency) + points;
            Send(account, Balance(currency, AccountType.PointsToUnlock, account.Points[currency]));
        }

        #endregion

        #region Lobby and hands

        private void AddTable(string name, Currency currency, VariantType variant, LimitType limit,
            int seats, long blind, bool fast = false, string password = null,
            TableType type = TableType.Ring)
        {
            GameTable table = new GameTable(this, _nextTableId++, seats)
            {
                Name = name, Currency = currency, Variant = variant, Limit = limit, Blind = blind,
                IsFast = fast, Password = password, Type = type,
            };
            Tables.Add(table.Id, table);
        }

        internal GameTable AddTournamentTable(Tournament tournament)
        {
            TournamentSummary summary = tournament.Summary;
            GameTable table = new GameTable(this, _nextTableId++, summary.TournamentNbSeatsPerTable)
            {
                Name = summary.Name, Currency = Currency.Tournament, Variant = summary.Variant,
                Limit = summary.Limit, Blind = summary.BlindStart, IsFast = summary.IsFast,
                Tour = tournament,
            };
            Tables.Add(table.Id, table);
            return table;
        }

        /// <summary>
        /// A fresh copy of a tournament's settings, open for registration; the lobbies and the
        /// players hear of it.
        /// </summary>
        internal void AddTournament(TournamentSummary template)
        {
            TournamentSummary summary = Utility.Clone(template);
            summary.Id = _nextTournamentId++;
            summary.Currency = Currency.PlayMoney;
            summary.Limit = LimitType.NoLimit;
            summary.Status = TournamentStatus.RegistrationOpen;
            summary.Status2 = TournamentStatus2.RegistrationOpen;
            summary.Blind = summary.BlindStart;
            Tournament tournament = Tournaments[summary.Id] = new Tournament(this, summary, template);
            LiveLobbyTournament live = tournament.Live();
            foreach (Session session in _sessions.Where(session => session.ListedTournaments.Count > 0))
                Send(session, CustomMessageType.LiveLobbyTournament, live);
            Announce(tournament, "Registration is open: ");
        }

        /// <summary>
        /// The lobby's banner (ucBroadcastMessage) to every player: its Register opens the
        /// tournament (IdTournament).
        /// </summary>
        internal void Announce(Tournament tournament, string text)
        {
            ServerMsg msg = new ServerMsg(ServerMsgType.MessageInfo)
            {
                Text = text + tournament.Summary.Name, IdTournament = tournament.Summary.Id,
            };
            foreach (Session session in _sessions.Where(session => session.Account != null))
                Send(session, msg);
        }

        internal void RemoveTable(GameTable table)
        {
            table.Closed = true;
            table.Stop();
            Tables.Remove(table.Id);
        }

        internal long NextHandNumber() => ++_handNumber;

        internal void StoreHand(HandRecord record)
        {
            _hands[record.HandNumber] = record;
            foreach (Account account in _accounts.Where(account => record.Players.Contains(account.Id)))
                account.Hands.Add((record.HandNumber, record.IdTable));
        }

        /// <summary>
        /// The variants of the stand-in's tables: Omaha, seven stud, else hold'em.
        /// </summary>
        private static RefreshTableOption VariantFlag(VariantType variant) =>
            variant == VariantType.Omaha ? RefreshTableOption.VariantOmaha
            : variant == VariantType.SevenStud ? RefreshTableOption.Variant7Stud
            : RefreshTableOption.VariantHoldem;

        /// <summary>
        /// The filters the lobby and the bots set: currency, variants (none set: any), seats
        /// (Value3), HideFull.
        /// </summary>
        private static bool Match(ClientMsg msg, Currency currency, VariantType variant, int seats,
            bool full)
        {
            RefreshTableOption filter = (RefreshTableOption)msg.Value2;
            bool currencyMatch = (Currency)msg.Value == Currency.All || (Currency)msg.Value == currency;
            bool variantMatch = (filter & RefreshTableOption.VariantAny) == 0
                || (filter & VariantFlag(variant)) != 0;
            bool seatsMatch = msg.Value3 == 0 || (msg.Value3 & (1L << (seats - 2))) != 0;
            return currencyMatch && variantMatch && seatsMatch
                && !(full && filter.HasFlag(RefreshTableOption.HideFull));
        }

        /// <summary>
        /// GetTables (Value = currency, Value2 = RefreshTableOption, Value3 = NumberOfSeats):
        /// TableSummaries (TypeRing lists the ring, training and tutorial tables, TypePlayNow the
        /// play now ones), and SitNGoSummaries or TournamentsSummaries.
        /// </summary>
        private void SendLists(Session session, ClientMsg msg)
        {
            RefreshTableOption filter = (RefreshTableOption)msg.Value2;
            bool all = (filter & (RefreshTableOption.TypeRing | RefreshTableOption.TypeSitnGo
                | RefreshTableOption.TypeTournament | RefreshTableOption.TypePlayNow)) == 0;
            bool ring = all || filter.HasFlag(RefreshTableOption.TypeRing);
            bool playNow = all || filter.HasFlag(RefreshTableOption.TypePlayNow);
            bool sitNGo = all || filter.HasFlag(RefreshTableOption.TypeSitnGo);
            bool multiTable = all || filter.HasFlag(RefreshTableOption.TypeTournament);
            if (ring || playNow)
            {
                List<GameTable> tables = Tables.Values.Where(table => table.Tour == null
                    && (table.Type == TableType.PlayNow ? playNow : ring)
                    && Match(msg, table.Currency, table.Variant, table.Seats.Length,
                        table.SeatedCount == table.Seats.Length)
                    && (table.Password == null || filter.HasFlag(RefreshTableOption.ShowPrivate)))
                    .ToList();
                session.ListedTables = new HashSet<int>(tables.Select(table => table.Id));
                Send(session, CustomMessageType.TableSummaries,
                    tables.Select(table => table.Summary()).ToList());
            }
            if (sitNGo || multiTable)
            {
                // The client keeps one list of both kinds: both asked for together come as
                // TournamentsSummaries.
                List<Tournament> tournaments = Tournaments.Values.Where(tournament =>
                    tournament.Summary.Status2 != TournamentStatus2.Completed
                    && ((sitNGo && tournament.Summary.Type == TableType.SitnGo)
                        || (multiTable && tournament.Summary.Type == TableType.Tournament))
                    && Match(msg, tournament.Summary.Currency, tournament.Summary.Variant,
                        tournament.Summary.TournamentNbSeatsPerTable,
                        tournament.Players.Count >= tournament.Summary.MaxPlayers)).ToList();
                session.ListedTournaments =
                    new HashSet<int>(tournaments.Select(tournament => tournament.Summary.Id));
                Send(session, sitNGo && !multiTable ? CustomMessageType.SitNGoSummaries
                    : CustomMessageType.TournamentsSummaries,
                    tournaments.Select(tournament => tournament.GetSummary(session.Account)).ToList());
            }
        }

        /// <summary>LiveLobbyRing to the sessions whose last list held the table.</summary>
        internal void TableChanged(GameTable table)
        {
            LiveLobbyRing live = new LiveLobbyRing
            {
                IdTable = table.Id, NbPlayers = table.SeatedCount, WaitingList = table.Waiting.Count,
            };
            foreach (Session session in
                _sessions.Where(session => session.ListedTables.Contains(table.Id)))
                Send(session, CustomMessageType.LiveLobbyRing, live);
        }

        /// <summary>
        /// TournamentInformation to the players and viewers, LiveLobbyTournament to them and to
        /// the lobbies listing it.
        /// </summary>
        internal void TournamentChanged(Tournament tournament)
        {
            TournamentInformation info = tournament.Info();
            LiveLobbyTournament live = tournament.Live();
            foreach (Account account in tournament.Players.Union(tournament.Viewers))
                Send(account, CustomMessageType.TournamentInformation, info);
            foreach (Session session in _sessions.Where(session =>
                session.ListedTournaments.Contains(tournament.Summary.Id)
                || (session.Account != null && (tournament.Players.Contains(session.Account)
                    || tournament.Viewers.Contains(session.Account)))))
                Send(session, CustomMessageType.LiveLobbyTournament, live);
        }

        #endregion
    }
}
