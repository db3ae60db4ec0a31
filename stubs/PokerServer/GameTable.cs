using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PokerGameServer;
using PokerGameServer.Models;

namespace PokerServer
{
    /// <summary>
    /// Runs one delayed action at a time under the server lock; a new Run or a Cancel drops the
    /// pending one.
    /// </summary>
    internal class Scheduler
    {
        private readonly object _lock;
        private Timer _timer;
        private int _gen;

        public Scheduler(object serverLock)
        {
            _lock = serverLock;
        }

        public void Run(int ms, Action action)
        {
            Cancel();
            int gen = _gen;
            _timer = new Timer(_ =>
            {
                lock (_lock)
                {
                    if (gen != _gen)
                        return;
                    _gen++;
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("timer error: " + ex);
                    }
                }
            }, null, Math.Max(0, ms), Timeout.Infinite);
        }

        public void Cancel()
        {
            _gen++;
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// A seat: the Player the clients see plus what only the server knows (cards, hand state).
    /// </summary>
    internal class Seat
    {
        public Account A;
        public Player P;
        public readonly List<Card> Cards = new List<Card>();
        public readonly List<bool> Up = new List<bool>();
        public bool InHand, Acted, Revealed, LeaveAfterHand;
        public long StartStack;
        public AutoRebuyTrigger ReloadTrigger;
        public AutoRebuyAddChipsTo ReloadTo;

        public bool Live => InHand && !P.HasFold;
        public bool CanBet => Live && P.Money > 0;
    }

    /// <summary>
    /// A table and its hands. Amounts a player puts in during a street are P.MoneyBid (the total
    /// for the street, as the client sends and reads them), earlier streets P.MoneyBidTotal.
    /// </summary>
    internal class GameTable
    {
        public const int TakeSeatMin = 20, TakeSeatMax = 100, TakeSeatDefault = 50;

        private readonly GameServer _srv;
        public readonly int Id;
        public readonly string Name, Password;
        public readonly Currency Currency;
        public readonly VariantType Variant;
        public readonly LimitType Limit;
        public readonly bool IsFast;
        public long Blind;
        public readonly Seat[] Seats;
        public Tournament Tour;
        public bool Closed;
        public readonly HashSet<Account> Watchers = new HashSet<Account>();
        public readonly List<Account> Waiting = new List<Account>();

        public long HandNumber;
        public GameStatus Status = GameStatus.WaitingPlayers;
        /// <summary>From the hand start to the end of the pause after its result.</summary>
        public bool InHand;
        private bool _over;
        private List<Seat> _hand = new List<Seat>();
        private readonly List<Card> _board = new List<Card>();
        private List<(long Amount, List<Seat> Eligible)> _pots = new List<(long, List<Seat>)>();
        private Stack<Card> _deck;
        private int _dealer = -1, _turn = -1, _raises, _sawFlop;
        private long _highest, _lastRaise;
        private HandRecord _record;
        private readonly Scheduler _timer;
        private bool _startPending;
        private readonly Queue<(DateTime Time, long Pot, int Players, int SawFlop)> _stats = new Queue<(DateTime, long, int, int)>();

        public GameTable(GameServer srv, int id, string name, Currency currency, VariantType variant, LimitType limit,
            int seats, long blind, bool fast = false, string password = null)
        {
            _srv = srv;
            Id = id;
            Name = name;
            Currency = currency;
            Variant = variant;
            Limit = limit;
            Seats = new Seat[seats];
            Blind = blind;
            IsFast = fast;
            Password = password;
            _timer = new Scheduler(srv.Lock);
        }

        private long BB => Blind * 2;
        public int SeatedCount => Seats.Count(s => s != null);
        public Seat FindSeat(Account a) => Seats.FirstOrDefault(s => s != null && s.A == a);
        private IEnumerable<Seat> ReadyToPlay => Seats.Where(s => s != null && s.P.Status == PlayerStatus.Ready && s.P.Money > 0);

        /// <summary>Hand players in seat order, starting at seat index start (wrapping round).</summary>
        private IEnumerable<Seat> From(int start) => _hand.OrderBy(s => (s.P.Rank - start % Seats.Length + Seats.Length * 2) % Seats.Length);

        public void Stop() => _timer.Cancel();

        #region Messages

        private ServerMsg Stamp(ServerMsg m)
        {
            m.IdTable = Id;
            if (Tour != null)
                m.IdTournament = Tour.S.Id;
            return m;
        }

        /// <summary>To everyone at the table (watchers include the seated); recorded for the replay.</summary>
        public void Broadcast(ServerMsg m, bool record = true)
        {
            var frame = GameServer.Frame(CustomMessageType.ServerMsg, new[] { Stamp(m) });
            foreach (var w in Watchers)
                w.Session?.SendText(frame);
            if (record)
                _record?.Events.Add(m);
        }

        public void SendTo(Account a, ServerMsg m) => _srv.Send(a, Stamp(m));

        private ServerMsg Msg(ServerMsgType type, Seat s, long value = 0, long value2 = 0) =>
            new ServerMsg(type, s?.A.Id ?? 0, value, value2);

        private Card Hidden() => new Card { IsHidden = true, HandNumber = HandNumber };

        /// <summary>The player as viewer sees him: others' face-down cards hidden until shown.</summary>
        public Player View(Seat s, Account viewer)
        {
            var p = s.P;
            var v = new Player
            {
                Id = p.Id, Name = p.Name, Rank = p.Rank, Avatar = p.Avatar, Money = p.Money, MoneyBid = p.MoneyBid,
                MoneyBidTotal = p.MoneyBidTotal, HasFold = p.HasFold, Status = p.Status, IsDealer = p.IsDealer,
                IsBigBlind = p.IsBigBlind, RunItTwice = p.RunItTwice, NbRebuy = p.NbRebuy,
            };
            if (s.Live && s.Cards.Count > 0)
                v.Cards = s.Cards.Select((c, i) => viewer == s.A || s.Revealed || s.Up[i] ? c : Hidden()).ToList();
            return v;
        }

        public TableInfo Snapshot(Account viewer)
        {
            var turn = _turn >= 0 ? Seats[_turn] : null;
            var info = new TableInfo
            {
                Id = Id,
                HandNumber = HandNumber,
                Status = Status,
                Players = Seats.Select(s => s == null ? null : View(s, viewer)).ToList(),
                PublicCards = _board.ToList(),
                PotsDetails = PotDetails(),
                CurrentPlayerTurn = turn?.A.Id ?? (InHand ? -1 : 0),
                IdPlayersWaiting = Waiting.Select(a => a.Id).ToList(),
            };
            if (turn != null)
            {
                var o = Options(turn);
                info.MinimunBid = o.Call;
                info.MinimunRaise = o.MinRaise;
                info.MaximumBid = o.Max;
                info.PotBet = o.PotBet;
                info.HighestBet = _highest;
            }
            return info;
        }

        public void SendInfo(Account a) => SendTo(a, new ServerMsg(ServerMsgType.Info) { Info = Snapshot(a) });

        public TableSummary Summary()
        {
            var stats = _stats.ToList();
            return new TableSummary
            {
                Id = Id, Name = Name, Type = TableType.Ring, Currency = Currency, Variant = Variant, Limit = Limit,
                IsFast = IsFast, Blind = Blind, MaxPlayers = Seats.Length, PlayerCount = SeatedCount,
                TakeSeatMin = TakeSeatMin, TakeSeatMax = TakeSeatMax, TakeSeatDefault = TakeSeatDefault,
                Started = InHand, WaitingList = Waiting.Count,
                WaitingListName = Waiting.Count > 0 ? Waiting.Select(a => a.Username).ToList() : null,
                AveragePot = stats.Count > 0 ? (long)stats.Average(x => x.Pot) : 0,
                HandPerHour = stats.Count(x => x.Time > DateTime.UtcNow.AddHours(-1)),
                PlayerFlop = stats.Sum(x => x.Players) > 0 ? 100 * stats.Sum(x => x.SawFlop) / stats.Sum(x => x.Players) : 0,
            };
        }

        private ServerMsg Err(Error e) => GameServer.Err(e, Id);

        #endregion

        #region Requests

        /// <summary>JoinTable: watch the table; the private table wants its password once.</summary>
        public void Join(Account a, string password)
        {
            if (Password != null && !a.UnlockedTables.Contains(Id) && password != Password && FindSeat(a) == null)
            {
                // No IdTable: the client's Table has no Info yet and would drop the message.
                _srv.Send(a, new ServerMsg(ServerMsgType.PrivateTablePasswordResponse) { Value = 0, Value2 = Id, ErrorCode = Error.PasswordMismatch });
                return;
            }
            if (Password != null)
                a.UnlockedTables.Add(Id);
            Watchers.Add(a);
            SendInfo(a);
        }

        public void Leave(Account a)
        {
            var s = FindSeat(a);
            if (s != null && Tour == null)
                StandUp(s);
            SetWaiting(a, false);
            Watchers.Remove(a);
        }

        public void TakeSeat(Account a, int seat)
        {
            if (Tour != null || Closed)
            {
                SendTo(a, Err(Error.TakeSeatNotAvailable));
                return;
            }
            if (FindSeat(a) != null)
            {
                SendTo(a, Err(Error.JoinTableRejectedAlreadySit));
                return;
            }
            if (Password != null && !a.UnlockedTables.Contains(Id))
            {
                Join(a, null);
                return;
            }
            if (seat < 0)
                seat = Array.FindIndex(Seats, x => x == null);
            if (seat < 0 || seat >= Seats.Length)
            {
                SendTo(a, Err(seat < 0 ? Error.TakeSeatNotAvailable : Error.TakeSeatInvalidPosition));
                return;
            }
            if (Seats[seat] != null)
            {
                SendTo(a, Err(Error.TakeSeatAlreadyTaken));
                return;
            }
            if (Watchers.Add(a))
                SendInfo(a);
            var s = new Seat { A = a, P = new Player { Id = a.Id, Name = a.Username, Rank = (byte)seat, Avatar = a.Avatar, Status = PlayerStatus.Ready } };
            Seats[seat] = s;
            SetWaiting(a, false);
            Broadcast(new ServerMsg(ServerMsgType.PlayerTakeSeat) { IdPlayer = a.Id, Value = seat, PlayerData = View(s, null) }, false);
            AskBuyIn(s);
            _srv.TableChanged(this);
        }

        /// <summary>Only the player is asked: the others would see a pause waiting on him.</summary>
        private void AskBuyIn(Seat s) =>
            SendTo(s.A, new ServerMsg(ServerMsgType.AskPlayerRebuy) { Values = new List<long> { s.A.Id }, Value2 = 60 });

        /// <summary>BuyChips at a ring table: amount is added to the stack; 0 or -1 means no.</summary>
        public void BuyChips(Account a, long amount)
        {
            var s = FindSeat(a);
            if (s == null)
            {
                SendTo(a, Err(Error.InvalidParameters));
                return;
            }
            if (amount <= 0)
            {
                if (s.P.Money == 0)
                    StandUp(s);
                return;
            }
            if (InHand && s.InHand)
            {
                SendTo(a, Err(Error.BuyChipsWhilePlaying));
                return;
            }
            long total = s.P.Money + amount;
            var e = total < TakeSeatMin * BB ? Error.BuyChipsUnderMinimumBuyIn
                : total > TakeSeatMax * BB ? Error.BuyChipsOverMaximumBuyIn
                : amount > a.CashOf(Currency) ? Error.BuyChipsInsuficientFunds : Error.NoError;
            if (e != Error.NoError)
            {
                SendTo(a, Err(e));
                return;
            }
            AddChips(s, amount, TransactionLineType.BuyChips);
            TryStart();
        }

        private void AddChips(Seat s, long amount, TransactionLineType type)
        {
            _srv.Credit(s.A, Currency, -amount, type);
            s.P.Money += amount;
            Broadcast(Msg(ServerMsgType.PlayerBuyChips, s, s.P.Money), false);
            _srv.SendBalance(s.A, Currency);
        }

        public void ChangeStatus(Account a, PlayerStatus status)
        {
            var s = FindSeat(a);
            if (s == null)
                return;
            if (Tour != null)
            {
                // Tournament players stay dealt in until they bust; only "back" is taken.
                if (status == PlayerStatus.Ready && s.P.Status != PlayerStatus.Ready)
                    SetStatus(s, PlayerStatus.Ready);
                return;
            }
            switch (status)
            {
                case PlayerStatus.Ready:
                    s.LeaveAfterHand = false;
                    SetStatus(s, PlayerStatus.Ready);
                    TryStart();
                    break;
                case PlayerStatus.Sitout:
                case PlayerStatus.SitoutNextHand:
                case PlayerStatus.Cashier:
                    SetStatus(s, status == PlayerStatus.Cashier ? PlayerStatus.Sitout : status);
                    break;
                case PlayerStatus.LeftNextHand:
                    if (InHand && s.InHand)
                    {
                        s.LeaveAfterHand = true;
                        SetStatus(s, status);
                    }
                    else
                        StandUp(s);
                    break;
                case PlayerStatus.LeaveSeat:
                    StandUp(s);
                    break;
            }
        }

        private void SetStatus(Seat s, PlayerStatus status)
        {
            s.P.Status = status;
            Broadcast(Msg(ServerMsgType.PlayerStatus, s, (long)status), false);
        }

        /// <summary>Leaves the seat: folds a live hand, gives the stack back to the balance.</summary>
        public void StandUp(Seat s)
        {
            if (InHand && !_over && s.Live)
                FoldNow(s);
            if (Seats[s.P.Rank] != s)
                return;
            Seats[s.P.Rank] = null;
            var leave = Msg(ServerMsgType.PlayerLeave, s);
            Broadcast(leave, false);
            if (!Watchers.Contains(s.A))
                SendTo(s.A, leave);
            if (Tour == null)
            {
                if (s.P.Money > 0)
                    _srv.Credit(s.A, Currency, s.P.Money, TransactionLineType.SellChips);
                s.P.Money = 0;
                _srv.SendBalance(s.A, Currency);
            }
            CallWaiting();
            _srv.TableChanged(this);
        }

        public void SetWaiting(Account a, bool on)
        {
            if (on == Waiting.Contains(a) || (on && FindSeat(a) != null))
                return;
            if (on)
                Waiting.Add(a);
            else
                Waiting.Remove(a);
            SendWaiting(a, on ? 1 : 0, 0);
        }

        /// <summary>PlayerWaiting: Value 1 = added, 0 = removed; Value2 1 = a seat is free for him.</summary>
        private void SendWaiting(Account a, long value, long value2)
        {
            var m = new ServerMsg(ServerMsgType.PlayerWaiting) { IdPlayer = a.Id, Value = value, Value2 = value2, Text = string.Join(",", Waiting.Select(w => w.Username)) };
            Broadcast(m, false);
            if (!Watchers.Contains(a))
                SendTo(a, m);
            _srv.TableChanged(this);
        }

        private void CallWaiting()
        {
            if (Waiting.Count == 0 || SeatedCount >= Seats.Length)
                return;
            var first = Waiting[0];
            Waiting.RemoveAt(0);
            SendWaiting(first, 0, 1);
        }

        public void Chat(Account a, string text)
        {
            var s = FindSeat(a);
            if (s == null || string.IsNullOrWhiteSpace(text))
            {
                SendTo(a, Err(Error.ChatRejected));
                return;
            }
            if (text.Length > 200)
                text = text.Substring(0, 200);
            Broadcast(new ServerMsg(ServerMsgType.Chat) { IdPlayer = a.Id, Text = text, PlayerData = new Player { Id = a.Id, Name = a.Username, Rank = s.P.Rank } }, false);
        }

        public void SetRunItTwice(Account a, bool on)
        {
            var s = FindSeat(a);
            if (s == null)
                return;
            s.P.RunItTwice = on;
            Broadcast(Msg(ServerMsgType.PlayerSetRunItTwice, s, on ? 1 : 0), false);
        }

        public void SetAutoReload(Account a, AutoRebuyTrigger trigger, AutoRebuyAddChipsTo to)
        {
            var s = FindSeat(a);
            if (s != null)
            {
                s.ReloadTrigger = trigger;
                s.ReloadTo = to;
            }
        }

        /// <summary>Muck with Value2 = 1 after the result: shows the player's cards.</summary>
        public void ShowCards(Account a, long handNumber)
        {
            var s = _hand.FirstOrDefault(x => x.A == a);
            if (!_over || handNumber != HandNumber || s == null || s.Revealed || s.Cards.Count == 0)
                return;
            s.Revealed = true;
            Broadcast(new ServerMsg(ServerMsgType.RevealCard) { IdPlayer = a.Id, Cards = s.Cards.ToList() }, false);
        }

        public void Bid(Account a, long handNumber, long amount)
        {
            var s = FindSeat(a);
            if (InHand && !_over && s != null && _turn == s.P.Rank && handNumber == HandNumber)
                Act(s, amount, null);
        }

        #endregion

        #region Hand

        public void TryStart()
        {
            if (Closed || InHand || _startPending || (Tour != null && !Tour.CanDeal) || ReadyToPlay.Count() < 2)
                return;
            _startPending = true;
            _timer.Run(_srv.Options.HandStartDelayMs, StartHand);
        }

        private void StartHand()
        {
            _startPending = false;
            foreach (var s in Seats.Where(s => s?.P.Status == PlayerStatus.SitoutNextHand))
                SetStatus(s, PlayerStatus.Sitout);
            var players = ReadyToPlay.ToList();
            if (Closed || players.Count < 2)
                return;
            Tour?.BeforeHand(this);
            InHand = true;
            _over = false;
            HandNumber = _srv.NextHandNumber();
            Status = GameStatus.PreFlop;
            _hand = players;
            foreach (var s in Seats.Where(x => x != null))
            {
                s.InHand = players.Contains(s);
                s.Acted = s.Revealed = false;
                s.Cards.Clear();
                s.Up.Clear();
                s.StartStack = s.P.Money;
                s.P.HasFold = s.P.IsDealer = s.P.IsBigBlind = false;
                s.P.MoneyBid = s.P.MoneyBidTotal = 0;
            }
            var dealer = From(_dealer + 1).First();
            _dealer = dealer.P.Rank;
            dealer.P.IsDealer = true;
            _board.Clear();
            _pots.Clear();
            _sawFlop = 0;
            _deck = new Stack<Card>(Enumerable.Range(2, 13).SelectMany(n => Enum.GetValues<CardSuit>().Select(u => new Card(n, u)))
                .OrderBy(_ => _srv.Rnd.Next()));

            _record = new HandRecord { HandNumber = HandNumber, IdTable = Id, Players = new HashSet<int>(players.Select(s => s.A.Id)) };
            _record.Events.Add(Stamp(new ServerMsg(Tour != null ? ServerMsgType.InfoTournament : ServerMsgType.InfoTable)
                { Text = Tour != null ? Tour.S.Name : Name, Value3 = (long)Variant }));
            _record.Events.Add(Stamp(new ServerMsg(ServerMsgType.InfoCurrency) { Value = (long)Currency }));
            foreach (var s in Seats.Where(x => x != null))
                _record.Events.Add(Stamp(new ServerMsg(ServerMsgType.InfoPlayer) { IdPlayer = s.A.Id, PlayerData = View(s, null) }));

            Broadcast(new ServerMsg(ServerMsgType.HandStart) { Value = HandNumber, Value2 = players.Count, Values = new List<long> { dealer.A.Id, Seats.Length } });
            Broadcast(new ServerMsg(ServerMsgType.HandStartWithPlayers) { Values = players.Select(s => (long)s.A.Id).ToList() });
            Broadcast(new ServerMsg(ServerMsgType.HandStartPlayerBalances) { Values = players.Select(s => s.P.Money).ToList() });
            Broadcast(Msg(ServerMsgType.Dealer, dealer));
            Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)GameStatus.PreFlop });

            var order = From(_dealer + 1).ToList();
            var sb = players.Count == 2 ? dealer : order[0];
            var bb = players.Count == 2 ? order[0] : order[1];
            Post(sb, Blind, ServerMsgType.BidSmallBlind);
            Post(bb, BB, ServerMsgType.BidBigBlind);
            bb.P.IsBigBlind = true;
            _highest = Math.Max(BB, players.Max(s => s.P.MoneyBid));
            _lastRaise = BB;
            _raises = 1;

            int holeCards = Variant == VariantType.SevenStud ? 3 : VariantTypeUtil.NbCards(Variant);
            for (int i = 0; i < holeCards; i++)
                foreach (var s in order)
                    Deal(s, Variant == VariantType.SevenStud && i == 2);
            foreach (var s in order)
                SendTo(s.A, new ServerMsg(ServerMsgType.SendAllCardsToPlayer) { IdPlayer = s.A.Id, Cards = s.Cards.ToList() });

            NextTurn(players.Count == 2 ? dealer.P.Rank : bb.P.Rank + 1);
        }

        private void Post(Seat s, long amount, ServerMsgType type)
        {
            long put = Math.Min(amount, s.P.Money);
            s.P.Money -= put;
            s.P.MoneyBid += put;
            Broadcast(Msg(type, s, s.P.MoneyBid, s.P.Money));
        }

        /// <summary>The owner gets the card, the others (and the replay) a hidden one unless face up.</summary>
        private void Deal(Seat s, bool up)
        {
            var card = _deck.Pop();
            card.HandNumber = HandNumber;
            s.Cards.Add(card);
            s.Up.Add(up);
            var seen = new ServerMsg(ServerMsgType.SendCardHidden) { IdPlayer = s.A.Id, Cards = new List<Card> { up ? card : Hidden() } };
            var frame = GameServer.Frame(CustomMessageType.ServerMsg, new[] { Stamp(seen) });
            foreach (var w in Watchers.Where(w => w != s.A))
                w.Session?.SendText(frame);
            _record.Events.Add(seen);
            SendTo(s.A, new ServerMsg(ServerMsgType.SendCardHidden) { IdPlayer = s.A.Id, Cards = new List<Card> { card } });
        }

        /// <summary>
        /// Call = the street total that calls, MinRaise = the smallest total that raises (0 when no
        /// raise is possible), Max = the largest total allowed (0 likewise), PotBet = a pot-sized raise.
        /// </summary>
        private (long Call, long MinRaise, long Max, long PotBet) Options(Seat s)
        {
            long bet = s.P.MoneyBid, all = bet + s.P.Money;
            long call = Math.Min(_highest, all);
            long potBet = Math.Min(all, _highest + _hand.Sum(x => x.P.MoneyBidTotal + x.P.MoneyBid) + (_highest - bet));
            bool others = _hand.Any(x => x != s && x.CanBet);
            if (!others || all <= _highest || (Limit == LimitType.FixedLimit && _raises >= 4))
                return (call, 0, 0, potBet);
            long minRaise = _highest + (Limit == LimitType.FixedLimit ? BetSize() : Math.Max(_lastRaise, BB));
            long max = Math.Min(all, Limit == LimitType.NoLimit ? all : Limit == LimitType.PotLimit ? potBet : minRaise);
            return (call, Math.Min(minRaise, max), max, potBet);
        }

        /// <summary>Fixed limit: one big blind on the first two streets, two after.</summary>
        private long BetSize() => Status == GameStatus.PreFlop || Status == GameStatus.Flop ? BB : 2 * BB;

        private bool NeedsAction(Seat s) => s.CanBet && (s.P.MoneyBid < _highest || (!s.Acted && _hand.Count(x => x.CanBet) > 1));

        private void NextTurn(int fromRank)
        {
            var s = From(fromRank).FirstOrDefault(NeedsAction);
            if (s == null)
            {
                EndStreet();
                return;
            }
            _turn = s.P.Rank;
            var o = Options(s);
            int seconds = _srv.Options.ActionTimeoutMs / 1000;
            Broadcast(new ServerMsg(ServerMsgType.PlayerTurnChange)
            {
                IdPlayer = s.A.Id, Value = o.Call, Value2 = o.MinRaise, Value3 = o.Max,
                Values = new List<long> { s.P.Money, s.P.MoneyBid, seconds, o.PotBet, _highest },
            });
            _timer.Run(_srv.Options.ActionTimeoutMs, () => TimedOut(s));
        }

        private void TimedOut(Seat s)
        {
            if (!InHand || _over || _turn != s.P.Rank || Seats[s.P.Rank] != s)
                return;
            Act(s, s.P.MoneyBid >= _highest ? s.P.MoneyBid : -1, "timeout");
            if (Tour == null && Seats[s.P.Rank] == s)
                SetStatus(s, PlayerStatus.Sitout);
        }

        /// <summary>amount: -1 folds; below the minimum raise checks or calls; above, raises to it.</summary>
        private void Act(Seat s, long amount, string text)
        {
            _timer.Cancel();
            _turn = -1;
            s.Acted = true;
            if (amount < 0)
            {
                s.P.HasFold = true;
                Broadcast(new ServerMsg(ServerMsgType.Fold) { IdPlayer = s.A.Id, Text = text });
            }
            else
            {
                var o = Options(s);
                long bet = s.P.MoneyBid;
                long target = Math.Max(bet, o.MinRaise > 0 && amount >= o.MinRaise ? Math.Min(amount, o.Max) : o.Call);
                long add = target - bet;
                s.P.Money -= add;
                s.P.MoneyBid = target;
                var type = s.P.Money == 0 && add > 0 ? ServerMsgType.BidAllIn
                    : add == 0 ? ServerMsgType.BidCheck
                    : target <= _highest ? ServerMsgType.BidCall
                    : _highest == 0 ? ServerMsgType.BidBet : ServerMsgType.BidRaise;
                if (target > _highest)
                {
                    _lastRaise = Math.Max(_lastRaise, target - _highest);
                    _highest = target;
                    _raises++;
                    foreach (var other in _hand.Where(x => x != s))
                        other.Acted = false;
                }
                Broadcast(new ServerMsg(type) { IdPlayer = s.A.Id, Value = target, Value2 = s.P.Money, Text = text });
            }
            var live = _hand.Where(x => x.Live).ToList();
            if (live.Count == 1)
                WinByFold(live[0]);
            else
                NextTurn(s.P.Rank + 1);
        }

        /// <summary>A fold out of turn (the player leaves the seat during the hand).</summary>
        private void FoldNow(Seat s)
        {
            if (_turn == s.P.Rank)
            {
                Act(s, -1, null);
                return;
            }
            s.P.HasFold = true;
            Broadcast(new ServerMsg(ServerMsgType.Fold) { IdPlayer = s.A.Id });
            var live = _hand.Where(x => x.Live).ToList();
            if (live.Count == 1)
            {
                _timer.Cancel();
                WinByFold(live[0]);
            }
        }

        /// <summary>The part of the top bet nobody matched goes back to its owner.</summary>
        private void ReturnUncalled()
        {
            var top = _hand.OrderByDescending(s => s.P.MoneyBid).First();
            long second = _hand.Where(s => s != top).Max(s => s.P.MoneyBid);
            if (top.P.MoneyBid <= second)
                return;
            long back = top.P.MoneyBid - second;
            top.P.MoneyBid = second;
            top.P.Money += back;
            Broadcast(Msg(ServerMsgType.ReturnBackMoney, top, back, top.P.Money));
        }

        private void GatherBets()
        {
            ReturnUncalled();
            foreach (var s in _hand)
            {
                s.P.MoneyBidTotal += s.P.MoneyBid;
                s.P.MoneyBid = 0;
                s.Acted = false;
            }
            _pots = ComputePots();
            Broadcast(new ServerMsg(ServerMsgType.MoveToPot) { Pots = PotDetails() });
            _highest = 0;
            _lastRaise = BB;
            _raises = 0;
        }

        /// <summary>Main pot and side pots, one per all-in level of the players still in.</summary>
        private List<(long Amount, List<Seat> Eligible)> ComputePots()
        {
            var pots = new List<(long Amount, List<Seat> Eligible)>();
            long prev = 0;
            foreach (var level in _hand.Where(s => s.Live).Select(s => s.P.MoneyBidTotal).Distinct().OrderBy(x => x))
            {
                long amount = _hand.Sum(s => Math.Max(0, Math.Min(s.P.MoneyBidTotal, level) - prev));
                if (amount > 0)
                    pots.Add((amount, _hand.Where(s => s.Live && s.P.MoneyBidTotal >= level).ToList()));
                prev = level;
            }
            long rest = _hand.Sum(s => Math.Max(0, s.P.MoneyBidTotal - prev));
            if (rest > 0 && pots.Count > 0)
                pots[^1] = (pots[^1].Amount + rest, pots[^1].Eligible);
            return pots;
        }

        private List<PotDetail> PotDetails() => _pots.Select(p => new PotDetail { Amount = p.Amount }).ToList();

        private void EndStreet()
        {
            GatherBets();
            var next = NextStatus(Status);
            if (next == GameStatus.Showdown)
            {
                Status = next;
                Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)next });
                Reveal();
                Award(true);
                return;
            }
            if (_hand.Count(x => x.CanBet) <= 1)
                Reveal();
            Status = next;
            if (Variant == VariantType.SevenStud)
            {
                Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)next });
                foreach (var s in From(_dealer + 1).Where(x => x.Live))
                    Deal(s, next != GameStatus.River);
            }
            else
            {
                var cards = Enumerable.Range(0, next == GameStatus.Flop ? 3 : 1).Select(_ => _deck.Pop()).ToList();
                cards.ForEach(c => c.HandNumber = HandNumber);
                _board.AddRange(cards);
                Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)next, Cards = cards });
            }
            if (next == GameStatus.Flop)
                _sawFlop = _hand.Count(x => x.Live);
            if (_hand.Count(x => x.CanBet) <= 1)
                EndStreet();
            else
                NextTurn(_dealer + 1);
        }

        /// <summary>Seven stud streets as the client names them: 4th Flop, 5th Turn, 6th SeventhStreet, 7th River.</summary>
        private GameStatus NextStatus(GameStatus s)
        {
            switch (s)
            {
                case GameStatus.PreFlop: return GameStatus.Flop;
                case GameStatus.Flop: return GameStatus.Turn;
                case GameStatus.Turn: return Variant == VariantType.SevenStud ? GameStatus.SeventhStreet : GameStatus.River;
                case GameStatus.SeventhStreet: return GameStatus.River;
                default: return GameStatus.Showdown;
            }
        }

        private void Reveal()
        {
            foreach (var s in From(_dealer + 1).Where(x => x.Live && !x.Revealed))
            {
                s.Revealed = true;
                Broadcast(new ServerMsg(ServerMsgType.RevealCard) { IdPlayer = s.A.Id, Cards = s.Cards.ToList() });
            }
        }

        private void WinByFold(Seat winner)
        {
            GatherBets();
            Award(false);
            SendTo(winner.A, new ServerMsg(ServerMsgType.AskShowCard) { IdPlayer = winner.A.Id, Value = 5 });
        }

        public Hand Evaluate(Seat s)
        {
            var h = new Hand(Variant, false);
            h.PlayerCards.AddRange(s.Cards);
            if (Variant != VariantType.SevenStud)
                h.PublicCards.AddRange(_board);
            h.Analyse();
            return h;
        }

        /// <summary>Each pot to the best hand among its players (split on a tie, odd chip to the first from the dealer's left).</summary>
        private void Award(bool showdown)
        {
            var hands = _hand.Where(s => s.Live).ToDictionary(s => s, Evaluate);
            for (int i = 0; i < _pots.Count; i++)
            {
                var (amount, eligible) = _pots[i];
                var winners = eligible.Where(s => !showdown || !eligible.Any(o => hands[o].IsBetterThan(hands[s])))
                    .OrderBy(s => (s.P.Rank - _dealer - 1 + Seats.Length * 2) % Seats.Length).ToList();
                var result = new PotResult { IndexPot = i, Amount = amount, NbPlayer = eligible.Count };
                for (int w = 0; w < winners.Count; w++)
                {
                    var s = winners[w];
                    long win = amount / winners.Count + (w == 0 ? amount % winners.Count : 0);
                    s.P.Money += win;
                    result.Winners.Add(new PlayerHand
                    {
                        IdPlayer = s.A.Id, MoneyWin = win,
                        HandResult = showdown ? hands[s].Type : HandType.Hidden, Cards = showdown ? hands[s].Best : null,
                    });
                }
                Broadcast(new ServerMsg(ServerMsgType.PotResult) { Pot = result });
                var type = !showdown ? ServerMsgType.WinnerByFold : winners.Count > 1 ? ServerMsgType.WinnerSplit : ServerMsgType.WinnerByStrongestHand;
                foreach (var ph in result.Winners)
                    Broadcast(new ServerMsg(type) { IdPlayer = ph.IdPlayer, Value = ph.MoneyWin });
            }
            EndHand();
        }

        private void EndHand()
        {
            _over = true;
            _turn = -1;
            _srv.StoreHand(_record);
            _record = null;
            _stats.Enqueue((DateTime.UtcNow, _pots.Sum(p => p.Amount), _hand.Count, _sawFlop));
            while (_stats.Count > 50)
                _stats.Dequeue();
            if (Tour == null)
                foreach (var s in _hand)
                    _srv.AddPoints(s.A, Currency, 1);
            _timer.Run(_srv.Options.HandEndDelayMs, FinishHand);
        }

        private void FinishHand()
        {
            Broadcast(new ServerMsg(ServerMsgType.EndOfHand), false);
            Status = GameStatus.WaitingPlayers;
            Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)GameStatus.WaitingPlayers }, false);
            InHand = _over = false;
            foreach (var s in _hand)
            {
                s.InHand = s.Revealed = false;
                s.Cards.Clear();
                s.Up.Clear();
                s.P.HasFold = false;
                s.P.MoneyBid = s.P.MoneyBidTotal = 0;
            }
            _pots.Clear();
            _board.Clear();
            if (Tour != null)
            {
                Tour.AfterHand(this);
                return;
            }
            foreach (var s in Seats.Where(x => x != null).ToList())
            {
                if (s.LeaveAfterHand)
                    StandUp(s);
                else if (!AutoReload(s) && s.P.Money == 0)
                    AskBuyIn(s);
            }
            _srv.TableChanged(this);
            TryStart();
        }

        /// <summary>SetAutoReload: tops the stack up to the chosen level when it falls under the trigger.</summary>
        private bool AutoReload(Seat s)
        {
            long min = TakeSeatMin * BB, def = TakeSeatDefault * BB, max = TakeSeatMax * BB;
            var t = s.ReloadTrigger;
            bool low = t == AutoRebuyTrigger.OutOfChips ? s.P.Money == 0
                : t == AutoRebuyTrigger.UnderTableMin ? s.P.Money < min
                : t == AutoRebuyTrigger.UnderTableDefault ? s.P.Money < def
                : t == AutoRebuyTrigger.UnderTableMax && s.P.Money < max;
            long target = s.ReloadTo == AutoRebuyAddChipsTo.TableMaximum ? max : s.ReloadTo == AutoRebuyAddChipsTo.TableDefault ? def : min;
            long amount = Math.Min(target - s.P.Money, s.A.CashOf(Currency));
            if (!low || amount <= 0 || s.P.Money + amount < min)
                return false;
            AddChips(s, amount, TransactionLineType.BuyChipsReloadAuto);
            return true;
        }

        #endregion
    }

    /// <summary>
    /// A sit'n'go (starts when full) or a tournament (starts a while after MinPlayers registered),
    /// played on one table with tournament chips; busted players rebuy or are out.
    /// </summary>
    internal class Tournament
    {
        private readonly GameServer _srv;
        public readonly TournamentSummary S;
        private readonly TournamentSummary _template;
        public readonly List<Account> Players = new List<Account>();
        public readonly HashSet<Account> Viewers = new HashSet<Account>();
        private readonly Dictionary<int, PlayerInfo> _standings = new Dictionary<int, PlayerInfo>();
        private readonly HashSet<Seat> _rebuyPending = new HashSet<Seat>();
        private readonly Scheduler _timer;
        private GameTable _table;
        private long _pool;
        private DateTime _startAt, _started, _ended;

        public Tournament(GameServer srv, TournamentSummary s, TournamentSummary template)
        {
            _srv = srv;
            S = s;
            _template = template;
            _timer = new Scheduler(srv.Lock);
        }

        public bool CanDeal => _rebuyPending.Count == 0 && S.IsRunning();

        public void Stop() => _timer.Cancel();

        private static int SecondsTo(DateTime d) => d == default ? 0 : (int)(d - DateTime.UtcNow).TotalSeconds;

        private void Refresh()
        {
            S.NbPlayerRegistered = Players.Count;
            S.StartIn = SecondsTo(_started != default ? _started : _startAt);
            S.BlindIncreaseIn = S.IsRunning() ? SecondsTo(_started.AddMinutes(S.PeriodDuration * S.BlindLevel)) : 0;
            S.EndedSince = _ended != default ? -SecondsTo(_ended) : 0;
        }

        public TournamentSummary Summary(Account a)
        {
            Refresh();
            var t = Utility.Clone(S);
            t.ImRegistered = a != null && Players.Contains(a);
            return t;
        }

        public LiveLobbyTournament Live()
        {
            Refresh();
            return new LiveLobbyTournament
            {
                IdTournament = S.Id, Status = S.Status, Status2 = S.Status2, NbPlayersRegistered = Players.Count,
                NbPlayersActive = S.NbPlayersActive, StartIn = S.StartIn, BlindIncreaseIn = S.BlindIncreaseIn, EndedSince = S.EndedSince,
            };
        }

        public TournamentInformation Info() => new TournamentInformation
        {
            IdTournament = S.Id, NbPlayerRegistered = Players.Count, NbRebuyUsed = S.NbRebuyUsed,
            Players = _standings.Values.ToList(), Prizes = Payouts().Select(x => new PayoutStructure { Amount = x }).ToList(),
        };

        /// <summary>The entry fees (house fee aside) shared by the first one, two or three places.</summary>
        private List<long> Payouts()
        {
            long pool = Math.Max(_pool, S.PrizeGuaranteed);
            int[] shares = Players.Count <= 3 ? new[] { 100 } : Players.Count <= 6 ? new[] { 65, 35 } : new[] { 50, 30, 20 };
            var list = shares.Select(x => pool * x / 100).ToList();
            list[0] += pool - list.Sum();
            return list;
        }

        /// <summary>MTTView: the viewer gets the summary, the standings and the live status, then the updates.</summary>
        public void View(Account a, bool on)
        {
            if (!on)
            {
                Viewers.Remove(a);
                return;
            }
            Viewers.Add(a);
            _srv.Send(a, CustomMessageType.TournamentSummary, Summary(a));
            _srv.Send(a, CustomMessageType.TournamentInformation, Info());
            _srv.Send(a, CustomMessageType.LiveLobbyTournament, Live());
        }

        public void Register(Account a, bool on)
        {
            Error e;
            long cost = S.EntryFeeWithHouseFee;
            if (on)
                e = Players.Contains(a) ? Error.InvalidParameters
                    : S.Status2 != TournamentStatus2.RegistrationOpen ? Error.TournamentRegistrationClose
                    : Players.Count >= S.MaxPlayers ? Error.TournamentRegistrationFull
                    : a.CashOf(S.Currency) < cost ? Error.TournamentRegistrationNotEnoughFund : Error.NoError;
            else
                e = !Players.Contains(a) ? Error.InvalidParameters
                    : S.Status2 != TournamentStatus2.RegistrationOpen ? Error.TournamentRegistrationCannotUnregister : Error.NoError;
            if (e != Error.NoError)
            {
                // No IdTournament: the client drops tournament errors it has no lobby for.
                var err = GameServer.Err(e);
                err.Value2 = S.Id;
                _srv.Send(a, err);
                return;
            }
            _srv.Credit(a, S.Currency, on ? -cost : cost, on ? TransactionLineType.TournamentEntryFee : TransactionLineType.TournamentEntryFeeRefund);
            _pool += on ? S.EntryFee : -S.EntryFee;
            if (on)
            {
                Players.Add(a);
                _standings[a.Id] = new PlayerInfo { IdPlayer = a.Id, Name = a.Username, NbChips = S.TournamentStartupChips };
            }
            else
            {
                Players.Remove(a);
                _standings.Remove(a.Id);
                if (!Viewers.Contains(a))
                    _srv.Send(a, CustomMessageType.TournamentInformation, Info());
            }
            _srv.SendBalance(a, S.Currency);
            if (Players.Count >= S.MaxPlayers)
            {
                Start();
                return;
            }
            if (S.Type == TableType.Tournament && Players.Count >= S.MinPlayers && _startAt == default)
            {
                _startAt = S.DateStarting = DateTime.UtcNow.AddMilliseconds(_srv.Options.TournamentStartDelayMs);
                _timer.Run(_srv.Options.TournamentStartDelayMs, Start);
            }
            else if (Players.Count < S.MinPlayers && _startAt != default)
            {
                _startAt = S.DateStarting = default;
                _timer.Cancel();
            }
            _srv.TournamentChanged(this);
        }

        private void Start()
        {
            _timer.Cancel();
            if (S.Status2 != TournamentStatus2.RegistrationOpen || Players.Count < Math.Max(2, S.MinPlayers))
                return;
            S.Status = TournamentStatus.Running;
            S.Status2 = TournamentStatus2.RunningRegistrationClosed;
            _started = S.DateStarting = DateTime.UtcNow;
            S.NbPlayersActive = Players.Count;
            S.BlindLevel = 1;
            S.Blind = S.BlindStart;
            _table = _srv.AddTournamentTable(this);
            var order = Players.OrderBy(_ => _srv.Rnd.Next()).ToList();
            for (int i = 0; i < order.Count; i++)
            {
                var a = order[i];
                _table.Seats[i] = new Seat { A = a, P = new Player { Id = a.Id, Name = a.Username, Rank = (byte)i, Avatar = a.Avatar, Money = S.TournamentStartupChips, Status = PlayerStatus.Ready } };
                _table.Watchers.Add(a);
                _standings[a.Id].IdTable = _table.Id;
            }
            var to = Players.Union(Viewers).ToList();
            var start = new ServerMsg(ServerMsgType.GameStart) { IdTournament = S.Id, Value = Players.Count, Value2 = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            to.ForEach(r => _srv.Send(r, start));
            foreach (var p in Players)
            {
                var assigned = new ServerMsg(ServerMsgType.MTTTableAssigned) { IdTournament = S.Id, IdPlayer = p.Id, Value = _table.Id };
                to.ForEach(r => _srv.Send(r, assigned));
            }
            Players.ForEach(_table.SendInfo);
            _srv.TournamentChanged(this);
            _table.TryStart();
        }

        /// <summary>The blinds double every PeriodDuration minutes, from the next hand on.</summary>
        public void BeforeHand(GameTable t)
        {
            int level = 1 + (int)((DateTime.UtcNow - _started).TotalMinutes / Math.Max(1, S.PeriodDuration));
            if (level == S.BlindLevel)
                return;
            S.BlindLevel = (byte)level;
            S.Blind = S.BlindStart << Math.Min(level - 1, 20);
            t.Blind = S.Blind;
            t.Broadcast(new ServerMsg(ServerMsgType.BlindLevel) { Value = level, Value2 = S.Blind }, false);
        }

        public void AfterHand(GameTable t)
        {
            var declined = new List<Seat>();
            foreach (var s in t.Seats.Where(x => x != null))
            {
                _standings[s.A.Id].NbChips = s.P.Money;
                if (s.P.Money > 0)
                    continue;
                if (S.ReBuyNbLimit <= s.P.NbRebuy || S.BlindLevel > S.ReBuyPeriod)
                    declined.Add(s);
                else if (!s.A.AutoRebuy || !BuyRebuy(s, 1))
                    _rebuyPending.Add(s);
            }
            if (_rebuyPending.Count > 0)
            {
                t.Broadcast(new ServerMsg(ServerMsgType.AskPlayerRebuy) { Values = _rebuyPending.Select(s => (long)s.A.Id).ToList(), Value2 = _srv.Options.RebuyWaitMs / 1000 }, false);
                _timer.Run(_srv.Options.RebuyWaitMs, () =>
                {
                    var late = _rebuyPending.ToList();
                    _rebuyPending.Clear();
                    Resolved(late);
                });
            }
            Eliminate(declined);
        }

        /// <summary>BuyChips at the tournament table: Value2 packs of chips (1, or 2 with double rebuy); 0 or -1 declines.</summary>
        public void Rebuy(Account a, long packs)
        {
            var s = _table?.FindSeat(a);
            if (s == null || !_rebuyPending.Contains(s))
            {
                _srv.Send(a, GameServer.Err(Error.RebuyRejectedMaxLimitAllowed, _table?.Id ?? 0));
                return;
            }
            if (packs > 0 && !BuyRebuy(s, S.DoubleRebuy ? (int)Math.Min(packs, 2) : 1))
            {
                _srv.Send(a, GameServer.Err(Error.BuyChipsInsuficientFunds, _table.Id));
                return;
            }
            _rebuyPending.Remove(s);
            Resolved(packs > 0 ? new List<Seat>() : new List<Seat> { s });
        }

        private void Resolved(List<Seat> declined)
        {
            foreach (var s in declined)
                _table.Broadcast(new ServerMsg(ServerMsgType.PlayerDoNotRebuy) { IdPlayer = s.A.Id }, false);
            if (_rebuyPending.Count == 0)
                _timer.Cancel();
            Eliminate(declined);
        }

        private bool BuyRebuy(Seat s, int packs)
        {
            long cost = packs * S.RebuyFeeWithHouseFee;
            if (s.A.CashOf(S.Currency) < cost)
                return false;
            _srv.Credit(s.A, S.Currency, -cost, TransactionLineType.TournamentRebuy);
            _pool += packs * S.EntryFee;
            s.P.Money += packs * S.TournamentStartupChips;
            s.P.NbRebuy++;
            S.NbRebuyUsed += packs;
            _standings[s.A.Id].NbChips = s.P.Money;
            _table.Broadcast(new ServerMsg(ServerMsgType.PlayerBuyChips) { IdPlayer = s.A.Id, Value = s.P.Money, Value2 = 1 }, false);
            _srv.SendBalance(s.A, S.Currency);
            return true;
        }

        /// <summary>Busted players leave in the order of their stacks at the hand start; the last one wins.</summary>
        private void Eliminate(List<Seat> busted)
        {
            int alive = _table.Seats.Count(s => s != null && (s.P.Money > 0 || _rebuyPending.Contains(s)));
            int place = alive;
            foreach (var s in busted.OrderByDescending(x => x.StartStack))
                Finish(s, ++place);
            S.NbPlayersActive = alive;
            if (alive <= 1 && _rebuyPending.Count == 0)
            {
                var winner = _table.Seats.FirstOrDefault(s => s != null);
                if (winner != null)
                    Finish(winner, 1);
                S.Status = TournamentStatus.Completed;
                S.Status2 = TournamentStatus2.Completed;
                _ended = DateTime.UtcNow;
                _srv.TournamentChanged(this);
                _srv.RemoveTable(_table);
                _srv.AddTournament(_template);
                return;
            }
            _srv.TournamentChanged(this);
            _table.TryStart();
        }

        private void Finish(Seat s, int place)
        {
            var payouts = Payouts();
            long prize = place <= payouts.Count ? payouts[place - 1] : 0;
            var st = _standings[s.A.Id];
            st.PositionEnded = place;
            st.EndingPrice = prize;
            st.NbChips = s.P.Money;
            _table.Broadcast(new ServerMsg(ServerMsgType.TournamentEndResult) { IdPlayer = s.A.Id, Value = place, Value2 = prize }, false);
            if (prize > 0)
            {
                _srv.Credit(s.A, S.Currency, prize, TransactionLineType.TournamentWinner);
                _srv.SendBalance(s.A, S.Currency);
            }
            if (place > 1)
            {
                st.IdTable = 0;
                _table.StandUp(s);
            }
        }
    }
}
