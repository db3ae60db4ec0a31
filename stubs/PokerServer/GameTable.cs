using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PokerGameServer;
using PokerGameServer.Models;

namespace PokerServer
{
    /// <summary>
    /// One delayed action at a time, run under the server lock; Run or Cancel drops the pending
    /// one.
    /// </summary>
    internal class Scheduler
    {
        private readonly object _lock;
        private Timer _timer;
        private int _generation;

        public Scheduler(object serverLock) => _lock = serverLock;

        public void Run(int ms, Action action)
        {
            Cancel();
            int generation = _generation;
            _timer = new Timer(_ =>
            {
                lock (_lock)
                {
                    if (generation == _generation)
                        GameServer.Safely(action);
                }
            }, null, Math.Max(0, ms), Timeout.Infinite);
        }

        public void Cancel()
        {
            _generation++;
            _timer?.Dispose();
        }
    }

    /// <summary>
    /// A seat: the Player the clients see, plus the cards and hand state only the server knows.
    /// </summary>
    internal class Seat
    {
        public Account Account;
        public Player Player;
        public readonly List<Card> Cards = new List<Card>();
        public readonly List<bool> FaceUp = new List<bool>();
        public bool InHand, Acted, Revealed, LeaveAfterHand, SitOutNextBb;
        public long StartStack;

        public bool Live => InHand && !Player.HasFold;
        public bool CanBet => Live && Player.Money > 0;
    }

    /// <summary>
    /// A table and its hands. What a player puts in during a street is Player.MoneyBid (the
    /// street total, as the client sends and reads bids), what he put in on earlier streets
    /// Player.MoneyBidTotal.
    /// </summary>
    internal class GameTable
    {
        #region Members

        public const int TakeSeatMin = 20, TakeSeatMax = 100, TakeSeatDefault = 50;

        private readonly GameServer _server;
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
        private int _dealer = -1, _turn = -1, _raises, _dealerLook;
        private long _highest, _lastRaise;
        private HandRecord _record;
        /// <summary>
        /// Run it twice: the rest of the board dealt twice (null otherwise); each pot is shared
        /// between the two boards.
        /// </summary>
        private List<Card> _run1, _run2;

        #endregion

        public GameTable(GameServer server, int id, int seats)
        {
            _server = server;
            Id = id;
            Seats = new Seat[seats];
            _timer = new Scheduler(server.Lock);
        }

        private long BB => Blind * 2;
        /// <summary>
        /// Ring tables take tips for the dealer, table chips off the tipper's stack.
        /// </summary>
        public bool CanTip => Tour == null;
        private long StripPrice => 5 * BB;
        private long ReplacePrice => 10 * BB;
        public int SeatedCount => Seats.Count(seat => seat != null);
        public Seat FindSeat(Account account) =>
            Seats.FirstOrDefault(seat => seat != null && seat.Account == account);
        private IEnumerable<Seat> ReadyToPlay => Seats.Where(seat =>
            seat != null && seat.Player.Status == PlayerStatus.Ready && seat.Player.Money > 0);
        private int Distance(int from, int rank) =>
            ((rank - from) % Seats.Length + Seats.Length) % Seats.Length;
        /// <summary>
        /// The hand's players in seat order from seat index start, wrapping round.
        /// </summary>
        private IEnumerable<Seat> From(int start) =>
            _hand.OrderBy(seat => Distance(start, seat.Player.Rank));

        public void Stop() => _timer.Cancel();

        #region Messages

        private ServerMsg Stamp(ServerMsg msg)
        {
            msg.IdTable = Id;
            msg.IdTournament = Tour?.Summary.Id ?? 0;
            return msg;
        }

        /// <summary>
        /// To everyone watching (the seated included), and into the replay of the hand.
        /// </summary>
        public void Broadcast(ServerMsg msg, bool record = true, Account except = null)
        {
            string frame = GameServer.Frame(CustomMessageType.ServerMsg, new[] { Stamp(msg) });
            foreach (Account watcher in Watchers.Where(watcher => watcher != except))
                watcher.Session?.SendText(frame);
            if (record)
                _record?.Events.Add(msg);
        }

        /// <summary>Broadcast that also reaches a player who does not watch the table.</summary>
        public void Tell(Account account, ServerMsg msg)
        {
            Broadcast(msg, false);
            if (!Watchers.Contains(account))
                SendTo(account, msg);
        }

        public void SendTo(Account account, ServerMsg msg) => _server.Send(account, Stamp(msg));

        private static ServerMsg Msg(ServerMsgType type, Seat seat, long value = 0, long value2 = 0) =>
            new ServerMsg(type, seat.Account.Id, value, value2);

        private bool Refuse(Account account, Error error)
        {
            if (error != Error.NoError)
                SendTo(account, GameServer.Err(error, Id));
            return error != Error.NoError;
        }

        private Card Hidden() => new Card { IsHidden = true, HandNumber = HandNumber };

        /// <summary>
        /// The player as viewer sees him: the face-down cards of others hidden until shown.
        /// </summary>
        public Player View(Seat seat, Account viewer)
        {
            Player player = seat.Player;
            return new Player
            {
                Id = player.Id, Name = player.Name, Rank = player.Rank, Avatar = player.Avatar,
                Money = player.Money, MoneyBid = player.MoneyBid, MoneyBidTotal = player.MoneyBidTotal,
                HasFold = player.HasFold, Status = player.Status, IsDealer = player.IsDealer,
                IsBigBlind = player.IsBigBlind, RunItTwice = player.RunItTwice,
                NbRebuy = player.NbRebuy, NbAddOn = player.NbAddOn,
                Cards = seat.Live && seat.Cards.Count > 0
                    ? seat.Cards.Select((card, i) =>
                        viewer == seat.Account || seat.Revealed || seat.FaceUp[i] ? card : Hidden())
                        .ToList()
                    : null,
            };
        }

        public void SendInfo(Account viewer)
        {
            Seat turn = _turn >= 0 ? Seats[_turn] : null;
            (long Call, long MinRaise, long Max, long PotBet) options =
                turn != null ? Options(turn) : default;
            SendTo(viewer, new ServerMsg(ServerMsgType.Info)
            {
                Info = new TableInfo
                {
                    Id = Id, HandNumber = HandNumber, Status = Status, PublicCards = _board.ToList(),
                    PotsDetails = PotDetails(),
                    Players = Seats.Select(seat => seat == null ? null : View(seat, viewer)).ToList(),
                    CurrentPlayerTurn = turn?.Account.Id ?? (InHand ? -1 : 0),
                    IdPlayersWaiting = Waiting.Select(account => account.Id).ToList(),
                    MinimunBid = options.Call, MinimunRaise = options.MinRaise,
                    MaximumBid = options.Max, PotBet = options.PotBet,
                    HighestBet = turn != null ? _highest : 0, BreakEndIn = Tour?.BreakEndIn ?? 0,
                    RunningTwice = _run1 != null, CommunityCardsR2T1 = _run1,
                    CommunityCardsR2T2 = _run2,
                },
            });
            if (CanTip)
                SendTo(viewer, DealerTipStatus());
        }

        /// <summary>
        /// DealerTipStatus as WinTable reads it: Text = the dealer's image (a Theme placeholder
        /// per look), Value2 / Value3 = the two tips' prices.
        /// </summary>
        private ServerMsg DealerTipStatus() => new ServerMsg(ServerMsgType.DealerTipStatus)
        {
            Text = "pack://application:,,,/Theme;component/Images/Cards/card_back_"
                + (_dealerLook % 7 + 1) + ".png",
            Value2 = StripPrice, Value3 = ReplacePrice,
        };

        public TableSummary Summary() => new TableSummary
        {
            Id = Id, Name = Name, Type = Type, Currency = Currency, Variant = Variant, Limit = Limit,
            IsFast = IsFast, Blind = Blind, MaxPlayers = Seats.Length, PlayerCount = SeatedCount,
            Started = InHand, CanTip = CanTip,
            TakeSeatMin = TakeSeatMin, TakeSeatMax = TakeSeatMax, TakeSeatDefault = TakeSeatDefault,
            WaitingList = Waiting.Count,
            WaitingListName = Waiting.Count > 0
                ? Waiting.Select(account => account.Username).ToList()
                : null,
        };

        #endregion

        #region Requests

        /// <summary>
        /// JoinTable: watch the table; the private table wants its password once (Error
        /// PasswordMismatch, Value2 = the table).
        /// </summary>
        public void Join(Account account, string password)
        {
            if (Password != null && !account.UnlockedTables.Contains(Id) && password != Password
                && FindSeat(account) == null)
            {
                // No IdTable: the client's Table has no Info yet and would drop the message; the
                // lobby asks for the password.
                ServerMsg error = GameServer.Err(Error.PasswordMismatch);
                error.Value2 = Id;
                _server.Send(account, error);
                return;
            }
            if (Password != null)
                account.UnlockedTables.Add(Id);
            Watchers.Add(account);
            SendInfo(account);
        }

        public void Leave(Account account)
        {
            Seat seat = FindSeat(account);
            if (seat != null && Tour == null)
                StandUp(seat);
            SetWaiting(account, false);
            Watchers.Remove(account);
        }

        /// <summary>
        /// TakeSeat: Value2 = the seat index, a negative one takes the first free seat.
        /// </summary>
        public void TakeSeat(Account account, int index)
        {
            if (Password != null && !account.UnlockedTables.Contains(Id))
            {
                Join(account, null);
                return;
            }
            if (index < 0)
                index = Array.FindIndex(Seats, seat => seat == null);
            Error error = Error.NoError;
            if (Tour != null || Closed || index < 0)
                error = Error.TakeSeatNotAvailable;
            else if (FindSeat(account) != null)
                error = Error.JoinTableRejectedAlreadySit;
            else if (index >= Seats.Length)
                error = Error.TakeSeatInvalidPosition;
            else if (Seats[index] != null)
                error = Error.TakeSeatAlreadyTaken;
            if (Refuse(account, error))
                return;
            if (Watchers.Add(account))
                SendInfo(account);
            Seat taken = Seats[index] = new Seat
            {
                Account = account,
                Player = new Player
                {
                    Id = account.Id, Name = account.Username, Rank = (byte)index,
                    Avatar = account.Avatar, Status = PlayerStatus.Ready,
                },
            };
            SetWaiting(account, false);
            Broadcast(new ServerMsg(ServerMsgType.PlayerTakeSeat)
            {
                IdPlayer = account.Id, Value = index, PlayerData = View(taken, null),
            }, false);
            AskBuyIn(taken);
            _server.TableChanged(this);
        }

        /// <summary>
        /// Only the player is asked: the others would see a pause waiting on him.
        /// </summary>
        private void AskBuyIn(Seat seat) =>
            SendTo(seat.Account, new ServerMsg(ServerMsgType.AskPlayerRebuy)
            {
                Values = new List<long> { seat.Account.Id },
            });

        /// <summary>
        /// BuyChips at a ring table: Value2 is added to the stack; 0 or -1 means no (and leaves an
        /// empty seat).
        /// </summary>
        public void BuyChips(Account account, long amount)
        {
            if (Tour != null)
            {
                Tour.Rebuy(account, amount);
                return;
            }
            Seat seat = FindSeat(account);
            if (seat != null && amount <= 0)
            {
                if (seat.Player.Money == 0)
                    StandUp(seat);
                return;
            }
            long total = (seat?.Player.Money ?? 0) + amount;
            Error error = Error.NoError;
            if (seat == null)
                error = Error.InvalidParameters;
            else if (InHand && seat.InHand)
                error = Error.BuyChipsWhilePlaying;
            else if (total < TakeSeatMin * BB)
                error = Error.BuyChipsUnderMinimumBuyIn;
            else if (total > TakeSeatMax * BB)
                error = Error.BuyChipsOverMaximumBuyIn;
            else if (amount > account.CashOf(Currency))
                error = Error.BuyChipsInsuficientFunds;
            if (Refuse(account, error))
                return;
            _server.Credit(account, Currency, -amount, TransactionLineType.BuyChips);
            seat.Player.Money = total;
            Broadcast(Msg(ServerMsgType.PlayerBuyChips, seat, total), false);
            _server.SendBalance(account, Currency);
            TryStart();
        }

        /// <summary>
        /// Status only decides who is dealt the next hand; tournament players stay dealt in until
        /// they bust. LookingForTable stands up and sends the TableSummary of the fullest other
        /// table of the currency with a free seat.
        /// </summary>
        public void ChangeStatus(Account account, PlayerStatus status)
        {
            Seat seat = FindSeat(account);
            if (seat == null || (Tour != null && status != PlayerStatus.Ready))
                return;
            if (status == PlayerStatus.LeaveSeat || status == PlayerStatus.LookingForTable
                || (status == PlayerStatus.LeftNextHand && !(InHand && seat.InHand)))
            {
                StandUp(seat);
                GameTable other = status != PlayerStatus.LookingForTable ? null : _server.Tables.Values
                    .Where(table => table != this && table.Tour == null && table.Password == null
                        && table.Currency == Currency && table.SeatedCount < table.Seats.Length)
                    .OrderByDescending(table => table.SeatedCount).FirstOrDefault();
                if (other != null)
                    _server.Send(account, CustomMessageType.TableSummary, other.Summary());
                return;
            }
            seat.LeaveAfterHand = status == PlayerStatus.LeftNextHand;
            SetStatus(seat, status);
            TryStart();
        }

        private void SetStatus(Seat seat, PlayerStatus status)
        {
            seat.Player.Status = status;
            Broadcast(Msg(ServerMsgType.PlayerStatus, seat, (long)status), false);
        }

        /// <summary>
        /// Leaves the seat: folds a live hand, gives a ring stack back to the balance.
        /// </summary>
        public void StandUp(Seat seat)
        {
            if (InHand && !_over && seat.Live)
                Act(seat, -1, null);
            if (Seats[seat.Player.Rank] != seat)
                return;
            Seats[seat.Player.Rank] = null;
            Tell(seat.Account, Msg(ServerMsgType.PlayerLeave, seat));
            if (Tour == null)
            {
                _server.Credit(seat.Account, Currency, seat.Player.Money,
                    TransactionLineType.SellChips);
                seat.Player.Money = 0;
                _server.SendBalance(seat.Account, Currency);
            }
            if (Waiting.Count > 0)
            {
                // The first on the waiting list is told a seat is free (PlayerWaiting Value2 = 1).
                Account first = Waiting[0];
                Waiting.RemoveAt(0);
                SendWaiting(first, 0, 1);
            }
            _server.TableChanged(this);
        }

        public void SetWaiting(Account account, bool on)
        {
            if (on == Waiting.Contains(account) || (on && FindSeat(account) != null))
                return;
            if (on)
                Waiting.Add(account);
            else
                Waiting.Remove(account);
            SendWaiting(account, on ? 1 : 0, 0);
        }

        /// <summary>
        /// PlayerWaiting: Value 1 = added, 0 = removed; Text = the names waiting.
        /// </summary>
        private void SendWaiting(Account account, long value, long seatFree)
        {
            Tell(account, new ServerMsg(ServerMsgType.PlayerWaiting)
            {
                IdPlayer = account.Id, Value = value, Value2 = seatFree,
                Text = string.Join(",", Waiting.Select(waiting => waiting.Username)),
            });
            _server.TableChanged(this);
        }

        /// <summary>
        /// Chat from a seated player, to the table; PlayerData carries the name ucChatMsg shows.
        /// </summary>
        public void Chat(Account account, string text)
        {
            Seat seat = FindSeat(account);
            bool refused = seat == null || string.IsNullOrWhiteSpace(text);
            if (Refuse(account, refused ? Error.ChatRejected : Error.NoError))
                return;
            Broadcast(new ServerMsg(ServerMsgType.Chat)
            {
                IdPlayer = account.Id, Text = text,
                PlayerData = new Player
                {
                    Id = account.Id, Name = account.Username, Rank = seat.Player.Rank,
                },
            }, false);
        }

        /// <summary>
        /// SetRunItTwice (Value 1 on), echoed: when all the players left are all-in and all set
        /// it, the rest of the board is dealt twice.
        /// </summary>
        public void SetRunItTwice(Account account, bool on)
        {
            Seat seat = FindSeat(account);
            if (seat == null)
                return;
            seat.Player.RunItTwice = on;
            Broadcast(Msg(ServerMsgType.PlayerSetRunItTwice, seat, on ? 1 : 0), false);
        }

        /// <summary>
        /// SitoutOnNextBb: Value 1 sits the player out when the big blind reaches him, 0 no longer.
        /// </summary>
        public void SitOutNextBigBlind(Account account, bool on)
        {
            Seat seat = FindSeat(account);
            if (seat != null && Tour == null)
                seat.SitOutNextBb = on;
        }

        /// <summary>
        /// TipUpgrade (strip) / TipChange (replace the dealer): the price comes off the tipper's
        /// stack; TipUpgradeResponse / TipChangeResponse to the table (Value 1, Value3 = his
        /// stack) and the dealer's new look, or Value 0 to him alone when his stack is too short.
        /// </summary>
        public void Tip(Account account, bool strip)
        {
            Seat seat = FindSeat(account);
            long price = strip ? StripPrice : ReplacePrice;
            ServerMsgType type =
                strip ? ServerMsgType.TipUpgradeResponse : ServerMsgType.TipChangeResponse;
            ServerMsg answer = new ServerMsg(type) { IdPlayer = account.Id };
            if (!CanTip || seat == null || seat.Player.Money < price)
            {
                SendTo(account, answer);
                return;
            }
            seat.Player.Money -= price;
            answer.Value = 1;
            answer.Value3 = seat.Player.Money;
            Broadcast(answer, false);
            _dealerLook++;
            Broadcast(DealerTipStatus(), false);
            _server.SendBalance(account, Currency);
        }

        /// <summary>Muck with Value2 = 1 after the result: shows the player's cards.</summary>
        public void ShowCards(Account account, long handNumber, bool show)
        {
            Seat seat = _hand.FirstOrDefault(candidate => candidate.Account == account);
            if (!show || !_over || handNumber != HandNumber || seat == null || seat.Revealed
                || seat.Cards.Count == 0)
                return;
            seat.Revealed = true;
            Broadcast(new ServerMsg(ServerMsgType.RevealCard)
            {
                IdPlayer = account.Id, Cards = seat.Cards.ToList(),
            }, false);
        }

        public void Bid(Account account, long handNumber, long amount)
        {
            Seat seat = FindSeat(account);
            if (InHand && !_over && seat != null && _turn == seat.Player.Rank
                && handNumber == HandNumber)
                Act(seat, amount, null);
        }

        #endregion

        #region The hand

        public void TryStart()
        {
            if (Closed || InHand || _startPending || (Tour != null && !Tour.CanDeal)
                || ReadyToPlay.Count() < 2)
                return;
            _startPending = true;
            _timer.Run(GameServer.HandStartDelayMs, StartHand);
        }

        private void StartHand()
        {
            _startPending = false;
            foreach (Seat seat in
                Seats.Where(seat => seat?.Player.Status == PlayerStatus.SitoutNextHand))
                SetStatus(seat, PlayerStatus.Sitout);
            List<Seat> players = ReadyToPlay.ToList();
            // Who asked to sit out on his big blind sits out when it reaches him; it moves on.
            for (Seat bigBlind = BigBlind(players); bigBlind?.SitOutNextBb == true;
                bigBlind = BigBlind(players))
            {
                bigBlind.SitOutNextBb = false;
                SetStatus(bigBlind, PlayerStatus.Sitout);
                players.Remove(bigBlind);
            }
            if (Closed || players.Count < 2 || (Tour != null && Tour.Break(this)))
                return;
            Tour?.BeforeHand(this);
            InHand = true;
            _over = false;
            HandNumber = _server.NextHandNumber();
            Status = GameStatus.PreFlop;
            _hand = players;
            foreach (Seat seat in Seats.Where(seat => seat != null))
            {
                seat.InHand = players.Contains(seat);
                seat.Acted = seat.Revealed = false;
                seat.Player.HasFold = seat.Player.IsDealer = seat.Player.IsBigBlind = false;
                seat.Cards.Clear();
                seat.FaceUp.Clear();
                seat.StartStack = seat.Player.Money;
                seat.Player.MoneyBid = seat.Player.MoneyBidTotal = 0;
            }
            Seat dealer = From(_dealer + 1).First();
            _dealer = dealer.Player.Rank;
            dealer.Player.IsDealer = true;
            _board.Clear();
            _pots.Clear();
            _deck = new Stack<Card>(Enumerable.Range(2, 13)
                .SelectMany(number => Enum.GetValues<CardSuit>()
                    .Select(suit => new Card(number, suit) { HandNumber = HandNumber }))
                .OrderBy(_ => _server.Rnd.Next()));

            // The replay starts with what a spectator knew before the hand
            // (WinTable.ReplayMoveToNextAction).
            _record = new HandRecord
            {
                HandNumber = HandNumber, IdTable = Id,
                Players = new HashSet<int>(players.Select(seat => seat.Account.Id)),
            };
            ServerMsgType info = Tour != null ? ServerMsgType.InfoTournament : ServerMsgType.InfoTable;
            _record.Events.Add(Stamp(new ServerMsg(info)
            {
                Text = Tour?.Summary.Name ?? Name, Value3 = (long)Variant,
            }));
            _record.Events.Add(Stamp(
                new ServerMsg(ServerMsgType.InfoCurrency) { Value = (long)Currency }));
            _record.Events.AddRange(Seats.Where(seat => seat != null).Select(seat => Stamp(
                new ServerMsg(ServerMsgType.InfoPlayer)
                {
                    IdPlayer = seat.Account.Id, PlayerData = View(seat, null),
                })));

            Broadcast(new ServerMsg(ServerMsgType.HandStart)
            {
                Value = HandNumber, Value2 = players.Count,
                Values = new List<long> { dealer.Account.Id, Seats.Length },
            });
            Broadcast(new ServerMsg(ServerMsgType.HandStartWithPlayers)
            {
                Values = players.Select(seat => (long)seat.Account.Id).ToList(),
            });
            Broadcast(new ServerMsg(ServerMsgType.HandStartPlayerBalances)
            {
                Values = players.Select(seat => seat.Player.Money).ToList(),
            });
            Broadcast(Msg(ServerMsgType.Dealer, dealer));
            Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged)
            {
                Value = (long)GameStatus.PreFlop,
            });

            // Heads-up the dealer posts the small blind and acts first before the flop.
            List<Seat> order = From(_dealer + 1).ToList();
            Seat smallBlind = players.Count == 2 ? dealer : order[0];
            Seat bigBlindSeat = players.Count == 2 ? order[0] : order[1];
            Post(smallBlind, Blind, ServerMsgType.BidSmallBlind);
            Post(bigBlindSeat, BB, ServerMsgType.BidBigBlind);
            bigBlindSeat.Player.IsBigBlind = true;
            _highest = Math.Max(BB, players.Max(seat => seat.Player.MoneyBid));
            _lastRaise = BB;
            _raises = 1;

            // Seven stud: two cards down and one up; the others one card at a time round the table.
            int holeCards = Variant == VariantType.SevenStud ? 3 : VariantTypeUtil.NbCards(Variant);
            for (int i = 0; i < holeCards; i++)
                order.ForEach(seat => Deal(seat, Variant == VariantType.SevenStud && i == 2));
            foreach (Seat seat in order)
            {
                ServerMsg own = new ServerMsg(ServerMsgType.SendAllCardsToPlayer)
                {
                    IdPlayer = seat.Account.Id, Cards = seat.Cards.ToList(),
                };
                SendTo(seat.Account, own);
                _record.Own[seat.Account.Id] = (_record.Events.Count, own);
            }
            NextTurn(players.Count == 2 ? dealer.Player.Rank : bigBlindSeat.Player.Rank + 1);
        }

        /// <summary>
        /// Who the next hand's big blind is: the second after the dealer button moves on,
        /// heads-up the first.
        /// </summary>
        private Seat BigBlind(List<Seat> players)
        {
            if (players.Count < 2)
                return null;
            List<Seat> order = players.OrderBy(seat => Distance(_dealer + 1, seat.Player.Rank))
                .ToList();
            return order[players.Count == 2 ? 1 : 2];
        }

        private void Post(Seat seat, long amount, ServerMsgType type)
        {
            long put = Math.Min(amount, seat.Player.Money);
            seat.Player.Money -= put;
            seat.Player.MoneyBid += put;
            Broadcast(Msg(type, seat, seat.Player.MoneyBid, seat.Player.Money));
        }

        /// <summary>
        /// SendCardHidden: the owner gets the card, the others (and the replay) a hidden one
        /// unless it is face up.
        /// </summary>
        private void Deal(Seat seat, bool faceUp)
        {
            Card card = _deck.Pop();
            seat.Cards.Add(card);
            seat.FaceUp.Add(faceUp);
            ServerMsg seen = new ServerMsg(ServerMsgType.SendCardHidden)
            {
                IdPlayer = seat.Account.Id, Cards = new List<Card> { faceUp ? card : Hidden() },
            };
            Broadcast(seen, true, seat.Account);
            SendTo(seat.Account, new ServerMsg(ServerMsgType.SendCardHidden)
            {
                IdPlayer = seat.Account.Id, Cards = new List<Card> { card },
            });
        }

        /// <summary>
        /// Call = the street total that checks or calls; MinRaise = the smallest total that
        /// raises, Max = the largest one (both 0 when no raise is possible); PotBet = a pot-sized
        /// raise.
        /// </summary>
        private (long Call, long MinRaise, long Max, long PotBet) Options(Seat seat)
        {
            long bet = seat.Player.MoneyBid, all = bet + seat.Player.Money;
            long call = Math.Min(_highest, all);
            long pot = _hand.Sum(other => other.Player.MoneyBidTotal + other.Player.MoneyBid);
            long potBet = Math.Min(all, _highest + pot + (_highest - bet));
            if (!_hand.Any(other => other != seat && other.CanBet) || all <= _highest
                || (Limit == LimitType.FixedLimit && _raises >= 4))
                return (call, 0, 0, potBet);
            // Fixed limit: one big blind a bet on the first two streets, two after.
            bool smallBet = Status == GameStatus.PreFlop || Status == GameStatus.Flop;
            long step = Limit != LimitType.FixedLimit ? Math.Max(_lastRaise, BB)
                : smallBet ? BB : 2 * BB;
            long max = Math.Min(all, Limit == LimitType.NoLimit ? all
                : Limit == LimitType.PotLimit ? potBet : _highest + step);
            return (call, Math.Min(_highest + step, max), max, potBet);
        }

        private bool NeedsAction(Seat seat) => seat.CanBet
            && (seat.Player.MoneyBid < _highest
                || (!seat.Acted && _hand.Count(other => other.CanBet) > 1));

        /// <summary>
        /// PlayerTurnChange: Value / Value2 / Value3 = Options, Values = stack, bet, seconds to
        /// act, pot bet, highest bet, seconds to act (ucPlayer reads [5]).
        /// </summary>
        private void NextTurn(int fromRank)
        {
            Seat seat = From(fromRank).FirstOrDefault(NeedsAction);
            if (seat == null)
            {
                EndStreet();
                return;
            }
            _turn = seat.Player.Rank;
            (long Call, long MinRaise, long Max, long PotBet) options = Options(seat);
            long seconds = _server.ActionTimeoutMs / 1000;
            Broadcast(new ServerMsg(ServerMsgType.PlayerTurnChange)
            {
                IdPlayer = seat.Account.Id, Value = options.Call, Value2 = options.MinRaise,
                Value3 = options.Max,
                Values = new List<long>
                {
                    seat.Player.Money, seat.Player.MoneyBid, seconds, options.PotBet, _highest, seconds,
                },
            });
            _timer.Run(_server.ActionTimeoutMs, () =>
            {
                // Checks if it is free, folds otherwise; at a ring table the player then sits out.
                Act(seat, seat.Player.MoneyBid >= _highest ? seat.Player.MoneyBid : -1, "timeout");
                if (Tour == null && Seats[seat.Player.Rank] == seat)
                    SetStatus(seat, PlayerStatus.Sitout);
            });
        }

        /// <summary>
        /// Bid: -1 folds; an amount below the minimum raise checks or calls; above it raises to
        /// it (at most Max). A fold out of turn comes from a player leaving his seat.
        /// </summary>
        private void Act(Seat seat, long amount, string text)
        {
            bool turn = _turn == seat.Player.Rank;
            if (turn)
            {
                _timer.Cancel();
                _turn = -1;
            }
            seat.Acted = true;
            if (amount < 0)
            {
                seat.Player.HasFold = true;
                Broadcast(new ServerMsg(ServerMsgType.Fold)
                {
                    IdPlayer = seat.Account.Id, Text = text,
                });
            }
            else
            {
                (long Call, long MinRaise, long Max, long PotBet) options = Options(seat);
                bool raises = options.MinRaise > 0 && amount >= options.MinRaise;
                long target = Math.Max(seat.Player.MoneyBid,
                    raises ? Math.Min(amount, options.Max) : options.Call);
                long add = target - seat.Player.MoneyBid;
                seat.Player.Money -= add;
                seat.Player.MoneyBid = target;
                ServerMsgType type = BidType(seat, add, target);
                if (target > _highest)
                {
                    _lastRaise = Math.Max(_lastRaise, target - _highest);
                    _highest = target;
                    _raises++;
                    _hand.Where(other => other != seat).ToList().ForEach(other => other.Acted = false);
                }
                Broadcast(new ServerMsg(type)
                {
                    IdPlayer = seat.Account.Id, Value = target, Value2 = seat.Player.Money, Text = text,
                });
            }
            List<Seat> live = _hand.Where(other => other.Live).ToList();
            if (live.Count == 1)
                WinByFold(live[0]);
            else if (turn)
                NextTurn(seat.Player.Rank + 1);
        }

        /// <summary>The bid's name: all-in, check, call, bet or raise.</summary>
        private ServerMsgType BidType(Seat seat, long add, long target)
        {
            if (seat.Player.Money == 0 && add > 0)
                return ServerMsgType.BidAllIn;
            if (add == 0)
                return ServerMsgType.BidCheck;
            if (target <= _highest)
                return ServerMsgType.BidCall;
            return _highest == 0 ? ServerMsgType.BidBet : ServerMsgType.BidRaise;
        }

        /// <summary>
        /// The part of the top bet nobody matched goes back (ReturnBackMoney), the bets to the
        /// pots (MoveToPot).
        /// </summary>
        private void GatherBets()
        {
            Seat top = _hand.OrderByDescending(seat => seat.Player.MoneyBid).First();
            long back = top.Player.MoneyBid
                - _hand.Where(seat => seat != top).Max(seat => seat.Player.MoneyBid);
            if (back > 0)
            {
                top.Player.MoneyBid -= back;
                top.Player.Money += back;
                Broadcast(Msg(ServerMsgType.ReturnBackMoney, top, back, top.Player.Money));
            }
            foreach (Seat seat in _hand)
            {
                seat.Player.MoneyBidTotal += seat.Player.MoneyBid;
                seat.Player.MoneyBid = 0;
                seat.Acted = false;
            }
            // A main pot and a side pot per all-in level of the players still in.
            _pots = new List<(long, List<Seat>)>();
            long previous = 0;
            foreach (long level in _hand.Where(seat => seat.Live)
                .Select(seat => seat.Player.MoneyBidTotal).Distinct().OrderBy(total => total))
            {
                long amount = _hand.Sum(seat =>
                    Math.Max(0, Math.Min(seat.Player.MoneyBidTotal, level) - previous));
                if (amount > 0)
                    _pots.Add((amount, _hand
                        .Where(seat => seat.Live && seat.Player.MoneyBidTotal >= level).ToList()));
                previous = level;
            }
            long rest = _hand.Sum(seat => Math.Max(0, seat.Player.MoneyBidTotal - previous));
            if (rest > 0 && _pots.Count > 0)
                _pots[^1] = (_pots[^1].Amount + rest, _pots[^1].Eligible);
            // Run it twice once the players left, all-in, all set it: the pots go half to each
            // board.
            List<Seat> live = _hand.Where(seat => seat.Live).ToList();
            if (_run1 == null && Variant != VariantType.SevenStud && _board.Count < 5 && live.Count > 1
                && _hand.Count(seat => seat.CanBet) <= 1 && live.All(seat => seat.Player.RunItTwice))
            {
                _run1 = new List<Card>();
                Broadcast(new ServerMsg(ServerMsgType.RunningTwice));
            }
            Broadcast(new ServerMsg(ServerMsgType.MoveToPot) { Pots = PotDetails() });
            _highest = _raises = 0;
            _lastRaise = BB;
        }

        /// <summary>
        /// A pot's shares: the whole, or when it runs twice the first board's half (the odd chip)
        /// and the second's.
        /// </summary>
        private List<long> Shares(long amount) => _run1 == null
            ? new List<long> { amount }
            : new List<long> { amount - amount / 2, amount / 2 };

        private List<PotDetail> PotDetails() => _pots.SelectMany(pot => Shares(pot.Amount))
            .Select((amount, i) => new PotDetail
            {
                Amount = amount, IsR2TSerie1 = _run1 != null && i % 2 == 0,
                IsR2TSerie2 = _run1 != null && i % 2 == 1,
            }).ToList();

        /// <summary>
        /// The street after the current one; seven stud streets as the client names them.
        /// </summary>
        private GameStatus NextStreet()
        {
            // Seven stud: 4th Flop, 5th Turn, 6th SeventhStreet, 7th River.
            switch (Status)
            {
                case GameStatus.PreFlop:
                    return GameStatus.Flop;
                case GameStatus.Flop:
                    return GameStatus.Turn;
                case GameStatus.Turn:
                    return Variant == VariantType.SevenStud
                        ? GameStatus.SeventhStreet
                        : GameStatus.River;
                case GameStatus.SeventhStreet:
                    return GameStatus.River;
                default:
                    return GameStatus.Showdown;
            }
        }

        /// <summary>
        /// Next street (GameStatusChanged with the new board cards), dealt out without betting
        /// once at most one player can bet.
        /// </summary>
        private void EndStreet()
        {
            GatherBets();
            GameStatus next = NextStreet();
            if (next == GameStatus.Showdown || _hand.Count(seat => seat.CanBet) <= 1)
                Reveal();
            if (_run1 != null)
            {
                RunTwice();
                next = GameStatus.Showdown;
            }
            Status = next;
            if (next == GameStatus.Showdown || Variant == VariantType.SevenStud)
                Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)next });
            if (next == GameStatus.Showdown)
            {
                Award(true);
                return;
            }
            if (Variant == VariantType.SevenStud)
                From(_dealer + 1).Where(seat => seat.Live).ToList()
                    .ForEach(seat => Deal(seat, next != GameStatus.River));
            else
            {
                List<Card> cards = Enumerable.Range(0, next == GameStatus.Flop ? 3 : 1)
                    .Select(_ => _deck.Pop()).ToList();
                _board.AddRange(cards);
                Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged)
                {
                    Value = (long)next, Cards = cards,
                });
            }
            if (_hand.Count(seat => seat.CanBet) <= 1)
                EndStreet();
            else
                NextTurn(_dealer + 1);
        }

        /// <summary>
        /// CommunityCards: Cards = the board so far, CommunityCardsR2T1 = the rest of the first
        /// board, then with CommunityCardsR2T2 the second's; the showdown follows in EndStreet.
        /// </summary>
        private void RunTwice()
        {
            int missing = 5 - _board.Count;
            _run1 = Enumerable.Range(0, missing).Select(_ => _deck.Pop()).ToList();
            _run2 = Enumerable.Range(0, missing).Select(_ => _deck.Pop()).ToList();
            Broadcast(new ServerMsg(ServerMsgType.CommunityCards)
            {
                Cards = _board.ToList(), CommunityCardsR2T1 = _run1,
            });
            Broadcast(new ServerMsg(ServerMsgType.CommunityCards)
            {
                Cards = _board.ToList(), CommunityCardsR2T1 = _run1, CommunityCardsR2T2 = _run2,
            });
        }

        private void Reveal()
        {
            foreach (Seat seat in From(_dealer + 1).Where(seat => seat.Live && !seat.Revealed))
            {
                seat.Revealed = true;
                Broadcast(new ServerMsg(ServerMsgType.RevealCard)
                {
                    IdPlayer = seat.Account.Id, Cards = seat.Cards.ToList(),
                });
            }
        }

        private void WinByFold(Seat winner)
        {
            _timer.Cancel();
            _turn = -1;
            GatherBets();
            Award(false);
            // The muck box stays up max(5, Value) seconds; the pause on the result
            // (HandEndDelayMs) is longer, so "Show" counts.
            SendTo(winner.Account, new ServerMsg(ServerMsgType.AskShowCard)
            {
                IdPlayer = winner.Account.Id, Value = 5,
            });
        }

        private Hand Evaluate(Seat seat, List<Card> board)
        {
            Hand hand = new Hand(Variant, false);
            hand.PlayerCards.AddRange(seat.Cards);
            if (Variant != VariantType.SevenStud)
                hand.PublicCards.AddRange(board);
            hand.Analyse();
            return hand;
        }

        /// <summary>
        /// PotResult per pot and board: the best hands among its players (split on a tie, the odd
        /// chip to the first from the dealer's left). Run twice, each pot's halves (PotDetails) go
        /// to the winners of each board (IsR2TSerie1 / 2).
        /// </summary>
        private void Award(bool showdown)
        {
            List<List<Card>> boards = _run1 == null
                ? new List<List<Card>> { _board }
                : new List<List<Card>> { _board.Concat(_run1).ToList(), _board.Concat(_run2).ToList() };
            int index = 0;
            foreach ((long potAmount, List<Seat> eligible) in _pots)
            {
                List<long> shares = Shares(potAmount);
                for (int board = 0; board < shares.Count; board++)
                {
                    long amount = shares[board];
                    List<Card> cards = boards[board];
                    Dictionary<Seat, Hand> hands =
                        eligible.ToDictionary(seat => seat, seat => Evaluate(seat, cards));
                    List<Seat> winners = eligible.Where(seat => !showdown
                            || !eligible.Any(other => hands[other].IsBetterThan(hands[seat])))
                        .OrderBy(seat => Distance(_dealer + 1, seat.Player.Rank)).ToList();
                    PotResult result = new PotResult
                    {
                        IndexPot = index++, Amount = amount, NbPlayer = eligible.Count,
                        IsR2TSerie1 = _run1 != null && board == 0, IsR2TSerie2 = board == 1,
                    };
                    foreach (Seat seat in winners)
                    {
                        long win = amount / winners.Count
                            + (seat == winners[0] ? amount % winners.Count : 0);
                        seat.Player.Money += win;
                        result.Winners.Add(new PlayerHand
                        {
                            IdPlayer = seat.Account.Id, MoneyWin = win,
                            HandResult = showdown ? hands[seat].Type : HandType.Hidden,
                            Cards = showdown ? hands[seat].Best : null,
                        });
                    }
                    Broadcast(new ServerMsg(ServerMsgType.PotResult) { Pot = result });
                    ServerMsgType type = !showdown ? ServerMsgType.WinnerByFold
                        : winners.Count > 1 ? ServerMsgType.WinnerSplit
                        : ServerMsgType.WinnerByStrongestHand;
                    result.Winners.ForEach(winner => Broadcast(new ServerMsg(type)
                    {
                        IdPlayer = winner.IdPlayer, Value = winner.MoneyWin,
                    }));
                }
            }
            _over = true;
            _turn = -1;
            _server.StoreHand(_record);
            _record = null;
            if (Tour == null)
                _hand.ForEach(seat => _server.AddPoints(seat.Account, Currency, 1));
            _timer.Run(GameServer.HandEndDelayMs, FinishHand);
        }

        /// <summary>
        /// After the pause on the result: EndOfHand, leaves, buy-in requests, tournament
        /// eliminations, next hand.
        /// </summary>
        private void FinishHand()
        {
            Broadcast(new ServerMsg(ServerMsgType.EndOfHand), false);
            Status = GameStatus.WaitingPlayers;
            Broadcast(new ServerMsg(ServerMsgType.GameStatusChanged) { Value = (long)Status }, false);
            InHand = _over = false;
            foreach (Seat seat in _hand)
            {
                seat.InHand = seat.Revealed = seat.Player.HasFold = false;
                seat.Cards.Clear();
                seat.FaceUp.Clear();
                seat.Player.MoneyBid = seat.Player.MoneyBidTotal = 0;
            }
            _pots.Clear();
            _board.Clear();
            _run1 = _run2 = null;
            if (Tour != null)
            {
                Tour.AfterHand(this);
                return;
            }
            foreach (Seat seat in Seats.Where(seat => seat != null).ToList())
            {
                if (seat.LeaveAfterHand)
                    StandUp(seat);
                else if (seat.Player.Money == 0)
                    AskBuyIn(seat);
            }
            _server.TableChanged(this);
            TryStart();
        }

        #endregion
    }

    /// <summary>
    /// A sit'n'go (starts when full) or a tournament (starts a while after MinPlayers
    /// registered), played on one table with tournament chips; a busted player rebuys, re-enters
    /// during the late registration, or is out. A tournament with an add-on breaks every
    /// BreakEveryMs and offers it.
    /// </summary>
    internal class Tournament
    {
        #region Members

        private readonly GameServer _server;
        private readonly TournamentSummary _template;
        private readonly Scheduler _timer, _lateTimer;
        public readonly TournamentSummary Summary;
        public readonly List<Account> Players = new List<Account>();
        public readonly HashSet<Account> Viewers = new HashSet<Account>();
        private readonly Dictionary<int, PlayerInfo> _standings = new Dictionary<int, PlayerInfo>();
        private readonly HashSet<Seat> _rebuyPending = new HashSet<Seat>();
        /// <summary>
        /// Busted during the late registration, best first: placed when it closes.
        /// </summary>
        private readonly List<Seat> _lateBusted = new List<Seat>();
        private readonly Dictionary<int, int> _reEntries = new Dictionary<int, int>();
        private readonly HashSet<Account> _dealAgreed = new HashSet<Account>();
        private readonly HashSet<Account> _addOns = new HashSet<Account>();
        private bool _dealAsked, _dealRefused;
        private GameTable _table;
        private long _pool;
        private DateTime _startAt, _started, _ended, _lateUntil, _nextBreak, _breakUntil;

        #endregion

        public Tournament(GameServer server, TournamentSummary summary, TournamentSummary template)
        {
            _server = server;
            Summary = summary;
            _template = template;
            _timer = new Scheduler(server.Lock);
            _lateTimer = new Scheduler(server.Lock);
        }

        public bool CanDeal =>
            _rebuyPending.Count == 0 && Summary.IsRunning() && _breakUntil == default;
        /// <summary>
        /// Seconds left of the break, 0 when none (TableInfo and LiveLobbyTournament BreakEndIn).
        /// </summary>
        public int BreakEndIn => _breakUntil == default ? 0 : Math.Max(1, SecondsTo(_breakUntil));
        private bool LateOpen => Summary.Status2 == TournamentStatus2.RunningWithLateRegistration;

        public void Stop()
        {
            _timer.Cancel();
            _lateTimer.Cancel();
        }

        private static int SecondsTo(DateTime date) =>
            date == default ? 0 : (int)(date - DateTime.UtcNow).TotalSeconds;

        #region Lobby

        public TournamentSummary GetSummary(Account account)
        {
            Summary.NbPlayerRegistered = Players.Count;
            Summary.StartIn = SecondsTo(_started != default ? _started : _startAt);
            Summary.BlindIncreaseIn = Summary.IsRunning()
                ? SecondsTo(_started.AddMinutes(Summary.PeriodDuration * Summary.BlindLevel))
                : 0;
            Summary.EndedSince = -SecondsTo(_ended);
            Summary.RegistrationEndIn = LateOpen ? SecondsTo(_lateUntil) : 0;
            Summary.IsInBreak = _breakUntil != default;
            Summary.BreakIn = Summary.HasAddOn && Summary.IsRunning() && !Summary.IsInBreak
                ? SecondsTo(_nextBreak)
                : 0;
            TournamentSummary copy = Utility.Clone(Summary);
            copy.ImRegistered = account != null && Players.Contains(account);
            return copy;
        }

        public LiveLobbyTournament Live()
        {
            TournamentSummary summary = GetSummary(null);
            return new LiveLobbyTournament
            {
                IdTournament = summary.Id, Status = summary.Status, Status2 = summary.Status2,
                NbPlayersRegistered = summary.NbPlayerRegistered,
                NbPlayersActive = summary.NbPlayersActive,
                StartIn = summary.StartIn, BlindIncreaseIn = summary.BlindIncreaseIn,
                EndedSince = summary.EndedSince, BreakIn = summary.BreakIn, BreakEndIn = BreakEndIn,
            };
        }

        public TournamentInformation Info() => new TournamentInformation
        {
            IdTournament = Summary.Id, NbPlayerRegistered = Players.Count,
            NbRebuyUsed = Summary.NbRebuyUsed, NbAddonUsed = Summary.NbAddonUsed,
            Players = _standings.Values.ToList(),
            Prizes = Payouts()
                .Select((amount, index) => new PayoutStructure { Amount = amount, Position = index + 1 })
                .ToList(),
        };

        /// <summary>
        /// The entry fees (house fee aside) shared by the first one, two or three places.
        /// </summary>
        private List<long> Payouts()
        {
            int[] shares = Players.Count <= 3 ? new[] { 100 }
                : Players.Count <= 6 ? new[] { 65, 35 } : new[] { 50, 30, 20 };
            List<long> payouts = shares.Select(share => _pool * share / 100).ToList();
            payouts[0] += _pool - payouts.Sum();
            return payouts;
        }

        /// <summary>
        /// MTTView: the summary, standings and live status, then the updates until the view is
        /// closed.
        /// </summary>
        public void View(Account account, bool on)
        {
            if (!on)
            {
                Viewers.Remove(account);
                return;
            }
            Viewers.Add(account);
            _server.Send(account, CustomMessageType.TournamentSummary, GetSummary(account));
            _server.Send(account, CustomMessageType.TournamentInformation, Info());
            _server.Send(account, CustomMessageType.LiveLobbyTournament, Live());
        }

        /// <summary>
        /// MTTRegister: Value2 = 1 registers (pays the entry and house fees), 0 unregisters
        /// (refunded) before the start. During the late registration a new player, or a busted
        /// one re-entering, is seated at once.
        /// </summary>
        public void Register(Account account, bool on)
        {
            long cost = Summary.EntryFeeWithHouseFee;
            bool reEntry = on && LateOpen && Summary.OptionReEntry && Players.Contains(account)
                && _table.FindSeat(account) == null;
            Error error = RegisterError(account, on, reEntry, cost);
            if (error != Error.NoError)
            {
                // No IdTournament: the client drops tournament errors for a tournament it holds no
                // lobby of.
                ServerMsg refusal = GameServer.Err(error);
                refusal.Value2 = Summary.Id;
                _server.Send(account, refusal);
                return;
            }
            _server.Credit(account, Summary.Currency, on ? -cost : cost, on
                ? TransactionLineType.TournamentEntryFee
                : TransactionLineType.TournamentEntryFeeRefund);
            _pool += on ? Summary.EntryFee : -Summary.EntryFee;
            if (LateOpen)
            {
                LateEntry(account, reEntry);
                return;
            }
            if (on)
            {
                Players.Add(account);
                _standings[account.Id] = new PlayerInfo
                {
                    IdPlayer = account.Id, Name = account.Username,
                    NbChips = Summary.TournamentStartupChips,
                };
            }
            else
            {
                Players.Remove(account);
                _standings.Remove(account.Id);
                if (!Viewers.Contains(account))
                    _server.Send(account, CustomMessageType.TournamentInformation, Info());
            }
            _server.SendBalance(account, Summary.Currency);
            if (Players.Count >= Summary.MaxPlayers)
            {
                Start();
                return;
            }
            if (Summary.Type == TableType.Tournament && Players.Count >= Summary.MinPlayers
                && _startAt == default)
            {
                _startAt = Summary.DateStarting =
                    DateTime.UtcNow.AddMilliseconds(GameServer.TournamentStartDelayMs);
                _timer.Run(GameServer.TournamentStartDelayMs, Start);
            }
            else if (Players.Count < Summary.MinPlayers && _startAt != default)
            {
                _startAt = Summary.DateStarting = default;
                _timer.Cancel();
            }
            _server.TournamentChanged(this);
        }

        private Error RegisterError(Account account, bool on, bool reEntry, long cost)
        {
            if (on == Players.Contains(account) && !reEntry)
                return Error.InvalidParameters;
            if (!on)
                return Summary.Status2 != TournamentStatus2.RegistrationOpen
                    ? Error.TournamentRegistrationCannotUnregister
                    : Error.NoError;
            if (Summary.Status2 != TournamentStatus2.RegistrationOpen && !LateOpen)
                return Error.TournamentRegistrationClose;
            if (Players.Count >= Summary.MaxPlayers && !reEntry)
                return Error.TournamentRegistrationFull;
            return account.CashOf(Summary.Currency) < cost
                ? Error.TournamentRegistrationNotEnoughFund
                : Error.NoError;
        }

        /// <summary>
        /// A late registration or a re-entry: a free seat with the startup chips, the lobby
        /// updates, then MTTTableAssigned and the table's Info to him.
        /// </summary>
        private void LateEntry(Account account, bool reEntry)
        {
            if (reEntry)
                _reEntries[account.Id] = _reEntries.GetValueOrDefault(account.Id) + 1;
            else
                Players.Add(account);
            _lateBusted.RemoveAll(seat => seat.Account == account);
            int rank = Array.IndexOf(_table.Seats, null);
            Seat taken = Sit(account, rank);
            _table.Broadcast(new ServerMsg(ServerMsgType.PlayerTakeSeat)
            {
                IdPlayer = account.Id, Value = rank, PlayerData = _table.View(taken, null),
            }, false, account);
            Summary.NbPlayersActive++;
            _server.TournamentChanged(this);
            _server.Send(account, new ServerMsg(ServerMsgType.MTTTableAssigned)
            {
                IdTournament = Summary.Id, IdPlayer = account.Id, Value = _table.Id,
            });
            _table.SendInfo(account);
            _server.SendBalance(account, Summary.Currency);
            _table.TryStart();
        }

        private Seat Sit(Account account, int rank)
        {
            _table.Watchers.Add(account);
            _standings[account.Id] = new PlayerInfo
            {
                IdPlayer = account.Id, Name = account.Username,
                NbChips = Summary.TournamentStartupChips, IdTable = _table.Id,
            };
            return _table.Seats[rank] = new Seat
            {
                Account = account,
                Player = new Player
                {
                    Id = account.Id, Name = account.Username, Rank = (byte)rank,
                    Avatar = account.Avatar, Money = Summary.TournamentStartupChips,
                    Status = PlayerStatus.Ready,
                },
            };
        }

        /// <summary>
        /// GameStart, the lobby updates (running, with the seats), then MTTTableAssigned (Value =
        /// the table) for each player and the table's Info to the players: the tournament lobby
        /// opens the table only once it knows the tournament runs. With a late registration the
        /// tournament runs with it (RunningWithLateRegistration) for its minutes, announced to
        /// every player.
        /// </summary>
        private void Start()
        {
            _timer.Cancel();
            if (Summary.Status2 != TournamentStatus2.RegistrationOpen
                || Players.Count < Math.Max(2, Summary.MinPlayers))
                return;
            Summary.Status = TournamentStatus.Running;
            Summary.Status2 = Summary.LateRegistrationDuration > 0
                ? TournamentStatus2.RunningWithLateRegistration
                : TournamentStatus2.RunningRegistrationClosed;
            _started = Summary.DateStarting = DateTime.UtcNow;
            _nextBreak = _started.AddMilliseconds(GameServer.BreakEveryMs);
            Summary.NbPlayersActive = Players.Count;
            Summary.BlindLevel = 1;
            Summary.Blind = Summary.BlindStart;
            _table = _server.AddTournamentTable(this);
            List<Account> order = Players.OrderBy(_ => _server.Rnd.Next()).ToList();
            for (int i = 0; i < order.Count; i++)
                Sit(order[i], i);
            if (LateOpen)
            {
                _lateUntil = _started.AddMinutes(Summary.LateRegistrationDuration);
                _lateTimer.Run(Summary.LateRegistrationDuration * 60_000, CloseRegistration);
                _server.Announce(this, "Late registration is open: ");
            }
            List<Account> told = Players.Union(Viewers).ToList();
            ServerMsg start = new ServerMsg(ServerMsgType.GameStart)
            {
                IdTournament = Summary.Id, Value = Players.Count,
                Value2 = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            told.ForEach(account => _server.Send(account, start));
            _server.TournamentChanged(this);
            foreach (Account player in Players)
            {
                ServerMsg assigned = new ServerMsg(ServerMsgType.MTTTableAssigned)
                {
                    IdTournament = Summary.Id, IdPlayer = player.Id, Value = _table.Id,
                };
                told.ForEach(account => _server.Send(account, assigned));
            }
            Players.ForEach(_table.SendInfo);
            _table.TryStart();
        }

        #endregion

        #region Between hands

        /// <summary>
        /// The blinds double every PeriodDuration minutes, from the next hand on (BlindLevel:
        /// Value = level, Value2 = small blind).
        /// </summary>
        public void BeforeHand(GameTable table)
        {
            int level = 1 + (int)((DateTime.UtcNow - _started).TotalMinutes
                / Math.Max(1, Summary.PeriodDuration));
            if (level == Summary.BlindLevel)
                return;
            Summary.BlindLevel = (byte)level;
            table.Blind = Summary.Blind = Summary.BlindStart << Math.Min(level - 1, 20);
            table.Broadcast(new ServerMsg(ServerMsgType.BlindLevel)
            {
                Value = level, Value2 = Summary.Blind,
            }, false);
        }

        /// <summary>
        /// Before a hand, once a break is due in a tournament with an add-on: the lobby updates
        /// (BreakEndIn), GamePause (Value3 = the seconds left) to the table, then AskPlayerAddOn to
        /// each player with chips; the hands resume after BreakMs.
        /// </summary>
        public bool Break(GameTable table)
        {
            if (!Summary.HasAddOn || DateTime.UtcNow < _nextBreak)
                return false;
            _breakUntil = DateTime.UtcNow.AddMilliseconds(GameServer.BreakMs);
            _addOns.Clear();
            _server.TournamentChanged(this);
            table.Broadcast(new ServerMsg(ServerMsgType.GamePause) { Value3 = BreakEndIn }, false);
            foreach (Seat seat in table.Seats.Where(seat => seat != null && seat.Player.Money > 0))
                table.SendTo(seat.Account,
                    new ServerMsg(ServerMsgType.AskPlayerAddOn) { IdPlayer = seat.Account.Id });
            _timer.Run(GameServer.BreakMs, () =>
            {
                _breakUntil = default;
                _nextBreak = DateTime.UtcNow.AddMilliseconds(GameServer.BreakEveryMs);
                _server.TournamentChanged(this);
                table.TryStart();
            });
            return true;
        }

        /// <summary>
        /// Busted players may rebuy (AskPlayerRebuy, Values = their ids) while rebuys last; the
        /// others are out.
        /// </summary>
        public void AfterHand(GameTable table)
        {
            List<Seat> declined = new List<Seat>();
            foreach (Seat seat in table.Seats.Where(seat => seat != null))
            {
                _standings[seat.Account.Id].NbChips = seat.Player.Money;
                if (seat.Player.Money > 0)
                    continue;
                if (Summary.ReBuyNbLimit <= seat.Player.NbRebuy
                    || Summary.BlindLevel > Summary.ReBuyPeriod)
                    declined.Add(seat);
                else if (!seat.Account.AutoRebuy || !BuyRebuy(seat))
                    _rebuyPending.Add(seat);
            }
            if (_rebuyPending.Count > 0)
            {
                table.Broadcast(new ServerMsg(ServerMsgType.AskPlayerRebuy)
                {
                    Values = _rebuyPending.Select(seat => (long)seat.Account.Id).ToList(),
                    Value2 = GameServer.RebuyWaitMs / 1000,
                }, false);
                _timer.Run(GameServer.RebuyWaitMs, () =>
                {
                    List<Seat> late = _rebuyPending.ToList();
                    _rebuyPending.Clear();
                    Resolved(late);
                });
            }
            Eliminate(declined);
        }

        /// <summary>
        /// BuyChips at the tournament table: Value2 > 0 buys one pack of chips; 0 or -1 declines.
        /// During a break it is the add-on (ucGamePause sends 1): once a break, for a player with
        /// chips, the startup chips for the rebuy fee.
        /// </summary>
        public void Rebuy(Account account, long packs)
        {
            Seat seat = _table?.FindSeat(account);
            bool addOn = _breakUntil != default;
            Error error = Error.NoError;
            if (seat == null
                || (addOn ? packs <= 0 || seat.Player.Money == 0 : !_rebuyPending.Contains(seat)))
                error = Error.RebuyRejectedMaxLimitAllowed;
            else if (addOn && _addOns.Contains(account))
                error = Error.AddOnRejectedAlreadyTookThisBreak;
            else if (packs > 0 && !BuyRebuy(seat, addOn))
                error = Error.BuyChipsInsuficientFunds;
            if (error != Error.NoError)
            {
                _server.Send(account, GameServer.Err(error, _table?.Id ?? 0));
                return;
            }
            if (addOn)
            {
                _addOns.Add(account);
                _server.TournamentChanged(this);
                return;
            }
            _rebuyPending.Remove(seat);
            Resolved(packs > 0 ? new List<Seat>() : new List<Seat> { seat });
        }

        private void Resolved(List<Seat> declined)
        {
            declined.ForEach(seat =>
                _table.Broadcast(new ServerMsg(ServerMsgType.PlayerDoNotRebuy)
                {
                    IdPlayer = seat.Account.Id,
                }, false));
            if (_rebuyPending.Count == 0)
                _timer.Cancel();
            Eliminate(declined);
        }

        /// <summary>
        /// A rebuy or an add-on: PlayerBuyChips, Value = the new stack, Value2 = 1 a rebuy, 2 an
        /// add-on (ucDealer).
        /// </summary>
        private bool BuyRebuy(Seat seat, bool addOn = false)
        {
            long cost = Summary.RebuyFeeWithHouseFee;
            if (seat.Account.CashOf(Summary.Currency) < cost)
                return false;
            _server.Credit(seat.Account, Summary.Currency, -cost,
                addOn ? TransactionLineType.TournamentAddon : TransactionLineType.TournamentRebuy);
            _pool += Summary.EntryFee;
            _standings[seat.Account.Id].NbChips =
                seat.Player.Money += Summary.TournamentStartupChips;
            if (addOn)
            {
                seat.Player.NbAddOn++;
                Summary.NbAddonUsed++;
            }
            else
            {
                seat.Player.NbRebuy++;
                Summary.NbRebuyUsed++;
            }
            _table.Broadcast(new ServerMsg(ServerMsgType.PlayerBuyChips)
            {
                IdPlayer = seat.Account.Id, Value = seat.Player.Money, Value2 = addOn ? 2 : 1,
            }, false);
            _server.SendBalance(seat.Account, Summary.Currency);
            return true;
        }

        /// <summary>
        /// The late registration ends: those busted during it are placed now between hands, else
        /// at the hand's end.
        /// </summary>
        private void CloseRegistration()
        {
            Summary.Status2 = TournamentStatus2.RunningRegistrationClosed;
            if (_table.InHand || _rebuyPending.Count > 0)
                _server.TournamentChanged(this);
            else
                Eliminate(new List<Seat>());
        }

        /// <summary>
        /// Busted players are placed by their stacks at the hand start, below those still in.
        /// During the late registration they leave the table, are offered a re-entry
        /// (AskPlayerReEntry: Value = re-entries used) and are placed once it closes. The last one
        /// left wins when nobody can enter any more.
        /// </summary>
        private void Eliminate(List<Seat> busted)
        {
            busted = busted.OrderByDescending(seat => seat.StartStack).ToList();
            if (LateOpen)
            {
                foreach (Seat seat in busted.Where(_ => Summary.OptionReEntry))
                    _server.Send(seat.Account, new ServerMsg(ServerMsgType.AskPlayerReEntry)
                    {
                        IdTournament = Summary.Id, IdPlayer = seat.Account.Id,
                        Value = _reEntries.GetValueOrDefault(seat.Account.Id),
                    });
                busted.ForEach(_table.StandUp);
                _lateBusted.InsertRange(0, busted);
                busted.Clear();
            }
            else
            {
                busted.AddRange(_lateBusted);
                _lateBusted.Clear();
            }
            int alive = _table.Seats.Count(seat =>
                seat != null && (seat.Player.Money > 0 || _rebuyPending.Contains(seat)));
            int place = alive;
            foreach (Seat seat in busted)
                Finish(seat, ++place);
            Summary.NbPlayersActive = alive;
            if (alive > 1 && _rebuyPending.Count == 0 && !LateOpen && Deal())
                return;
            if (alive > 1 || _rebuyPending.Count > 0 || LateOpen)
            {
                _server.TournamentChanged(this);
                _table.TryStart();
                return;
            }
            Seat winner = _table.Seats.FirstOrDefault(seat => seat != null);
            if (winner != null)
                Finish(winner, 1);
            Complete();
        }

        #endregion

        #region The end

        /// <summary>
        /// SetMakeDeal: Value 1 agrees, 0 refuses (no deal in this tournament); the deal is made
        /// between hands.
        /// </summary>
        public void MakeDeal(Account account, bool agree)
        {
            if (!_dealAsked || _dealRefused || !Summary.IsRunning() || _table.FindSeat(account) == null)
                return;
            _dealRefused = !agree;
            _dealAgreed.Add(account);
            if (!_table.InHand && _rebuyPending.Count == 0)
                Deal();
        }

        /// <summary>
        /// Between hands, with two left and nobody to come: AskMakeDeal (IdTournament) to both,
        /// once. Once all still in agreed, the payouts of the places still open are shared
        /// equally (the odd chips to the biggest stack), places by chip count.
        /// </summary>
        private bool Deal()
        {
            List<Seat> left = _table.Seats.Where(seat => seat != null)
                .OrderByDescending(seat => seat.Player.Money).ToList();
            if (!_dealAsked && left.Count == 2)
            {
                _dealAsked = true;
                left.ForEach(seat => _server.Send(seat.Account,
                    new ServerMsg(ServerMsgType.AskMakeDeal) { IdTournament = Summary.Id }));
            }
            if (!_dealAsked || _dealRefused || !left.All(seat => _dealAgreed.Contains(seat.Account)))
                return false;
            long shared = Payouts().Take(left.Count).Sum();
            for (int i = 0; i < left.Count; i++)
                Finish(left[i], i + 1, shared / left.Count + (i == 0 ? shared % left.Count : 0));
            Complete();
            return true;
        }

        /// <summary>
        /// The tournament is over: lobbies told, its table closed, a fresh one opens.
        /// </summary>
        private void Complete()
        {
            Stop();
            Summary.Status = TournamentStatus.Completed;
            Summary.Status2 = TournamentStatus2.Completed;
            _ended = DateTime.UtcNow;
            _server.TournamentChanged(this);
            _server.RemoveTable(_table);
            _server.AddTournament(_template);
        }

        /// <summary>
        /// TournamentEndResult: Value = place, Value2 = prize (credited: the place's payout or the
        /// deal's share); a loser leaves the table.
        /// </summary>
        private void Finish(Seat seat, int place, long? deal = null)
        {
            List<long> payouts = Payouts();
            long prize = deal ?? (place <= payouts.Count ? payouts[place - 1] : 0);
            PlayerInfo standing = _standings[seat.Account.Id];
            standing.PositionEnded = place;
            standing.EndingPrice = prize;
            standing.NbChips = seat.Player.Money;
            _table.Tell(seat.Account, new ServerMsg(ServerMsgType.TournamentEndResult)
            {
                IdPlayer = seat.Account.Id, Value = place, Value2 = prize,
            });
            _server.Credit(seat.Account, Summary.Currency, prize, TransactionLineType.TournamentWinner);
            _server.SendBalance(seat.Account, Summary.Currency);
            if (place > 1)
            {
                standing.IdTable = 0;
                _table.StandUp(seat);
            }
        }

        #endregion
    }
}
