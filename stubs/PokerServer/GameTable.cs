using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PokerGameServer;
using PokerGameServer.Models;

namespace PokerServer
{
    /// <summary>One delayed action at a time, run under the server lock; Run or Cancel drops the pending one.</summary>
    internal class Scheduler
    {
        private readonly object _lock;
        private Timer _timer;
        private int _gen;

        public Scheduler(object serverLock) => _lock = serverLock;

        public void Run(int ms, Action action)
        {
            Cancel();
            int gen = _gen;
            _timer = new Timer(_ =>
            {
                lock (_lock)
                {
                    if (gen == _gen)
                        GameServer.Safely(action);
                }
            }, null, Math.Max(0, ms), Timeout.Infinite);
        }

        public void Cancel()
        {
            _gen++;
            _timer?.Dispose();
        }
    }

    /// <summary>A seat: the Player the clients see, plus the cards and hand state only the server knows.</summary>
    internal class Seat
    {
        public Account A;
        public Player P;
        public readonly List<Card> Cards = new List<Card>();
        public readonly List<bool> Up = new List<bool>();
        public bool InHand, Acted, Revealed, LeaveAfterHand;
        public long StartStack;

        public bool Live => InHand && !P.HasFold;
        public bool CanBet => Live && P.Money > 0;
    }

    /// <summary>
    /// A table and its hands. What a player puts in during a street is P.MoneyBid (the street total,
    /// as the client sends and reads bids), what he put in on earlier streets P.MoneyBidTotal.
    /// </summary>
    internal class GameTable
    {
        public const int TakeSeatMin = 20, TakeSeatMax = 100, TakeSeatDefault = 50;

        private readonly GameServer _srv;
        private readonly Scheduler _timer;
        public readonly int Id;
        public readonly Seat[] Seats;
        public string Name, Password;
        public Currency Currency;
        public TableType Type = TableType.Ring;
        public VariantType Variant;
        public LimitType Limit;
        public bool IsFast, Closed;
        public long Blind;
        public Tournament Tour;
        public readonly HashSet<Account> Watchers = new HashSet<Account>();
        public readonly List<Account> Waiting = new List<Account>();

        public long HandNumber;
        public GameStatus Status = GameStatus.WaitingPlayers;
        /// <summary>From the hand start to the end of the pause after its result (_over).</summary>
        public bool InHand;
        private bool _over, _startPending;
        private List<Seat> _hand = new List<Seat>();
        private readonly List<Card> _board = new List<Card>();
        private List<(long Amount, List<Seat> Eligible)> _pots = new List<(long, List<Seat>)>();
        private Stack<Card> _deck;
        private int _dealer = -1, _turn = -1, _raises;
        private long _highest, _lastRaise;
        private HandRecord _record;

        public GameTable(GameServer srv, int id, int seats)
        {
            _srv = srv;
            Id = id;
            Seats = new Seat[seats];
            _timer = new Scheduler(srv.Lock);
        }

        private long BB => Blind * 2;
        public int SeatedCount => Seats.Count(s => s != null);
        public Seat FindSeat(Account a) => Seats.FirstOrDefault(s => s != null && s.A == a);
        private IEnumerable<Seat> ReadyToPlay => Seats.Where(s => s != null && s.P.Status == PlayerStatus.Ready && s.P.Money > 0);
        private int Distance(int from, int rank) => ((rank - from) % Seats.Length + Seats.Length) % Seats.Length;
        /// <summary>The hand's players in seat order from seat index start, wrapping round.</summary>
        private IEnumerable<Seat> From(int start) => _hand.OrderBy(s => Distance(start, s.P.Rank));

        public void Stop() => _timer.Cancel();

        // Messages

        private ServerMsg Stamp(ServerMsg m)
        {
            m.IdTable = Id;
            m.IdTournament = Tour?.S.Id ?? 0;
            return m;
        }

        /// <summary>To everyone watching (the seated included), and into the replay of the hand.</summary>
        public void Broadcast(ServerMsg m, bool record = true, Account except = null)
        {
            var frame = GameServer.Frame(CustomMessageType.ServerMsg, new[] { Stamp(m) });
            foreach (var w in Watchers.Where(w => w != except))
                w.Session?.SendText(frame);
            if (record)
                _record?.Events.Add(m);
        }

        /// <summary>Broadcast that also reaches a player who does not watch the table.</summary>
        public void Tell(Account a, ServerMsg m)
        {
            Broadcast(m, false);
            if (!Watchers.Contains(a))
                SendTo(a, m);
        }

        public void SendTo(Account a, ServerMsg m) => _srv.Send(a, Stamp(m));

        private static ServerMsg Msg(ServerMsgType type, Seat s, long value = 0, long value2 = 0) => new ServerMsg(type, s.A.Id, value, value2);

        private bool Refuse(Account a, Error e)
        {
            if (e != Error.NoError)
                SendTo(a, GameServer.Err(e, Id));
            return e != Error.NoError;
        }

        private Card Hidden() => new Card { IsHidden = true, HandNumber = HandNumber };

        /// <summary>The player as viewer sees him: the face-down cards of others hidden until shown.</summary>
        public Player View(Seat s, Account viewer)
        {
            var p = s.P;
            return new Player
            {
                Id = p.Id, Name = p.Name, Rank = p.Rank, Avatar = p.Avatar, Money = p.Money, MoneyBid = p.MoneyBid,
                MoneyBidTotal = p.MoneyBidTotal, HasFold = p.HasFold, Status = p.Status, IsDealer = p.IsDealer,
                IsBigBlind = p.IsBigBlind, RunItTwice = p.RunItTwice, NbRebuy = p.NbRebuy, NbAddOn = p.NbAddOn,
                Cards = s.Live && s.Cards.Count > 0 ? s.Cards.Select((c, i) => viewer == s.A || s.Revealed || s.Up[i] ? c : Hidden()).ToList() : null,
            };
        }

        public void SendInfo(Account viewer)
        {
            var turn = _turn >= 0 ? Seats[_turn] : null;
            var o = turn != null ? Options(turn) : default;
            SendTo(viewer, new ServerMsg(ServerMsgType.Info)
            {
                Info = new TableInfo
                {
                    Id = Id, HandNumber = HandNumber, Status = Status, PublicCards = _board.ToList(), PotsDetails = PotDetails(),
                    Players = Seats.Select(s => s == null ? null : View(s, viewer)).ToList(),
                    CurrentPlayerTurn = turn?.A.Id ?? (InHand ? -1 : 0), IdPlayersWaiting = Waiting.Select(a => a.Id).ToList(),
                    MinimunBid = o.Call, MinimunRaise = o.MinRaise, MaximumBid = o.Max, PotBet = o.PotBet, HighestBet = turn != null ? _highest : 0,
                    BreakEndIn = Tour?.BreakEndIn ?? 0,
                },
            });
        }

        public TableSummary Summary() => new TableSummary
        {
            Id = Id, Name = Name, Type = Type, Currency = Currency, Variant = Variant, Limit = Limit, IsFast = IsFast,
            Blind = Blind, MaxPlayers = Seats.Length, PlayerCount = SeatedCount, Started = InHand,
            TakeSeatMin = TakeSeatMin, TakeSeatMax = TakeSeatMax, TakeSeatDefault = TakeSeatDefault,
            WaitingList = Waiting.Count, WaitingListName = Waiting.Count > 0 ? Waiting.Select(a => a.Username).ToList() : null,
        };

        // Requests

        /// <summary>JoinTable: watch the table; the private table wants its password once (Error PasswordMismatch, Value2 = the table).</summary>
        public void Join(Account a, string password)
        {
            if (Password != null && !a.UnlockedTables.Contains(Id) && password != Password && FindSeat(a) == null)
            {
                // No IdTable: the client's Table has no Info yet and would drop the message; the lobby asks for the password.
                var err = GameServer.Err(Error.PasswordMismatch);
                err.Value2 = Id;
                _srv.Send(a, err);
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

        /// <summary>TakeSeat: Value2 = the seat index, a negative one takes the first free seat.</summary>
        public void TakeSeat(Account a, int seat)
        {
            if (Password != null && !a.UnlockedTables.Contains(Id))
            {
                Join(a, null);
                return;
            }
            if (seat < 0)
                seat = Array.FindIndex(Seats, x => x == null);
            if (Refuse(a, Tour != null || Closed || seat < 0 ? Error.TakeSeatNotAvailable : FindSeat(a) != null ? Error.JoinTableRejectedAlreadySit
                    : seat >= Seats.Length ? Error.TakeSeatInvalidPosition : Seats[seat] != null ? Error.TakeSeatAlreadyTaken : Error.NoError))
                return;
            if (Watchers.Add(a))
                SendInfo(a);
            var s = Seats[seat] = new Seat { A = a, P = new Player { Id = a.Id, Name = a.Username, Rank = (byte)seat, Avatar = a.Avatar, Status = PlayerStatus.Ready } };
            SetWaiting(a, false);
            Broadcast(new ServerMsg(ServerMsgType.PlayerTakeSeat) { IdPlayer = a.Id, Value = seat, PlayerData = View(s, null) }, false);
            AskBuyIn(s);
            _srv.TableChanged(this);
        }

        /// <summary>Only the player is asked: the others would see a pause waiting on him.</summary>
        private void AskBuyIn(Seat s) => SendTo(s.A, new ServerMsg(ServerMsgType.AskPlayerRebuy) { Values = new List<long> { s.A.Id }, Value2 = 60 });

        /// <summary>BuyChips at a ring table: Value2 is added to the stack; 0 or -1 means no (and leaves an empty seat).</summary>
        public void BuyChips(Account a, long amount)
        {
            if (Tour != null)
            {
                Tour.Rebuy(a, amount);
                return;
            }
            var s = FindSeat(a);
            if (s != null && amount <= 0)
            {
                if (s.P.Money == 0)
                    StandUp(s);
                return;
            }
            long total = (s?.P.Money ?? 0) + amount;
            if (Refuse(a, s == null ? Error.InvalidParameters : InHand && s.InHand ? Error.BuyChipsWhilePlaying
                    : total < TakeSeatMin * BB ? Error.BuyChipsUnderMinimumBuyIn : total > TakeSeatMax * BB ? Error.BuyChipsOverMaximumBuyIn
                    : amount > a.CashOf(Currency) ? Error.BuyChipsInsuficientFunds : Error.NoError))
                return;
            _srv.Credit(a, Currency, -amount, TransactionLineType.BuyChips);
            s.P.Money = total;
            Broadcast(Msg(ServerMsgType.PlayerBuyChips, s, total), false);
            _srv.SendBalance(a, Currency);
            TryStart();
        }

        /// <summary>
        /// Status only decides who is dealt the next hand; tournament players stay dealt in until they bust.
        /// LookingForTable stands up and sends the TableSummary of the fullest other table of the currency with a free seat.
        /// </summary>
        public void ChangeStatus(Account a, PlayerStatus status)
        {
            var s = FindSeat(a);
            if (s == null || (Tour != null && status != PlayerStatus.Ready))
                return;
            if (status == PlayerStatus.LeaveSeat || status == PlayerStatus.LookingForTable || (status == PlayerStatus.LeftNextHand && !(InHand && s.InHand)))
            {
                StandUp(s);
                var other = status != PlayerStatus.LookingForTable ? null : _srv.Tables.Values
                    .Where(t => t != this && t.Tour == null && t.Password == null && t.Currency == Currency && t.SeatedCount < t.Seats.Length)
                    .OrderByDescending(t => t.SeatedCount).FirstOrDefault();
                if (other != null)
                    _srv.Send(a, CustomMessageType.TableSummary, other.Summary());
                return;
            }
            s.LeaveAfterHand = status == PlayerStatus.LeftNextHand;
            SetStatus(s, status == PlayerStatus.Cashier ? PlayerStatus.Sitout : status);
            TryStart();
        }

        private void SetStatus(Seat s, PlayerStatus status)
        {
            s.P.Status = status;
            Broadcast(Msg(ServerMsgType.PlayerStatus, s, (long)status), false);
        }

        /// <summary>Leaves the seat: folds a live hand, gives a ring stack back to the balance.</summary>
        public void StandUp(Seat s)
        {
            if (InHand && !_over && s.Live)
                Act(s, -1, null);
            if (Seats[s.P.Rank] != s)
                return;
            Seats[s.P.Rank] = null;
            Tell(s.A, Msg(ServerMsgType.PlayerLeave, s));
            if (Tour == null)
            {
                _srv.Credit(s.A, Currency, s.P.Money, TransactionLineType.SellChips);
                s.P.Money = 0;
                _srv.SendBalance(s.A, Currency);
            }
            if (Waiting.Count > 0)
            {
                // The first on the waiting list is told a seat is free (PlayerWaiting Value2 = 1).
                var first = Waiting[0];
                Waiting.RemoveAt(0);
                SendWaiting(first, 0, 1);
            }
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

        /// <summary>PlayerWaiting: Value 1 = added, 0 = removed; Text = the names waiting.</summary>
        private void SendWaiting(Account a, long value, long seatFree)
        {
            Tell(a, new ServerMsg(ServerMsgType.PlayerWaiting) { IdPlayer = a.Id, Value = value, Value2 = seatFree, Text = string.Join(",", Waiting.Select(w => w.Username)) });
            _srv.TableChanged(this);
        }

        /// <summary>Chat from a seated player, to the table; PlayerData carries the name ucChatMsg shows.</summary>
        public void Chat(Account a, string text)
        {
            var s = FindSeat(a);
            if (Refuse(a, s == null || string.IsNullOrWhiteSpace(text) ? Error.ChatRejected : Error.NoError))
                return;
            text = text.Length > 200 ? text.Substring(0, 200) : text;
            Broadcast(new ServerMsg(ServerMsgType.Chat) { IdPlayer = a.Id, Text = text, PlayerData = new Player { Id = a.Id, Name = a.Username, Rank = s.P.Rank } }, false);
        }

        /// <summary>Accepted and echoed; the stand-in deals the board once.</summary>
        public void SetRunItTwice(Account a, bool on)
        {
            var s = FindSeat(a);
            if (s == null)
                return;
            s.P.RunItTwice = on;
            Broadcast(Msg(ServerMsgType.PlayerSetRunItTwice, s, on ? 1 : 0), false);
        }

        /// <summary>Muck with Value2 = 1 after the result: shows the player's cards.</summary>
        public void ShowCards(Account a, long handNumber, bool show)
        {
            var s = _hand.FirstOrDefault(x => x.A == a);
            if (!show || !_over || handNumber != HandNumber || s == null || s.Revealed || s.Cards.Count == 0)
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

        // The hand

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
            if (Closed || players.Count < 2 || (Tour != null && Tour.Break(this)))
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
                s.Acted = s.Revealed = s.P.HasFold = s.P.IsDealer = s.P.IsBigBlind = false;
                s.Cards.Clear();
                s.Up.Clear();
                s.StartStack = s.P.Money;
                s.P.MoneyBid = s.P.MoneyBidTotal = 0;
            }
            var dealer = From(_dealer + 1).First();
            _dealer = dealer.P.Rank;
            dealer.P.IsDealer = true;
            _board.Clear();
            _pots.Clear();
            _deck = new Stack<Card>(Enumerable.Range(2, 13).SelectMany(n => Enum.GetValues<CardSuit>().Select(u => new Card(n, u) { HandNumber = HandNumber }))
                .OrderBy(_ => _srv.Rnd.Next()));

            // The replay starts with what a spectator knew before the hand (WinTable.ReplayMoveToNextAction).
            _record = new HandRecord { HandNumber = HandNumber, IdTable = Id, Players = new HashSet<int>(players.Select(s => s.A.Id)) };
            _record.Events.Add(Stamp(new ServerMsg(Tour != null ? ServerMsgType.InfoTournament : ServerMsgType.InfoTable) { Text = Tour?.S.Name ?? Name, Value3 = (long)Variant }));
            _record.Events.Add(Stamp(new ServerMsg(ServerMsgType.InfoCurrency) { Value = (long)Currency }));
            _record.Events.AddRange(Seats.Where(x => x != null).Select(s => Stamp(new ServerMsg(ServerMsgType.InfoPlayer) { IdPlayer = s.A.Id, PlayerData = View(s, null) })));

            Broadcast(new ServerMsg(ServerMsgType.HandStart) { Value = HandNumber, Value2 = players.Count, Values = new List<long> { dealer.A.Id, Seats.Length } });
            Broadcast(new ServerMsg(ServerMsgType.HandStartWithPlayers) { Values = players.Select(s => (long)s.A.Id).ToList() });
            Broadcast(new ServerMsg(ServerMsgType.HandStartPlayerBalances) { Values = players.Select(s => s.P.Money).ToList() });
            Broadcast(Msg(ServerMsgType.Dealer, dealer));
            Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)GameStatus.PreFlop });

            // Heads-up the dealer posts the small blind and acts first before the flop.
            var order = From(_dealer + 1).ToList();
            var sb = players.Count == 2 ? dealer : order[0];
            var bb = players.Count == 2 ? order[0] : order[1];
            Post(sb, Blind, ServerMsgType.BidSmallBlind);
            Post(bb, BB, ServerMsgType.BidBigBlind);
            bb.P.IsBigBlind = true;
            _highest = Math.Max(BB, players.Max(s => s.P.MoneyBid));
            _lastRaise = BB;
            _raises = 1;

            // Seven stud: two cards down and one up; the others one card at a time round the table.
            int holeCards = Variant == VariantType.SevenStud ? 3 : VariantTypeUtil.NbCards(Variant);
            for (int i = 0; i < holeCards; i++)
                order.ForEach(s => Deal(s, Variant == VariantType.SevenStud && i == 2));
            foreach (var s in order)
            {
                var own = new ServerMsg(ServerMsgType.SendAllCardsToPlayer) { IdPlayer = s.A.Id, Cards = s.Cards.ToList() };
                SendTo(s.A, own);
                _record.Own[s.A.Id] = (_record.Events.Count, own);
            }
            NextTurn(players.Count == 2 ? dealer.P.Rank : bb.P.Rank + 1);
        }

        private void Post(Seat s, long amount, ServerMsgType type)
        {
            long put = Math.Min(amount, s.P.Money);
            s.P.Money -= put;
            s.P.MoneyBid += put;
            Broadcast(Msg(type, s, s.P.MoneyBid, s.P.Money));
        }

        /// <summary>SendCardHidden: the owner gets the card, the others (and the replay) a hidden one unless it is face up.</summary>
        private void Deal(Seat s, bool up)
        {
            var card = _deck.Pop();
            s.Cards.Add(card);
            s.Up.Add(up);
            var seen = new ServerMsg(ServerMsgType.SendCardHidden) { IdPlayer = s.A.Id, Cards = new List<Card> { up ? card : Hidden() } };
            Broadcast(seen, true, s.A);
            SendTo(s.A, new ServerMsg(ServerMsgType.SendCardHidden) { IdPlayer = s.A.Id, Cards = new List<Card> { card } });
        }

        /// <summary>
        /// Call = the street total that checks or calls; MinRaise = the smallest total that raises, Max =
        /// the largest one (both 0 when no raise is possible); PotBet = a pot-sized raise.
        /// </summary>
        private (long Call, long MinRaise, long Max, long PotBet) Options(Seat s)
        {
            long bet = s.P.MoneyBid, all = bet + s.P.Money;
            long call = Math.Min(_highest, all);
            long potBet = Math.Min(all, _highest + _hand.Sum(x => x.P.MoneyBidTotal + x.P.MoneyBid) + (_highest - bet));
            if (!_hand.Any(x => x != s && x.CanBet) || all <= _highest || (Limit == LimitType.FixedLimit && _raises >= 4))
                return (call, 0, 0, potBet);
            // Fixed limit: one big blind a bet on the first two streets, two after.
            long step = Limit != LimitType.FixedLimit ? Math.Max(_lastRaise, BB) : Status == GameStatus.PreFlop || Status == GameStatus.Flop ? BB : 2 * BB;
            long max = Math.Min(all, Limit == LimitType.NoLimit ? all : Limit == LimitType.PotLimit ? potBet : _highest + step);
            return (call, Math.Min(_highest + step, max), max, potBet);
        }

        private bool NeedsAction(Seat s) => s.CanBet && (s.P.MoneyBid < _highest || (!s.Acted && _hand.Count(x => x.CanBet) > 1));

        /// <summary>PlayerTurnChange: Value/Value2/Value3 = Options, Values = stack, bet, seconds to act, pot bet, highest bet, seconds to act (ucPlayer reads [5]).</summary>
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
            long seconds = _srv.Options.ActionTimeoutMs / 1000;
            Broadcast(new ServerMsg(ServerMsgType.PlayerTurnChange)
            {
                IdPlayer = s.A.Id, Value = o.Call, Value2 = o.MinRaise, Value3 = o.Max,
                Values = new List<long> { s.P.Money, s.P.MoneyBid, seconds, o.PotBet, _highest, seconds },
            });
            _timer.Run(_srv.Options.ActionTimeoutMs, () =>
            {
                // Checks if it is free, folds otherwise; at a ring table the player then sits out.
                Act(s, s.P.MoneyBid >= _highest ? s.P.MoneyBid : -1, "timeout");
                if (Tour == null && Seats[s.P.Rank] == s)
                    SetStatus(s, PlayerStatus.Sitout);
            });
        }

        /// <summary>
        /// Bid: -1 folds; an amount below the minimum raise checks or calls; above it raises to it (at
        /// most Max). A fold out of turn comes from a player leaving his seat.
        /// </summary>
        private void Act(Seat s, long amount, string text)
        {
            bool turn = _turn == s.P.Rank;
            if (turn)
            {
                _timer.Cancel();
                _turn = -1;
            }
            s.Acted = true;
            if (amount < 0)
            {
                s.P.HasFold = true;
                Broadcast(new ServerMsg(ServerMsgType.Fold) { IdPlayer = s.A.Id, Text = text });
            }
            else
            {
                var o = Options(s);
                long target = Math.Max(s.P.MoneyBid, o.MinRaise > 0 && amount >= o.MinRaise ? Math.Min(amount, o.Max) : o.Call);
                long add = target - s.P.MoneyBid;
                s.P.Money -= add;
                s.P.MoneyBid = target;
                var type = s.P.Money == 0 && add > 0 ? ServerMsgType.BidAllIn : add == 0 ? ServerMsgType.BidCheck
                    : target <= _highest ? ServerMsgType.BidCall : _highest == 0 ? ServerMsgType.BidBet : ServerMsgType.BidRaise;
                if (target > _highest)
                {
                    _lastRaise = Math.Max(_lastRaise, target - _highest);
                    _highest = target;
                    _raises++;
                    _hand.Where(x => x != s).ToList().ForEach(x => x.Acted = false);
                }
                Broadcast(new ServerMsg(type) { IdPlayer = s.A.Id, Value = target, Value2 = s.P.Money, Text = text });
            }
            var live = _hand.Where(x => x.Live).ToList();
            if (live.Count == 1)
                WinByFold(live[0]);
            else if (turn)
                NextTurn(s.P.Rank + 1);
        }

        /// <summary>The part of the top bet nobody matched goes back (ReturnBackMoney), the bets to the pots (MoveToPot).</summary>
        private void GatherBets()
        {
            var top = _hand.OrderByDescending(s => s.P.MoneyBid).First();
            long back = top.P.MoneyBid - _hand.Where(s => s != top).Max(s => s.P.MoneyBid);
            if (back > 0)
            {
                top.P.MoneyBid -= back;
                top.P.Money += back;
                Broadcast(Msg(ServerMsgType.ReturnBackMoney, top, back, top.P.Money));
            }
            foreach (var s in _hand)
            {
                s.P.MoneyBidTotal += s.P.MoneyBid;
                s.P.MoneyBid = 0;
                s.Acted = false;
            }
            // A main pot and a side pot per all-in level of the players still in.
            _pots = new List<(long, List<Seat>)>();
            long prev = 0;
            foreach (var level in _hand.Where(s => s.Live).Select(s => s.P.MoneyBidTotal).Distinct().OrderBy(x => x))
            {
                long amount = _hand.Sum(s => Math.Max(0, Math.Min(s.P.MoneyBidTotal, level) - prev));
                if (amount > 0)
                    _pots.Add((amount, _hand.Where(s => s.Live && s.P.MoneyBidTotal >= level).ToList()));
                prev = level;
            }
            long rest = _hand.Sum(s => Math.Max(0, s.P.MoneyBidTotal - prev));
            if (rest > 0 && _pots.Count > 0)
                _pots[^1] = (_pots[^1].Amount + rest, _pots[^1].Eligible);
            Broadcast(new ServerMsg(ServerMsgType.MoveToPot) { Pots = PotDetails() });
            _highest = _raises = 0;
            _lastRaise = BB;
        }

        private List<PotDetail> PotDetails() => _pots.Select(p => new PotDetail { Amount = p.Amount }).ToList();

        /// <summary>Next street (GameStatusChanged with the new board cards), dealt out without betting once at most one player can bet.</summary>
        private void EndStreet()
        {
            GatherBets();
            // Seven stud streets as the client names them: 4th Flop, 5th Turn, 6th SeventhStreet, 7th River.
            var next = Status == GameStatus.PreFlop ? GameStatus.Flop : Status == GameStatus.Flop ? GameStatus.Turn
                : Status == GameStatus.Turn ? (Variant == VariantType.SevenStud ? GameStatus.SeventhStreet : GameStatus.River)
                : Status == GameStatus.SeventhStreet ? GameStatus.River : GameStatus.Showdown;
            if (next == GameStatus.Showdown || _hand.Count(x => x.CanBet) <= 1)
                Reveal();
            Status = next;
            if (next == GameStatus.Showdown || Variant == VariantType.SevenStud)
                Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)next });
            if (next == GameStatus.Showdown)
            {
                Award(true);
                return;
            }
            if (Variant == VariantType.SevenStud)
                From(_dealer + 1).Where(x => x.Live).ToList().ForEach(s => Deal(s, next != GameStatus.River));
            else
            {
                var cards = Enumerable.Range(0, next == GameStatus.Flop ? 3 : 1).Select(_ => _deck.Pop()).ToList();
                _board.AddRange(cards);
                Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)next, Cards = cards });
            }
            if (_hand.Count(x => x.CanBet) <= 1)
                EndStreet();
            else
                NextTurn(_dealer + 1);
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
            _timer.Cancel();
            _turn = -1;
            GatherBets();
            Award(false);
            // The muck box stays up max(5, Value) seconds; the pause on the result (HandEndDelayMs) is longer, so "Show" counts.
            SendTo(winner.A, new ServerMsg(ServerMsgType.AskShowCard) { IdPlayer = winner.A.Id, Value = 5 });
        }

        private Hand Evaluate(Seat s)
        {
            var h = new Hand(Variant, false);
            h.PlayerCards.AddRange(s.Cards);
            if (Variant != VariantType.SevenStud)
                h.PublicCards.AddRange(_board);
            h.Analyse();
            return h;
        }

        /// <summary>PotResult per pot: the best hands among its players (split on a tie, the odd chip to the first from the dealer's left).</summary>
        private void Award(bool showdown)
        {
            var hands = _hand.Where(s => s.Live).ToDictionary(s => s, Evaluate);
            for (int i = 0; i < _pots.Count; i++)
            {
                var (amount, eligible) = _pots[i];
                var winners = eligible.Where(s => !showdown || !eligible.Any(o => hands[o].IsBetterThan(hands[s])))
                    .OrderBy(s => Distance(_dealer + 1, s.P.Rank)).ToList();
                var result = new PotResult { IndexPot = i, Amount = amount, NbPlayer = eligible.Count };
                foreach (var s in winners)
                {
                    long win = amount / winners.Count + (s == winners[0] ? amount % winners.Count : 0);
                    s.P.Money += win;
                    result.Winners.Add(new PlayerHand { IdPlayer = s.A.Id, MoneyWin = win, HandResult = showdown ? hands[s].Type : HandType.Hidden, Cards = showdown ? hands[s].Best : null });
                }
                Broadcast(new ServerMsg(ServerMsgType.PotResult) { Pot = result });
                var type = !showdown ? ServerMsgType.WinnerByFold : winners.Count > 1 ? ServerMsgType.WinnerSplit : ServerMsgType.WinnerByStrongestHand;
                result.Winners.ForEach(w => Broadcast(new ServerMsg(type) { IdPlayer = w.IdPlayer, Value = w.MoneyWin }));
            }
            _over = true;
            _turn = -1;
            _srv.StoreHand(_record);
            _record = null;
            if (Tour == null)
                _hand.ForEach(s => _srv.AddPoints(s.A, Currency, 1));
            _timer.Run(_srv.Options.HandEndDelayMs, FinishHand);
        }

        /// <summary>After the pause on the result: EndOfHand, leaves, buy-in requests, tournament eliminations, next hand.</summary>
        private void FinishHand()
        {
            Broadcast(new ServerMsg(ServerMsgType.EndOfHand), false);
            Status = GameStatus.WaitingPlayers;
            Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)Status }, false);
            InHand = _over = false;
            foreach (var s in _hand)
            {
                s.InHand = s.Revealed = s.P.HasFold = false;
                s.Cards.Clear();
                s.Up.Clear();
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
                else if (s.P.Money == 0)
                    AskBuyIn(s);
            }
            _srv.TableChanged(this);
            TryStart();
        }
    }

    /// <summary>
    /// A sit'n'go (starts when full) or a tournament (starts a while after MinPlayers registered),
    /// played on one table with tournament chips; a busted player rebuys, re-enters during the late
    /// registration, or is out. A tournament with an add-on breaks every BreakEveryMs and offers it.
    /// </summary>
    internal class Tournament
    {
        private readonly GameServer _srv;
        private readonly TournamentSummary _template;
        private readonly Scheduler _timer, _lateTimer;
        public readonly TournamentSummary S;
        public readonly List<Account> Players = new List<Account>();
        public readonly HashSet<Account> Viewers = new HashSet<Account>();
        private readonly Dictionary<int, PlayerInfo> _standings = new Dictionary<int, PlayerInfo>();
        private readonly HashSet<Seat> _rebuyPending = new HashSet<Seat>();
        /// <summary>Busted during the late registration, best first: placed when it closes.</summary>
        private readonly List<Seat> _lateBusted = new List<Seat>();
        private readonly Dictionary<int, int> _reEntries = new Dictionary<int, int>();
        private readonly HashSet<Account> _dealAgreed = new HashSet<Account>();
        private readonly HashSet<Account> _addOns = new HashSet<Account>();
        private bool _dealAsked, _dealRefused;
        private GameTable _table;
        private long _pool;
        private DateTime _startAt, _started, _ended, _lateUntil, _nextBreak, _breakUntil;

        public Tournament(GameServer srv, TournamentSummary s, TournamentSummary template)
        {
            _srv = srv;
            S = s;
            _template = template;
            _timer = new Scheduler(srv.Lock);
            _lateTimer = new Scheduler(srv.Lock);
        }

        public bool CanDeal => _rebuyPending.Count == 0 && S.IsRunning() && _breakUntil == default;
        /// <summary>Seconds left of the break, 0 when none (TableInfo and LiveLobbyTournament BreakEndIn).</summary>
        public int BreakEndIn => _breakUntil == default ? 0 : Math.Max(1, SecondsTo(_breakUntil));
        private bool LateOpen => S.Status2 == TournamentStatus2.RunningWithLateRegistration;

        public void Stop()
        {
            _timer.Cancel();
            _lateTimer.Cancel();
        }

        private static int SecondsTo(DateTime d) => d == default ? 0 : (int)(d - DateTime.UtcNow).TotalSeconds;

        public TournamentSummary Summary(Account a)
        {
            S.NbPlayerRegistered = Players.Count;
            S.StartIn = SecondsTo(_started != default ? _started : _startAt);
            S.BlindIncreaseIn = S.IsRunning() ? SecondsTo(_started.AddMinutes(S.PeriodDuration * S.BlindLevel)) : 0;
            S.EndedSince = -SecondsTo(_ended);
            S.RegistrationEndIn = LateOpen ? SecondsTo(_lateUntil) : 0;
            S.IsInBreak = _breakUntil != default;
            S.BreakIn = S.HasAddOn && S.IsRunning() && !S.IsInBreak ? SecondsTo(_nextBreak) : 0;
            var t = Utility.Clone(S);
            t.ImRegistered = a != null && Players.Contains(a);
            return t;
        }

        public LiveLobbyTournament Live()
        {
            var s = Summary(null);
            return new LiveLobbyTournament
            {
                IdTournament = s.Id, Status = s.Status, Status2 = s.Status2, NbPlayersRegistered = s.NbPlayerRegistered,
                NbPlayersActive = s.NbPlayersActive, StartIn = s.StartIn, BlindIncreaseIn = s.BlindIncreaseIn, EndedSince = s.EndedSince,
                BreakIn = s.BreakIn, BreakEndIn = BreakEndIn,
            };
        }

        public TournamentInformation Info() => new TournamentInformation
        {
            IdTournament = S.Id, NbPlayerRegistered = Players.Count, NbRebuyUsed = S.NbRebuyUsed, NbAddonUsed = S.NbAddonUsed,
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

        /// <summary>MTTView: the summary, standings and live status, then the updates until the view is closed.</summary>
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

        /// <summary>
        /// MTTRegister: Value2 = 1 registers (pays the entry and house fees), 0 unregisters (refunded) before the start.
        /// During the late registration a new player, or a busted one re-entering, is seated at once.
        /// </summary>
        public void Register(Account a, bool on)
        {
            long cost = S.EntryFeeWithHouseFee;
            bool reEntry = on && LateOpen && S.OptionReEntry && Players.Contains(a) && _table.FindSeat(a) == null;
            var e = on == Players.Contains(a) && !reEntry ? Error.InvalidParameters
                : !on ? (S.Status2 != TournamentStatus2.RegistrationOpen ? Error.TournamentRegistrationCannotUnregister : Error.NoError)
                : S.Status2 != TournamentStatus2.RegistrationOpen && !LateOpen ? Error.TournamentRegistrationClose
                : Players.Count >= S.MaxPlayers && !reEntry ? Error.TournamentRegistrationFull
                : a.CashOf(S.Currency) < cost ? Error.TournamentRegistrationNotEnoughFund : Error.NoError;
            if (e != Error.NoError)
            {
                // No IdTournament: the client drops tournament errors for a tournament it holds no lobby of.
                var err = GameServer.Err(e);
                err.Value2 = S.Id;
                _srv.Send(a, err);
                return;
            }
            _srv.Credit(a, S.Currency, on ? -cost : cost, on ? TransactionLineType.TournamentEntryFee : TransactionLineType.TournamentEntryFeeRefund);
            _pool += on ? S.EntryFee : -S.EntryFee;
            if (LateOpen)
            {
                LateEntry(a, reEntry);
                return;
            }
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

        /// <summary>A late registration or a re-entry: a free seat with the startup chips, the lobby updates, then MTTTableAssigned and the table's Info to him.</summary>
        private void LateEntry(Account a, bool reEntry)
        {
            if (reEntry)
                _reEntries[a.Id] = _reEntries.GetValueOrDefault(a.Id) + 1;
            else
                Players.Add(a);
            _lateBusted.RemoveAll(x => x.A == a);
            int rank = Array.IndexOf(_table.Seats, null);
            var s = Sit(a, rank);
            _table.Broadcast(new ServerMsg(ServerMsgType.PlayerTakeSeat) { IdPlayer = a.Id, Value = rank, PlayerData = _table.View(s, null) }, false, a);
            S.NbPlayersActive++;
            _srv.TournamentChanged(this);
            _srv.Send(a, new ServerMsg(ServerMsgType.MTTTableAssigned) { IdTournament = S.Id, IdPlayer = a.Id, Value = _table.Id });
            _table.SendInfo(a);
            _srv.SendBalance(a, S.Currency);
            _table.TryStart();
        }

        private Seat Sit(Account a, int rank)
        {
            _table.Watchers.Add(a);
            _standings[a.Id] = new PlayerInfo { IdPlayer = a.Id, Name = a.Username, NbChips = S.TournamentStartupChips, IdTable = _table.Id };
            return _table.Seats[rank] = new Seat { A = a, P = new Player { Id = a.Id, Name = a.Username, Rank = (byte)rank, Avatar = a.Avatar, Money = S.TournamentStartupChips, Status = PlayerStatus.Ready } };
        }

        /// <summary>
        /// GameStart, the lobby updates (running, with the seats), then MTTTableAssigned (Value = the table) for each player and
        /// the table's Info to the players: the tournament lobby opens the table only once it knows the tournament runs.
        /// With a late registration the tournament runs with it (RunningWithLateRegistration) for its minutes.
        /// </summary>
        private void Start()
        {
            _timer.Cancel();
            if (S.Status2 != TournamentStatus2.RegistrationOpen || Players.Count < Math.Max(2, S.MinPlayers))
                return;
            S.Status = TournamentStatus.Running;
            S.Status2 = S.LateRegistrationDuration > 0 ? TournamentStatus2.RunningWithLateRegistration : TournamentStatus2.RunningRegistrationClosed;
            _started = S.DateStarting = DateTime.UtcNow;
            _nextBreak = _started.AddMilliseconds(_srv.Options.BreakEveryMs);
            S.NbPlayersActive = Players.Count;
            S.BlindLevel = 1;
            S.Blind = S.BlindStart;
            _table = _srv.AddTournamentTable(this);
            var order = Players.OrderBy(_ => _srv.Rnd.Next()).ToList();
            for (int i = 0; i < order.Count; i++)
                Sit(order[i], i);
            if (LateOpen)
            {
                _lateUntil = _started.AddMinutes(S.LateRegistrationDuration);
                _lateTimer.Run(S.LateRegistrationDuration * 60_000, CloseRegistration);
            }
            var to = Players.Union(Viewers).ToList();
            var start = new ServerMsg(ServerMsgType.GameStart) { IdTournament = S.Id, Value = Players.Count, Value2 = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            to.ForEach(r => _srv.Send(r, start));
            _srv.TournamentChanged(this);
            foreach (var p in Players)
            {
                var assigned = new ServerMsg(ServerMsgType.MTTTableAssigned) { IdTournament = S.Id, IdPlayer = p.Id, Value = _table.Id };
                to.ForEach(r => _srv.Send(r, assigned));
            }
            Players.ForEach(_table.SendInfo);
            _table.TryStart();
        }

        /// <summary>The blinds double every PeriodDuration minutes, from the next hand on (BlindLevel: Value = level, Value2 = small blind).</summary>
        public void BeforeHand(GameTable t)
        {
            int level = 1 + (int)((DateTime.UtcNow - _started).TotalMinutes / Math.Max(1, S.PeriodDuration));
            if (level == S.BlindLevel)
                return;
            S.BlindLevel = (byte)level;
            t.Blind = S.Blind = S.BlindStart << Math.Min(level - 1, 20);
            t.Broadcast(new ServerMsg(ServerMsgType.BlindLevel) { Value = level, Value2 = S.Blind }, false);
        }

        /// <summary>
        /// Before a hand, once a break is due in a tournament with an add-on: the lobby updates (BreakEndIn), GamePause (Value3 = the
        /// seconds left) to the table, then AskPlayerAddOn to each player with chips; the hands resume after BreakMs.
        /// </summary>
        public bool Break(GameTable t)
        {
            if (!S.HasAddOn || DateTime.UtcNow < _nextBreak)
                return false;
            _breakUntil = DateTime.UtcNow.AddMilliseconds(_srv.Options.BreakMs);
            _addOns.Clear();
            _srv.TournamentChanged(this);
            t.Broadcast(new ServerMsg(ServerMsgType.GamePause) { Value3 = BreakEndIn }, false);
            foreach (var s in t.Seats.Where(x => x != null && x.P.Money > 0))
                t.SendTo(s.A, new ServerMsg(ServerMsgType.AskPlayerAddOn) { IdPlayer = s.A.Id });
            _timer.Run(_srv.Options.BreakMs, () =>
            {
                _breakUntil = default;
                _nextBreak = DateTime.UtcNow.AddMilliseconds(_srv.Options.BreakEveryMs);
                _srv.TournamentChanged(this);
                t.TryStart();
            });
            return true;
        }

        /// <summary>Busted players may rebuy (AskPlayerRebuy, Values = their ids) while rebuys last; the others are out.</summary>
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

        /// <summary>
        /// BuyChips at the tournament table: Value2 = packs of chips (1, or 2 with double rebuy); 0 or -1 declines. During a break
        /// it is the add-on (ucGamePause sends 1): once a break, for a player with chips, the startup chips for the rebuy fee.
        /// </summary>
        public void Rebuy(Account a, long packs)
        {
            var s = _table?.FindSeat(a);
            bool addOn = _breakUntil != default;
            var e = s == null || (addOn ? packs <= 0 || s.P.Money == 0 : !_rebuyPending.Contains(s)) ? Error.RebuyRejectedMaxLimitAllowed
                : addOn && _addOns.Contains(a) ? Error.AddOnRejectedAlreadyTookThisBreak
                : packs > 0 && !BuyRebuy(s, addOn || !S.DoubleRebuy ? 1 : (int)Math.Min(packs, 2), addOn) ? Error.BuyChipsInsuficientFunds : Error.NoError;
            if (e != Error.NoError)
            {
                _srv.Send(a, GameServer.Err(e, _table?.Id ?? 0));
                return;
            }
            if (addOn)
            {
                _addOns.Add(a);
                _srv.TournamentChanged(this);
                return;
            }
            _rebuyPending.Remove(s);
            Resolved(packs > 0 ? new List<Seat>() : new List<Seat> { s });
        }

        private void Resolved(List<Seat> declined)
        {
            declined.ForEach(s => _table.Broadcast(new ServerMsg(ServerMsgType.PlayerDoNotRebuy) { IdPlayer = s.A.Id }, false));
            if (_rebuyPending.Count == 0)
                _timer.Cancel();
            Eliminate(declined);
        }

        /// <summary>A rebuy or an add-on: PlayerBuyChips, Value = the new stack, Value2 = 1 a rebuy, 2 an add-on (ucDealer).</summary>
        private bool BuyRebuy(Seat s, int packs, bool addOn = false)
        {
            long cost = packs * S.RebuyFeeWithHouseFee;
            if (s.A.CashOf(S.Currency) < cost)
                return false;
            _srv.Credit(s.A, S.Currency, -cost, addOn ? TransactionLineType.TournamentAddon : TransactionLineType.TournamentRebuy);
            _pool += packs * S.EntryFee;
            _standings[s.A.Id].NbChips = s.P.Money += packs * S.TournamentStartupChips;
            if (addOn)
            {
                s.P.NbAddOn++;
                S.NbAddonUsed++;
            }
            else
            {
                s.P.NbRebuy++;
                S.NbRebuyUsed += packs;
            }
            _table.Broadcast(new ServerMsg(ServerMsgType.PlayerBuyChips) { IdPlayer = s.A.Id, Value = s.P.Money, Value2 = addOn ? 2 : 1 }, false);
            _srv.SendBalance(s.A, S.Currency);
            return true;
        }

        /// <summary>The late registration ends: those busted during it are placed now between hands, else at the hand's end.</summary>
        private void CloseRegistration()
        {
            S.Status2 = TournamentStatus2.RunningRegistrationClosed;
            if (_table.InHand || _rebuyPending.Count > 0)
                _srv.TournamentChanged(this);
            else
                Eliminate(new List<Seat>());
        }

        /// <summary>
        /// Busted players are placed by their stacks at the hand start, below those still in. During the late registration
        /// they leave the table, are offered a re-entry (AskPlayerReEntry: Value = re-entries used) and are placed once it
        /// closes. The last one left wins when nobody can enter any more.
        /// </summary>
        private void Eliminate(List<Seat> busted)
        {
            busted = busted.OrderByDescending(x => x.StartStack).ToList();
            if (LateOpen)
            {
                foreach (var s in busted.Where(_ => S.OptionReEntry))
                    _srv.Send(s.A, new ServerMsg(ServerMsgType.AskPlayerReEntry) { IdTournament = S.Id, IdPlayer = s.A.Id, Value = _reEntries.GetValueOrDefault(s.A.Id) });
                busted.ForEach(_table.StandUp);
                _lateBusted.InsertRange(0, busted);
                busted.Clear();
            }
            else
            {
                busted.AddRange(_lateBusted);
                _lateBusted.Clear();
            }
            int alive = _table.Seats.Count(s => s != null && (s.P.Money > 0 || _rebuyPending.Contains(s)));
            int place = alive;
            foreach (var s in busted)
                Finish(s, ++place);
            S.NbPlayersActive = alive;
            if (alive > 1 && _rebuyPending.Count == 0 && !LateOpen && Deal())
                return;
            if (alive > 1 || _rebuyPending.Count > 0 || LateOpen)
            {
                _srv.TournamentChanged(this);
                _table.TryStart();
                return;
            }
            var winner = _table.Seats.FirstOrDefault(s => s != null);
            if (winner != null)
                Finish(winner, 1);
            Complete();
        }

        /// <summary>SetMakeDeal: Value 1 agrees, 0 refuses (no deal in this tournament); the deal is made between hands.</summary>
        public void MakeDeal(Account a, bool agree)
        {
            if (!_dealAsked || _dealRefused || !S.IsRunning() || _table.FindSeat(a) == null)
                return;
            _dealRefused = !agree;
            _dealAgreed.Add(a);
            if (!_table.InHand && _rebuyPending.Count == 0)
                Deal();
        }

        /// <summary>
        /// Between hands, with two left and nobody to come: AskMakeDeal (IdTournament) to both, once. Once all still in agreed, the
        /// payouts of the places still open are shared equally (the odd chips to the biggest stack), places by chip count.
        /// </summary>
        private bool Deal()
        {
            var left = _table.Seats.Where(s => s != null).OrderByDescending(s => s.P.Money).ToList();
            if (!_dealAsked && left.Count == 2)
            {
                _dealAsked = true;
                left.ForEach(s => _srv.Send(s.A, new ServerMsg(ServerMsgType.AskMakeDeal) { IdTournament = S.Id }));
            }
            if (!_dealAsked || _dealRefused || !left.All(s => _dealAgreed.Contains(s.A)))
                return false;
            long shared = Payouts().Take(left.Count).Sum();
            for (int i = 0; i < left.Count; i++)
                Finish(left[i], i + 1, shared / left.Count + (i == 0 ? shared % left.Count : 0));
            Complete();
            return true;
        }

        /// <summary>The tournament is over: lobbies told, its table closed, a fresh one opens.</summary>
        private void Complete()
        {
            Stop();
            S.Status = TournamentStatus.Completed;
            S.Status2 = TournamentStatus2.Completed;
            _ended = DateTime.UtcNow;
            _srv.TournamentChanged(this);
            _srv.RemoveTable(_table);
            _srv.AddTournament(_template);
        }

        /// <summary>TournamentEndResult: Value = place, Value2 = prize (credited: the place's payout or the deal's share); a loser leaves the table.</summary>
        private void Finish(Seat s, int place, long? deal = null)
        {
            var payouts = Payouts();
            long prize = deal ?? (place <= payouts.Count ? payouts[place - 1] : 0);
            var st = _standings[s.A.Id];
            st.PositionEnded = place;
            st.EndingPrice = prize;
            st.NbChips = s.P.Money;
            _table.Tell(s.A, new ServerMsg(ServerMsgType.TournamentEndResult) { IdPlayer = s.A.Id, Value = place, Value2 = prize });
            _srv.Credit(s.A, S.Currency, prize, TransactionLineType.TournamentWinner);
            _srv.SendBalance(s.A, S.Currency);
            if (place > 1)
            {
                st.IdTable = 0;
                _table.StandUp(s);
            }
        }
    }
}
