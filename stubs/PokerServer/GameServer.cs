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
    /// <summary>Timings of the stand-in; the tests shorten them.</summary>
    public class ServerOptions
    {
        public int ActionTimeoutMs = 20000;
        public int HandStartDelayMs = 2000;
        /// <summary>The pause on a hand's result: the muck box (ucMuck) stays up at least 5 s after AskShowCard, and a late "Show" still counts.</summary>
        public int HandEndDelayMs = 6000;
        public int TournamentStartDelayMs = 60000;
        public int RebuyWaitMs = 20000;
        /// <summary>Tournaments with an add-on break between hands once this much play went by since the start or the last break.</summary>
        public int BreakEveryMs = 10 * 60_000;
        public int BreakMs = 60_000;
    }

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
        public readonly List<(long Hand, int Table)> Hands = new List<(long, int)>();
        public readonly HashSet<int> UnlockedTables = new HashSet<int>();
        public readonly MemberPreference Preference = new MemberPreference { PlayerNotes = new Dictionary<int, string>() };

        public long CashOf(Currency c) => Cash.GetValueOrDefault(c);
        public long PointsOf(Currency c) => Points.GetValueOrDefault(c);
    }

    /// <summary>One connection: text frames in, in order, to GameServer.Receive; frames out through a queue, so sending never blocks the lock.</summary>
    internal class Session
    {
        private readonly GameServer _server;
        private readonly WebSocket _ws;
        private readonly Channel<string> _out = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        public Account Account;
        public bool WelcomeSent;
        public HashSet<int> ListedTables = new HashSet<int>(), ListedTournaments = new HashSet<int>();

        public Session(GameServer server, WebSocket ws)
        {
            _server = server;
            _ws = ws;
        }

        /// <summary>Ends once the frames queued before Close are sent (or the peer went away).</summary>
        public Task Writer { get; private set; } = Task.CompletedTask;

        public void SendText(string json) => _out.Writer.TryWrite(json);

        /// <summary>The last frame: nothing is queued after it.</summary>
        public void Close(string last)
        {
            SendText(last);
            _out.Writer.TryComplete();
        }

        public void Abort() => _ws.Abort();

        public async Task Run()
        {
            var writer = Writer = Task.Run(async () =>
            {
                await foreach (var text in _out.Reader.ReadAllAsync())
                    await _ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            });
            try
            {
                // The client's WebSocketSharp drops the connection if a frame reaches it while it is still
                // opening it, and CPGE sends Version while opening: the first answer waits a little.
                await Task.Delay(50);
                var buffer = new byte[8192];
                var message = new MemoryStream();
                for (var r = await _ws.ReceiveAsync(buffer, CancellationToken.None); r.MessageType != WebSocketMessageType.Close; r = await _ws.ReceiveAsync(buffer, CancellationToken.None))
                {
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage)
                        continue;
                    if (r.MessageType == WebSocketMessageType.Text)
                        _server.Receive(this, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                    message.SetLength(0);
                }
                _out.Writer.TryComplete();
                await writer;
                await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (Exception)
            {
                // The peer went away.
            }
            finally
            {
                _out.Writer.TryComplete();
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
        /// <summary>Each player's own cards (SendAllCardsToPlayer) and where they came among the Events: his replay shows them.</summary>
        public Dictionary<int, (int At, ServerMsg Msg)> Own = new Dictionary<int, (int, ServerMsg)>();
    }

    /// <summary>The stand-in game server: one lock guards all state; every answer comes from what the clients sent.</summary>
    public class GameServer
    {
        public const string DemoUser = "demo", DemoPassword = "demo";
        public const long PlayMoneyStart = 100_000_000, PlayMoneyGiven = 10_000_000;
        internal const Currency RealCurrency = Currency.USD;
        private const string NoBilling = "Billing is not part of the stand-in server.", WelcomeText = "Welcome to the stand-in game server.";
        private static readonly JsonSerializer Json = JsonSerializer.CreateDefault();

        /// <summary>Billing requests and the answer that refuses them.</summary>
        private static readonly Dictionary<ClientMsgType, (ServerMsgType Type, Error Error)> Refused = new Dictionary<ClientMsgType, (ServerMsgType, Error)>
        {
            [ClientMsgType.DepositInitiate] = (ServerMsgType.DepositInitiateResponse, Error.DepositRequestRestricted),
            [ClientMsgType.DepositNetTeller] = (ServerMsgType.DepositInitiateResponse, Error.DepositRequestRestricted),
            [ClientMsgType.WithdrawalRequest] = (ServerMsgType.RequestWithdrawalResponse, Error.InvalidParameters),
            [ClientMsgType.WithdrawalCancel] = (ServerMsgType.Error, Error.NotFound),
            [ClientMsgType.TransferMoney] = (ServerMsgType.TransferMoneyResponse, Error.TransferP2PDisabled),
            [ClientMsgType.TipUpgrade] = (ServerMsgType.Error, Error.TipRejected),
            [ClientMsgType.TipChange] = (ServerMsgType.Error, Error.TipRejected),
        };

        /// <summary>Requests about one table (IdTable).</summary>
        private static readonly Dictionary<ClientMsgType, Action<GameTable, Account, ClientMsg>> TableRequests = new Dictionary<ClientMsgType, Action<GameTable, Account, ClientMsg>>
        {
            [ClientMsgType.JoinTable] = (t, a, m) => t.Join(a, m.Str1),
            [ClientMsgType.GetTableDetail] = (t, a, m) => t.Join(a, m.Str1),
            [ClientMsgType.LeaveTable] = (t, a, m) => t.Leave(a),
            [ClientMsgType.TakeSeat] = (t, a, m) => t.TakeSeat(a, (int)m.Value2),
            [ClientMsgType.ChangeStatus] = (t, a, m) => t.ChangeStatus(a, (PlayerStatus)m.Value2),
            [ClientMsgType.BuyChips] = (t, a, m) => t.BuyChips(a, m.Value2),
            [ClientMsgType.Bid] = (t, a, m) => t.Bid(a, m.HandNumber, m.Value2),
            [ClientMsgType.Muck] = (t, a, m) => t.ShowCards(a, m.HandNumber, m.Value2 == 1),
            [ClientMsgType.SetRunItTwice] = (t, a, m) => t.SetRunItTwice(a, m.Value == 1),
            [ClientMsgType.Chat] = (t, a, m) => t.Chat(a, m.Str1),
            [ClientMsgType.TableSetWaiting] = (t, a, m) => t.SetWaiting(a, m.Value2 == 1),
        };

        internal readonly object Lock = new object();
        internal readonly ServerOptions Options;
        internal readonly Random Rnd = new Random();
        internal readonly Dictionary<int, GameTable> Tables = new Dictionary<int, GameTable>();
        internal readonly Dictionary<int, Tournament> Tournaments = new Dictionary<int, Tournament>();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly HashSet<Session> _sessions = new HashSet<Session>();
        private readonly Dictionary<long, HandRecord> _hands = new Dictionary<long, HandRecord>();
        private readonly Queue<long> _handOrder = new Queue<long>();
        private readonly List<Gift> _gifts = new List<Gift>
        {
            new Gift { Id = 1, Currency = Currency.PlayMoney, PointsRequired = 20 },
            new Gift { Id = 2, Currency = RealCurrency, PointsRequired = 50 },
        };
        private readonly Dictionary<int, long> _giftAmounts = new Dictionary<int, long> { [1] = 5_000_000, [2] = 50_000 };
        private TcpListener _listener;
        private int _basePort, _nextTableId = 1, _nextTournamentId = 100;
        private long _handNumber = 1000;

        public GameServer(ServerOptions options = null)
        {
            Options = options ?? new ServerOptions();
            var demo = NewAccount(new MemberProfile { Username = DemoUser, Password = DemoPassword, Email = "demo@example.com", Gender = 'M', AgeGroup = 2 });
            Credit(demo, RealCurrency, 500_000, TransactionLineType.GiftSignupBonus);
            Credit(demo, Currency.IndianRupee, 50_000, TransactionLineType.GiftSignupBonus);
            Credit(demo, Currency.TDS, 12_000, TransactionLineType.GiftSignupBonus);

            AddTable("Hold'em 1/2", Currency.PlayMoney, VariantType.TexasHoldEm, LimitType.NoLimit, 9, 10_000);
            AddTable("Hold'em 6-max 5/10", Currency.PlayMoney, VariantType.TexasHoldEm, LimitType.NoLimit, 6, 50_000);
            AddTable("Heads-up 1/2", Currency.PlayMoney, VariantType.TexasHoldEm, LimitType.NoLimit, 2, 10_000);
            AddTable("Omaha PL 1/2", Currency.PlayMoney, VariantType.Omaha, LimitType.PotLimit, 6, 10_000);
            AddTable("7 Stud 2/4", Currency.PlayMoney, VariantType.SevenStud, LimitType.FixedLimit, 7, 10_000);
            AddTable("Hold'em FL 0.10/0.20", RealCurrency, VariantType.TexasHoldEm, LimitType.FixedLimit, 9, 500);
            AddTable("Hold'em 0.01/0.02 fast", RealCurrency, VariantType.TexasHoldEm, LimitType.NoLimit, 6, 100, true);
            AddTable("Private Hold'em 1/2", Currency.PlayMoney, VariantType.TexasHoldEm, LimitType.NoLimit, 6, 10_000, false, "secret");
            AddTable("Training Hold'em 1/2", Currency.PlayMoney, VariantType.TexasHoldEm, LimitType.NoLimit, 9, 10_000, type: TableType.Training);
            AddTable("Tutorial Heads-up 1/2", Currency.PlayMoney, VariantType.TexasHoldEm, LimitType.NoLimit, 2, 10_000, type: TableType.Tutorial);
            AddTable("Play Now Hold'em 6-max 1/2", Currency.PlayMoney, VariantType.TexasHoldEm, LimitType.NoLimit, 6, 10_000, type: TableType.PlayNow);

            AddTournament(new TournamentSummary
            {
                Name = "Heads-up Sit'n'Go", Type = TableType.SitnGo, MinPlayers = 2, MaxPlayers = 2, TournamentNbSeatsPerTable = 2, IsFast = true,
                EntryFee = 100_000, HouseFee = 10_000, TournamentStartupChips = 1500, BlindStart = 10, PeriodDuration = 3,
            });
            AddTournament(new TournamentSummary
            {
                Name = "6-max Sit'n'Go", Type = TableType.SitnGo, MinPlayers = 6, MaxPlayers = 6, TournamentNbSeatsPerTable = 6,
                EntryFee = 100_000, HouseFee = 10_000, TournamentStartupChips = 1500, BlindStart = 10, PeriodDuration = 5,
            });
            AddTournament(new TournamentSummary
            {
                Name = "Rebuy Tournament", Type = TableType.Tournament, MinPlayers = 3, MaxPlayers = 9, TournamentNbSeatsPerTable = 9,
                EntryFee = 50_000, HouseFee = 5_000, TournamentStartupChips = 2000, BlindStart = 10, PeriodDuration = 5, ReBuyNbLimit = 1, ReBuyPeriod = 2,
                OptionReEntry = true, LateRegistrationDuration = 2, HasAddOn = true,
            });
        }

        // Connections

        /// <summary>
        /// Listens on 127.0.0.1, port basePort + 1, as WebsocketConnection.ConnectSocket connects. The
        /// runtime's websocket serves the connections: WebSocketSharp's server drops a connection whose
        /// first frame arrives while it is opening it (it calls Delegate.BeginInvoke, not supported on .NET).
        /// </summary>
        public void Start(int basePort)
        {
            _basePort = basePort;
            var listener = _listener = new TcpListener(IPAddress.Loopback, basePort + 1);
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

        /// <summary>AdminShuttingDown to everyone, a second at most for it to leave, then the connections are dropped.</summary>
        public void Stop()
        {
            _listener?.Stop();
            List<Session> sessions;
            lock (Lock)
            {
                Tables.Values.ToList().ForEach(t => t.Stop());
                Tournaments.Values.ToList().ForEach(t => t.Stop());
                sessions = _sessions.ToList();
                var bye = Frame(CustomMessageType.ServerMsg, new[] { new ServerMsg(ServerMsgType.AdminShuttingDown) });
                sessions.ForEach(s => s.Close(bye));
            }
            Task.WaitAny(Task.WhenAll(sessions.Select(s => s.Writer)), Task.Delay(1000));
            sessions.ForEach(s => s.Abort());
        }

        /// <summary>A line from the server's operator: AdminMsg (IdTable 0, Text) to every logged-in player (ucMessage shows it at his tables).</summary>
        public void AdminMessage(string text)
        {
            lock (Lock)
                foreach (var s in _sessions.Where(x => x.Account != null))
                    Send(s, new ServerMsg(ServerMsgType.AdminMsg) { Text = text });
        }

        /// <summary>The HTTP upgrade of RFC 6455, then the session.</summary>
        private async Task Serve(TcpClient tcp)
        {
            using (tcp)
            {
                try
                {
                    tcp.NoDelay = true;
                    var stream = tcp.GetStream();
                    var head = new StringBuilder();
                    var one = new byte[1];
                    while (!head.ToString().EndsWith("\r\n\r\n") && head.Length < 8192 && await stream.ReadAsync(one, 0, 1) == 1)
                        head.Append((char)one[0]);
                    var key = head.ToString().Split("\r\n").Select(l => l.Split(':', 2))
                        .FirstOrDefault(h => h.Length == 2 && h[0].Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))?[1].Trim();
                    if (key == null)
                        return;
                    var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));
                    var session = new Session(this, WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true, KeepAliveInterval = TimeSpan.FromSeconds(30) }));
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

        internal void Closed(Session s)
        {
            lock (Lock)
            {
                _sessions.Remove(s);
                if (s.Account?.Session == s)
                    s.Account.Session = null;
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
        internal static string Frame(CustomMessageType type, object payload) =>
            new JObject { ["Response"] = type.ToString(), [type.ToString()] = payload == null ? JValue.CreateNull() : JToken.FromObject(payload, Json) }
                .ToString(Newtonsoft.Json.Formatting.None);

        internal void Send(Session s, CustomMessageType type, object payload) => s?.SendText(Frame(type, payload));
        internal void Send(Account a, CustomMessageType type, object payload) => Send(a?.Session, type, payload);
        internal void Send(Session s, ServerMsg m) => Send(s, CustomMessageType.ServerMsg, new[] { m });
        internal void Send(Account a, ServerMsg m) => Send(a?.Session, m);

        /// <summary>An error as the client reads it: Value = the error number (CPGE.RaiseEvent), ErrorCode = the error.</summary>
        internal static ServerMsg Err(Error e, int idTable = 0, ServerMsgType type = ServerMsgType.Error, string text = null) =>
            new ServerMsg(type) { ErrorCode = e, Value = (int)e, IdTable = idTable, Text = text };

        // Requests: JSON with a numeric Type (WebsocketConnection.Send), a ClientMsg or, to create an account, a MemberProfile.

        internal void Receive(Session s, string data)
        {
            JObject o;
            try
            {
                o = JObject.Parse(data);
            }
            catch (JsonException)
            {
                return;
            }
            var type = (ClientMsgType)(o.Value<int?>("Type") ?? 0);
            lock (Lock)
                Safely(() => Handle(s, type, o));
        }

        private void Handle(Session s, ClientMsgType type, JObject o)
        {
            if (type == ClientMsgType.MemberProfile)
            {
                CreateAccount(s, o.ToObject<MemberProfile>());
                return;
            }
            o.Remove("MsgTypeLog");
            var m = o.ToObject<ClientMsg>();
            var a = s.Account;
            Tables.TryGetValue(m.IdTable, out var t);
            Tournaments.TryGetValue(m.IdTournament, out var mtt);
            switch (type)
            {
                case ClientMsgType.Version:
                    Console.WriteLine($"client {m.Str3} on {(Platform)m.Value2}");
                    SendWelcome(s);
                    return;
                case ClientMsgType.Ping:
                    Send(s, new ServerMsg(ServerMsgType.Pong));
                    return;
                case ClientMsgType.Connect:
                    Login(s, m);
                    return;
                case ClientMsgType.GetTables:
                    SendLists(s, m);
                    return;
                case ClientMsgType.GetTableSummary:
                    if (t != null && t.Tour == null)
                        Send(s, CustomMessageType.TableSummary, t.Summary());
                    else
                        Send(s, Err(Error.TableDoesntExist));
                    return;
                case ClientMsgType.GetTournamentSummary:
                    if (mtt != null)
                        Send(s, CustomMessageType.TournamentSummary, mtt.Summary(a));
                    else
                        Send(s, Err(Error.TournamentDoNotExist));
                    return;
            }
            if (a == null)
            {
                Send(s, Err(Error.NotConnected));
                return;
            }
            if (Refused.TryGetValue(type, out var refusal))
            {
                Send(a, Err(refusal.Error, m.IdTable, refusal.Type, NoBilling));
                return;
            }
            if (TableRequests.TryGetValue(type, out var request))
            {
                if (t == null)
                    Send(a, Err(Error.TableDoesntExist));
                else
                    request(t, a, m);
                return;
            }
            switch (type)
            {
                case ClientMsgType.Disconnect:
                    a.Session = null;
                    s.Account = null;
                    break;
                case ClientMsgType.PrivateTablePassword:
                    bool ok = t?.Password != null && m.Str1 == t.Password;
                    Send(a, new ServerMsg(ServerMsgType.PrivateTablePasswordResponse) { Value = ok ? 1 : 0, Value2 = m.IdTable, ErrorCode = ok ? Error.NoError : Error.PasswordMismatch });
                    if (ok)
                        t.Join(a, m.Str1);
                    break;
                case ClientMsgType.MTTView:
                case ClientMsgType.MTTRegister:
                    if (mtt == null)
                        Send(a, Err(Error.TournamentDoNotExist));
                    else if (type == ClientMsgType.MTTView)
                        mtt.View(a, m.Value2 == 1);
                    else
                        mtt.Register(a, m.Value2 == 1);
                    break;
                case ClientMsgType.SetMakeDeal:
                    mtt?.MakeDeal(a, m.Value == 1);
                    break;
                case ClientMsgType.SetMTTAutoRebuy:
                    a.AutoRebuy = m.Value > 0;
                    Send(a, new ServerMsg(ServerMsgType.SetMTTAutoRebuyReponse) { Value = m.Value });
                    break;
                case ClientMsgType.RequestPlayMoney:
                    Credit(a, Currency.PlayMoney, PlayMoneyGiven, TransactionLineType.Deposit);
                    SendBalance(a, Currency.PlayMoney);
                    break;
                case ClientMsgType.GiftUnlock:
                    var gift = _gifts.FirstOrDefault(g => g.Id == m.Value);
                    if (gift == null || a.PointsOf(gift.Currency) < gift.PointsRequired)
                    {
                        Send(a, Err(Error.GiftError));
                        break;
                    }
                    a.Points[gift.Currency] -= gift.PointsRequired;
                    Credit(a, gift.Currency, _giftAmounts[gift.Id], TransactionLineType.GiftOther);
                    Send(a, CustomMessageType.GiftUnlocked, gift);
                    SendBalance(a, gift.Currency);
                    break;
                case ClientMsgType.TDSTransferPreview:
                case ClientMsgType.TDSTransfer:
                    TdsTransfer(a, type == ClientMsgType.TDSTransfer, m.Value);
                    break;
                case ClientMsgType.RequestTransactionHistory:
                    Send(a, CustomMessageType.TransactionsHistory, a.Ledger.Where(l => m.Currency == Currency.All || l.Currency == m.Currency).OrderByDescending(l => l.Date).ToList());
                    break;
                case ClientMsgType.RequestPhoneCode:
                    a.PhoneCode = Rnd.Next(100000, 1000000).ToString();
                    Console.WriteLine($"Phone verification code for {a.Username}: {a.PhoneCode}");
                    Send(a, Err(Error.NoError, 0, ServerMsgType.RequestPhoneCodeResponse));
                    break;
                case ClientMsgType.SubmitPhoneCode:
                    bool right = a.PhoneCode != null && m.Str1?.Trim() == a.PhoneCode;
                    var reply = Err(right ? Error.NoError : Error.InvalidParameters, 0, ServerMsgType.SubmitPhoneCodeResponse);
                    reply.Value2 = (long)(right ? PhoneStatus.Verified : PhoneStatus.Rejected);
                    Send(a, reply);
                    // WinPhoneVerification closes without listening: a wrong code also comes as an Error for CPGE's catch-all box.
                    if (!right)
                        Send(a, Err(Error.InvalidParameters, text: "Wrong phone verification code."));
                    break;
                case ClientMsgType.HandReplay:
                case ClientMsgType.HandReplay2:
                    var data = new HandReplayData { HandNumber = m.Value };
                    if (_hands.TryGetValue(m.Value, out var record) && record.Players.Contains(a.Id))
                    {
                        data.Events = record.Events.ToList();
                        if (record.Own.TryGetValue(a.Id, out var own))
                            data.Events.Insert(own.At, own.Msg);
                    }
                    else
                        data.Error = HandReplayDataError.NotFound;
                    Send(a, CustomMessageType.HandReplayData, data);
                    break;
                case ClientMsgType.HandHistory:
                    // The player's hands at the table of that hand, the 20 nearest, newest first.
                    int table = _hands.TryGetValue(m.Value, out var near) ? near.IdTable : a.Hands.LastOrDefault().Table;
                    Send(a, CustomMessageType.HandHistory, new HandHistory
                    {
                        NearHandNumber = m.Value,
                        Hands = a.Hands.Where(h => h.Table == table).OrderBy(h => Math.Abs(h.Hand - m.Value)).Take(20)
                            .OrderByDescending(h => h.Hand).Select(h => new HandPlayed { HandNumber = h.Hand }).ToList(),
                    });
                    break;
                case ClientMsgType.FindPlayer:
                    var p = FindAccount(m.Str1?.Trim(), false);
                    var found = new FindPlayerResult { Exist = p != null, Online = p?.Session != null };
                    if (found.Online)
                    {
                        found.Tables = Tables.Values.Where(x => x.Tour == null && x.FindSeat(p) != null).Select(x => x.Summary()).ToList();
                        found.Tournaments = Tournaments.Values.Where(x => x.Players.Contains(p) && x.S.Status2 != TournamentStatus2.Completed).Select(x => x.Summary(a)).ToList();
                    }
                    Send(a, CustomMessageType.FindPlayerResult, found);
                    break;
                case ClientMsgType.SetPlayerNotes:
                    if (string.IsNullOrWhiteSpace(m.Str1))
                        a.Preference.PlayerNotes.Remove((int)m.Value);
                    else
                        a.Preference.PlayerNotes[(int)m.Value] = m.Str1;
                    Send(a, CustomMessageType.MemberPreference, a.Preference);
                    break;
                case ClientMsgType.LogError:
                    Console.WriteLine($"client log from {a.Username}: {m.Str1}");
                    break;
                case ClientMsgType.SetAutoReload:
                case ClientMsgType.PayBBOnNextHand:
                case ClientMsgType.SitoutOnNextBb:
                case ClientMsgType.TrainingGamePlay:
                case ClientMsgType.SetMTTAutoAddOn:
                case ClientMsgType.PlayStatisticsReset:
                    break; // accepted, no effect in the stand-in
                default:
                    Console.WriteLine($"not answered: {type} from {a.Username}");
                    break;
            }
        }

        // Accounts

        private Account FindAccount(string nameOrEmail, bool email = true) =>
            _accounts.FirstOrDefault(x => string.Equals(x.Username, nameOrEmail, StringComparison.OrdinalIgnoreCase)
                || (email && x.Email != null && string.Equals(x.Email, nameOrEmail, StringComparison.OrdinalIgnoreCase)));

        private Account NewAccount(MemberProfile p)
        {
            var a = new Account
            {
                Id = _accounts.Count + 1, Username = p.Username.Trim(), Password = p.Password ?? "", Email = p.Email,
                Gender = p.Gender, AgeGroup = p.AgeGroup, Avatar = p.Avatar,
            };
            _accounts.Add(a);
            Credit(a, Currency.PlayMoney, PlayMoneyStart, TransactionLineType.GiftSignupBonus);
            return a;
        }

        /// <summary>A MemberProfile sent with Type = MemberProfile (the bots): AccountCreateResponse.</summary>
        private void CreateAccount(Session s, MemberProfile p)
        {
            var e = string.IsNullOrWhiteSpace(p?.Username) ? Error.UsernameTooShort
                : FindAccount(p.Username.Trim(), false) != null ? Error.CreateAccountUsernameTaken
                : p.Email != null && FindAccount(p.Email) != null ? Error.CreateAccountEmailTaken : Error.NoError;
            if (e == Error.NoError)
                Console.WriteLine($"account created: {NewAccount(p).Username}");
            Send(s, Err(e, 0, ServerMsgType.AccountCreateResponse));
        }

        /// <summary>What the client waits for once connected (ucConnecting): the currencies and the settings SettingsLocal.Hydrate reads.</summary>
        private void SendWelcome(Session s)
        {
            s.WelcomeSent = true;
            Send(s, CustomMessageType.CurrenciesInfo, new[] { CurrencyInfo.GetCurrencyInfo(Currency.PlayMoney), CurrencyInfo.GetCurrencyInfo(RealCurrency) });
            var seconds = (Options.ActionTimeoutMs / 1000).ToString();
            Send(s, CustomMessageType.Settings, new Dictionary<string, string>
            {
                ["Currencies"] = $"{Currency.PlayMoney},{RealCurrency}", ["PlayMoneyGiven"] = PlayMoneyGiven.ToString(),
                ["ChipExchangeRateUsd"] = "0", ["ChipExchangeRateEur"] = "0", ["PointExchangeRatePoints"] = "0", ["PointExchangeRateValue"] = "0",
                ["Banner1"] = "", ["Banner2"] = "", ["AddText"] = "", ["AddLink"] = "", ["AddTextTournaments"] = "",
                ["Welcome"] = WelcomeText,
                // Card faces are looked up under this address; the stand-in serves no files there.
                ["EmailTemplates"] = $"http://127.0.0.1:{_basePort}",
                ["PopupTitle"] = "", ["PopupBannerUrl"] = "", ["PopupDescription"] = "", ["PopupIdTournament"] = "0", ["PopupExpiration"] = "0",
                ["TimeToPlayNormal"] = seconds, ["TimeToPlayFast"] = seconds, ["TimeWaitWinnerOfPot"] = "4", ["TimeWaitMoveChipsToPot"] = "1",
                ["SpectroCoin"] = "0", ["EmailMustBeVerified"] = "0", ["Club"] = "", ["ClubDescription"] = "", ["LobbyClubLogo"] = "", ["TableClubLogo"] = "",
            });
        }

        /// <summary>Connect (Str1 = username or email, Str2 = password): ConnectResponse, then the profile, preferences, balances, gifts and tickets.</summary>
        private void Login(Session s, ClientMsg m)
        {
            var a = FindAccount(m.Str1?.Trim());
            var e = a == null ? Error.LoginUserNotFound : a.Password != m.Str2 ? Error.LoginWrongPassword : Error.NoError;
            var response = Err(e, 0, ServerMsgType.ConnectResponse);
            response.IdPlayer = a != null && e == Error.NoError ? a.Id : 0;
            Send(s, response);
            if (e != Error.NoError)
            {
                // The bots read the ConnectResponse, the client's catch-all error box (CPGE.RaiseEvent) the Error.
                Send(s, Err(e));
                return;
            }
            if (a.Session != null && a.Session != s)
            {
                Send(a.Session, Err(Error.LoginConnectionFromAnotherDevice));
                a.Session.Account = null;
            }
            a.Session = s;
            s.Account = a;
            if (!s.WelcomeSent)
                SendWelcome(s);
            Send(s, CustomMessageType.MemberProfile, new MemberProfile { Id = a.Id, Username = a.Username, Email = a.Email, Gender = a.Gender, AgeGroup = a.AgeGroup, Avatar = a.Avatar });
            Send(s, CustomMessageType.MemberPreference, a.Preference);
            // The gifts come before the balances: the bots check for a gift on their first balance.
            Send(s, CustomMessageType.Gifts, _gifts);
            SendBalance(a, Currency.PlayMoney);
            SendBalance(a, RealCurrency);
            SendBalance(a, Currency.IndianRupee);
            SendBalance(a, Currency.TDS);
            Send(s, CustomMessageType.Tickets, new List<TicketInfo>());
            // The lobby's banner (ucBroadcastMessage): Text, Value = priority (lowest first), IdTournament = what its Register button opens (none).
            Send(s, new ServerMsg(ServerMsgType.MessageInfo) { Text = WelcomeText });
        }

        private static ServerMsg Balance(Currency c, AccountType type, long amount) =>
            new ServerMsg(ServerMsgType.PlayerBalance) { Value = amount, Value2 = (int)c, Values = new List<long> { (int)type } };

        /// <summary>PlayerBalance: Value = amount, Value2 = currency, Values[0] = account type; no IdTable, so CPGE keeps it.</summary>
        internal void SendBalance(Account a, Currency c)
        {
            long onTables = Tables.Values.Where(t => t.Tour == null && t.Currency == c).Select(t => t.FindSeat(a)).Where(s => s != null).Sum(s => s.P.Money + s.P.MoneyBid);
            Send(a, CustomMessageType.ServerMsg, new[]
            {
                Balance(c, AccountType.CashAvailable, a.CashOf(c)), Balance(c, AccountType.CashOnTable, onTables), Balance(c, AccountType.PointsToUnlock, a.PointsOf(c)),
            });
        }

        /// <summary>
        /// TDSTransferPreview / TDSTransfer (WinExchangeCurrency), a transfer between the player's own cash accounts: Value 1 moves the
        /// whole TDS balance to rupees, Value &lt; 0 moves -Value rupees to TDS. The response: ErrorCode, Value3 = the amount, Value2 = the
        /// tax (none); a transfer is followed by the two balances.
        /// </summary>
        private void TdsTransfer(Account a, bool transfer, long value)
        {
            var (from, to, amount) = value == 1 ? (Currency.TDS, Currency.IndianRupee, a.CashOf(Currency.TDS)) : (Currency.IndianRupee, Currency.TDS, -value);
            var e = value >= 0 && value != 1 ? Error.InvalidParameters : amount <= 0 || amount > a.CashOf(from) ? Error.InsuficientFunds : Error.NoError;
            var reply = Err(e, 0, transfer ? ServerMsgType.TDSTransferResponse : ServerMsgType.TDSTransferPreviewResponse);
            reply.Value3 = e == Error.NoError ? amount : 0;
            Send(a, reply);
            if (!transfer || e != Error.NoError)
                return;
            Credit(a, from, -amount, TransactionLineType.TDSTransfer);
            Credit(a, to, amount, TransactionLineType.TDSTransfer);
            Send(a, CustomMessageType.ServerMsg, new[] { Balance(from, AccountType.CashAvailable, a.CashOf(from)), Balance(to, AccountType.CashAvailable, a.CashOf(to)) });
        }

        /// <summary>Moves money on the account and writes it in the ledger the cashier history shows.</summary>
        internal void Credit(Account a, Currency c, long amount, TransactionLineType type)
        {
            if (amount == 0)
                return;
            a.Cash[c] = a.CashOf(c) + amount;
            a.Ledger.Add(new TransactionsHistory { Date = DateTime.UtcNow, Type = type, Currency = c, Amount = amount, Status = TransactionsHistoryStatus.Confirmed });
        }

        /// <summary>A point per hand dealt at a ring table, in its currency, towards the gifts.</summary>
        internal void AddPoints(Account a, Currency c, long points)
        {
            a.Points[c] = a.PointsOf(c) + points;
            Send(a, Balance(c, AccountType.PointsToUnlock, a.Points[c]));
        }

        // Lobby and hands

        private void AddTable(string name, Currency c, VariantType v, LimitType l, int seats, long blind, bool fast = false, string password = null, TableType type = TableType.Ring)
        {
            var t = new GameTable(this, _nextTableId++, seats) { Name = name, Currency = c, Variant = v, Limit = l, Blind = blind, IsFast = fast, Password = password, Type = type };
            Tables.Add(t.Id, t);
        }

        internal GameTable AddTournamentTable(Tournament mtt)
        {
            var s = mtt.S;
            var t = new GameTable(this, _nextTableId++, s.TournamentNbSeatsPerTable)
            {
                Name = s.Name, Currency = Currency.Tournament, Variant = s.Variant, Limit = s.Limit, Blind = s.BlindStart, IsFast = s.IsFast, Tour = mtt,
            };
            Tables.Add(t.Id, t);
            return t;
        }

        /// <summary>A fresh copy of a tournament's settings, open for registration; the lobbies hear of it.</summary>
        internal void AddTournament(TournamentSummary template)
        {
            var s = Utility.Clone(template);
            s.Id = _nextTournamentId++;
            s.Currency = Currency.PlayMoney;
            s.Limit = LimitType.NoLimit;
            s.Status = TournamentStatus.RegistrationOpen;
            s.Status2 = TournamentStatus2.RegistrationOpen;
            s.Blind = s.BlindStart;
            var x = Tournaments[s.Id] = new Tournament(this, s, template);
            foreach (var session in _sessions.Where(y => y.ListedTournaments.Count > 0))
                Send(session, CustomMessageType.LiveLobbyTournament, x.Live());
        }

        internal void RemoveTable(GameTable t)
        {
            t.Closed = true;
            t.Stop();
            Tables.Remove(t.Id);
        }

        internal long NextHandNumber() => ++_handNumber;

        internal void StoreHand(HandRecord r)
        {
            _hands[r.HandNumber] = r;
            _handOrder.Enqueue(r.HandNumber);
            while (_handOrder.Count > 5000)
                _hands.Remove(_handOrder.Dequeue());
            foreach (var a in _accounts.Where(x => r.Players.Contains(x.Id)))
            {
                a.Hands.Add((r.HandNumber, r.IdTable));
                if (a.Hands.Count > 500)
                    a.Hands.RemoveAt(0);
            }
        }

        private static RefreshTableOption VariantFlag(VariantType v) =>
            v == VariantType.Omaha ? RefreshTableOption.VariantOmaha : v == VariantType.Omaha5 ? RefreshTableOption.VariantOmaha5
            : v == VariantType.SevenStud ? RefreshTableOption.Variant7Stud : v == VariantType.TriOmaha ? RefreshTableOption.VariantTriOmaha
            : v == VariantType.MixTable ? RefreshTableOption.VariantMixTable : RefreshTableOption.VariantHoldem;

        private static RefreshTableOption LimitFlag(LimitType l) =>
            l == LimitType.PotLimit ? RefreshTableOption.LimitPot : l == LimitType.FixedLimit ? RefreshTableOption.LimitFixed : RefreshTableOption.LimitNo;

        /// <summary>Big blind in units of the currency: up to 0.10 micro, 1 low, 10 medium, above high.</summary>
        private static RefreshTableOption StakeFlag(long bb, Currency c)
        {
            var units = bb.RawNumberToDecimalForCurrency(c);
            return units <= 0.1m ? RefreshTableOption.StakeMicro : units <= 1 ? RefreshTableOption.StakeLow : units <= 10 ? RefreshTableOption.StakeMed : RefreshTableOption.StakeHigh;
        }

        /// <summary>A group of flags filters only when one of its flags is set.</summary>
        private static bool Match(RefreshTableOption f, RefreshTableOption group, RefreshTableOption value) => (f & group) == 0 || (f & value) != 0;

        private static bool Match(ClientMsg m, Currency c, VariantType v, LimitType l, bool fast, int seats, bool full)
        {
            var f = (RefreshTableOption)m.Value2;
            return ((Currency)m.Value == Currency.All || (Currency)m.Value == c) && Match(f, RefreshTableOption.VariantAny, VariantFlag(v))
                && Match(f, RefreshTableOption.LimitAny, LimitFlag(l)) && Match(f, RefreshTableOption.SpeedAny, fast ? RefreshTableOption.SpeedFast : RefreshTableOption.SpeedNormal)
                && (m.Value3 == 0 || (m.Value3 & (1L << (seats - 2))) != 0) && !(full && f.HasFlag(RefreshTableOption.HideFull));
        }

        /// <summary>
        /// GetTables (Value = currency, Value2 = RefreshTableOption, Value3 = NumberOfSeats): TableSummaries (TypeRing lists
        /// the ring, training and tutorial tables, TypePlayNow the play now ones), and SitNGoSummaries or TournamentsSummaries.
        /// </summary>
        private void SendLists(Session s, ClientMsg m)
        {
            var f = (RefreshTableOption)m.Value2;
            bool all = (f & (RefreshTableOption.TypeRing | RefreshTableOption.TypeSitnGo | RefreshTableOption.TypeTournament | RefreshTableOption.TypePlayNow | RefreshTableOption.TypeSpinNGo)) == 0;
            bool ring = all || f.HasFlag(RefreshTableOption.TypeRing), playNow = all || f.HasFlag(RefreshTableOption.TypePlayNow);
            bool sng = all || f.HasFlag(RefreshTableOption.TypeSitnGo), mtt = all || f.HasFlag(RefreshTableOption.TypeTournament);
            if (ring || playNow || (!sng && !mtt))
            {
                var list = Tables.Values.Where(t => t.Tour == null && (t.Type == TableType.PlayNow ? playNow : ring) && Match(m, t.Currency, t.Variant, t.Limit, t.IsFast, t.Seats.Length, t.SeatedCount == t.Seats.Length)
                    && Match(f, RefreshTableOption.StakeAny, StakeFlag(t.Blind * 2, t.Currency)) && !(f.HasFlag(RefreshTableOption.HideEmpty) && t.SeatedCount == 0)
                    && !f.HasFlag(RefreshTableOption.ShowOnlyWithTip) && (t.Password == null || f.HasFlag(RefreshTableOption.ShowPrivate))).ToList();
                s.ListedTables = new HashSet<int>(list.Select(t => t.Id));
                Send(s, CustomMessageType.TableSummaries, list.Select(t => t.Summary()).ToList());
            }
            if (sng || mtt)
            {
                // The client keeps one list of both kinds: both asked for together come as TournamentsSummaries.
                var list = Tournaments.Values.Where(x => x.S.Status2 != TournamentStatus2.Completed && ((sng && x.S.Type == TableType.SitnGo) || (mtt && x.S.Type == TableType.Tournament))
                    && Match(m, x.S.Currency, x.S.Variant, x.S.Limit, x.S.IsFast, x.S.TournamentNbSeatsPerTable, x.Players.Count >= x.S.MaxPlayers)
                    && !(f.HasFlag(RefreshTableOption.FreerollOnly) && !x.S.Freeroll)).ToList();
                s.ListedTournaments = new HashSet<int>(list.Select(x => x.S.Id));
                Send(s, sng && !mtt ? CustomMessageType.SitNGoSummaries : CustomMessageType.TournamentsSummaries, list.Select(x => x.Summary(s.Account)).ToList());
            }
        }

        /// <summary>LiveLobbyRing to the sessions whose last list held the table.</summary>
        internal void TableChanged(GameTable t)
        {
            var live = new LiveLobbyRing { IdTable = t.Id, NbPlayers = t.SeatedCount, WaitingList = t.Waiting.Count };
            foreach (var s in _sessions.Where(x => x.ListedTables.Contains(t.Id)))
                Send(s, CustomMessageType.LiveLobbyRing, live);
        }

        /// <summary>TournamentInformation to the players and viewers, LiveLobbyTournament to them and to the lobbies listing it.</summary>
        internal void TournamentChanged(Tournament x)
        {
            var info = x.Info();
            var live = x.Live();
            foreach (var a in x.Players.Union(x.Viewers))
                Send(a, CustomMessageType.TournamentInformation, info);
            foreach (var s in _sessions.Where(s => s.ListedTournaments.Contains(x.S.Id) || (s.Account != null && (x.Players.Contains(s.Account) || x.Viewers.Contains(s.Account)))))
                Send(s, CustomMessageType.LiveLobbyTournament, live);
        }
    }
}
