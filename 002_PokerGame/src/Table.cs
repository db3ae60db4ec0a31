/*
 * Keeps the client-side state of one poker table, either a ring game built from a TableSummary or
 * a tournament table built from a Tournament, and answers game settings from whichever of the two
 * exists, with server overrides taking precedence. Server messages go through ProcessMessage. A
 * message carrying a TableInfo replaces the snapshot, and every other message edits that snapshot
 * and its players under a lock before listeners and the engine are notified. When a message names
 * a player the snapshot lacks, the table asks the server for full details and drops messages until
 * a new snapshot arrives. Seat ranks are mapped to on-screen positions through per-size tables of
 * disabled positions, and a debug mode fills the table with random players, cards and pots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CustomChromeLibrary;
using PokerGameServer;

namespace PokerGame
{
    public class Table : INotifyPropertyChanged
    {
        /// <summary>
        /// Only the ring constructor creates the logger, so on tournament tables it stays null and
        /// every use goes through the null-conditional operator.
        /// </summary>
        private readonly HandLogger _handLogger;
        /// <summary>
        /// Recreated on each HandStart and filled by HandStartWithPlayers in the order the ids
        /// arrive. HandStartPlayerBalances relies on that order to pair balances by index. It is
        /// null until the first HandStart.
        /// </summary>
        private IList<Player> _playersPlayingHand;
        /// <summary>
        /// Set from HandStart's Value2 and left alone afterwards, unlike NbPlayerPlayingTheHand,
        /// which folds decrease.
        /// </summary>
        public int NbPlayersStartOfHand;
        /// <summary>
        /// The override fields are copied from every incoming TableInfo, possibly as null, and are
        /// also set by VariantChanged and LimitChanged messages. While non-null they win over the
        /// summary values in Variant and Limit.
        /// </summary>
        private VariantType? _variantOverride;
        private LimitType? _limitOverride;
        private readonly TableSummary _ringSummary;
        private long _Blind;
        private long _Ante;
        private OnTableMsgHandler _onTableMsg;
        /// <summary>
        /// Set when a missing player triggers a detail request. It is cleared only when a message
        /// carrying Info arrives, and until then every message without Info is dropped.
        /// </summary>
        private bool _reSyncInProgress;
        private DateTime _dateLastResyncDate = DateTime.MinValue;

        /// <summary>
        /// Ring table: the summary supplies the id and the game settings, and Tour stays null, so
        /// IsTournament is false.
        /// </summary>
        public Table(TableSummary ringSummary, CPGE cpge)
        {
            _ringSummary = ringSummary;
            Engine = cpge;
            Id = ringSummary.Id;
            _handLogger = new HandLogger();
        }

        /// <summary>
        /// Tournament table: _ringSummary stays null, so SummaryRing returns null and every setting
        /// is read from Tour.Summary. No hand logger is created here.
        /// </summary>
        public Table(int idTable, Tournament mtt, CPGE cpge)
        {
            Id = idTable;
            Tour = mtt;
            Engine = cpge;
            BlindCurrent = mtt.Summary.Blind;
            _Ante = mtt.Summary.Ante;
        }

        private CPGE Engine { get; set; }
        public Tournament Tour { get; private set; }
        public TableInfo Info { get; set; }
        public bool IsReplay { get; set; }

        public int Id { get; set; }

        public bool IsRaceTrack { get; set; }

        /// <summary>
        /// Delegates to the engine, so it reflects the signed-in user and not anything stored on
        /// the table.
        /// </summary>
        public int MyId
        {
            get { return Engine.MyId; }
        }

        public bool IsTournament
        {
            get { return Tour != null; }
        }

        public Currency Currency
        {
            get { return (Tour != null) ? Tour.Summary.Currency : SummaryRing.Currency; }
        }

        public TableType Type
        {
            get { return (Tour != null) ? Tour.Summary.Type : SummaryRing.Type; }
        }

        /// <summary>
        /// Tournament chips are always reported as Currency.Tournament, whatever currency the
        /// tournament summary holds.
        /// </summary>
        public Currency CurrencyPlay
        {
            get { return (Tour != null) ? Currency.Tournament : Currency; }
        }

        public bool IsFast
        {
            get { return ((Tour != null) ? Tour.Summary.IsFast : SummaryRing.IsFast); }
        }

        /// <summary>
        /// Picks the fast or normal time from local settings each time it is read, so a settings
        /// change applies to the next read.
        /// </summary>
        public int TimeToPlay
        {
            get { return IsFast ? SettingsLocal.Current.TimeToPlayFast : SettingsLocal.Current.TimeToPlayNormal; }
        }

        /// <summary>
        /// An override from the server snapshot or from a LimitChanged message takes precedence.
        /// Otherwise the tournament summary or the ring summary decides.
        /// </summary>
        public LimitType Limit
        {
            get
            {
                if (_limitOverride != null) return _limitOverride.Value;
                return ((Tour != null) ? Tour.Summary.Limit : SummaryRing.Limit);
            }
        }

        public VariantType Variant
        {
            get
            {
                if (_variantOverride != null) return _variantOverride.Value;
                return ((Tour != null) ? Tour.Summary.Variant : SummaryRing.Variant);
            }
        }

        public bool IsHiLo
        {
            get { return IsTournament ? Tour.Summary.IsHiLo : SummaryRing.IsHiLo; }
        }

        /// <summary>
        /// Derived from the effective Variant, so it follows a VariantChanged override.
        /// </summary>
        public int NbCards
        {
            get { return PokerGameServer.VariantTypeUtil.NbCards(Variant); }
        }

        public string Name
        {
            get { return (Tour != null) ? Tour.Summary.Name : SummaryRing.Name; }
        }

        /// <summary>
        /// For ring tables this reads MaxPlayers, which a HandStart message may overwrite. The
        /// seat-mapping code below indexes its tables with this value.
        /// </summary>
        public int NbSeats
        {
            get { return IsTournament ? Tour.Summary.TournamentNbSeatsPerTable : _ringSummary.MaxPlayers; }
        }

        public TableSummary SummaryRing
        {
            get { return _ringSummary; }
        }

        /// <summary>
        /// In a tournament a stored blind of zero falls back to BlindStart, so a table that never
        /// received a level still shows the starting blind. Ring tables ignore the stored value and
        /// always read the summary. The setter raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public long BlindCurrent
        {
            get
            {
                return IsTournament ? (_Blind == 0 ? Tour.Summary.BlindStart : _Blind) : SummaryRing.Blind;
            }
            set
            {
                if (_Blind != value)
                {
                    _Blind = value;
                    OnPropertyChanged("BlindCurrent");
                }
            }
        }

        /// <summary>
        /// For tournaments this builds small/big/ante from BlindCurrent, doubling it for the big
        /// blind. For example, blind 50 and ante 10 give the parts 50, 100 and 10, and the ante
        /// part is left out when it is zero.
        /// </summary>
        public string BlindStr
        {
            get
            {
                if (IsTournament)
                {
                    string blinds = string.Format("{0}/{1}", Formatting.FormatNumberWithUnit(BlindCurrent, Currency.Tournament, FormatingMode.None),
                                                             Formatting.FormatNumberWithUnit(BlindCurrent * 2, Currency.Tournament, FormatingMode.None));
                    if (_Ante != 0)
                        blinds += "/" + Formatting.FormatNumberWithUnit(_Ante, Currency.Tournament, FormatingMode.None);
                    return blinds;
                }
                return SummaryRing.BlindsStr;
            }
        }

        /// <summary>
        /// Unlike BlindCurrent, this always gives the tournament's starting blind. The debug chip
        /// generator scales by it.
        /// </summary>
        public long Blind
        {
            get { return Tour != null ? Tour.Summary.BlindStart : SummaryRing.Blind; }
        }

        /// <summary>
        /// Counts players still in the hand. It is recomputed from card holders when a snapshot
        /// arrives, set from HandStart's Value2, and decremented on each Fold. ChanceToWin passes
        /// it on.
        /// </summary>
        public int NbPlayerPlayingTheHand { get; set; }
        /// <summary>
        /// Requires Info to be set. Only the four betting-street statuses count as a hand in
        /// progress.
        /// </summary>
        public bool IsHandCurrentlyPlaying
        {
            get
            {
                return Info.Status == GameStatus.PreFlop ||
                    Info.Status == GameStatus.Flop ||
                    Info.Status == GameStatus.River ||
                    Info.Status == GameStatus.Turn;
            }
        }

        /// <summary>
        /// Adds pots already collected to bets still in front of players. The sum is valid between
        /// MoveToPot messages, which shift bets into the pots.
        /// </summary>
        public long Total
        {
            get { return PotsOnTable + RunningPot; }
        }

        public long PotBet
        {
            get { return Info.PotBet; }
        }

        /// <summary>
        /// Returns 0 before any snapshot. It locks on the table, the same lock ProcessMessage holds
        /// while editing PotsDetails, so the sum never sees a half-updated list.
        /// </summary>
        private long PotsOnTable
        {
            get
            {
                if (Info == null)
                    return 0;

                lock (this)
                    return Info.PotsDetails.Sum(p => p.Amount);
            }
        }

        /// <summary>
        /// Sums each seated player's bet on the current street. Empty seats are null and skipped.
        /// MoveToPot and HandStart reset these bets to zero.
        /// </summary>
        public long RunningPot
        {
            get
            {
                long sum = 0;
                foreach (var player in Info.Players)
                {
                    if (player != null)
                        sum += player.MoneyBid;
                }
                return sum;
            }
        }

        /// <summary>
        /// Looked up by id on each access, so it is null before a snapshot exists or when the user
        /// is not seated.
        /// </summary>
        public Player Me
        {
            get { return FindPlayer(MyId); }
        }

        public delegate void OnTableMsgHandler(Table table, ServerMsg msg, Player me);
        /// <summary>
        /// The add accessor skips a handler that is already in the invocation list, so subscribing
        /// twice still delivers each message once.
        /// </summary>
        public event OnTableMsgHandler OnTableMsg
        {
            add { if (_onTableMsg == null || !_onTableMsg.GetInvocationList().Contains(value)) _onTableMsg += value; }
            remove { if (_onTableMsg != null) _onTableMsg -= value; }
        }

        /// <summary>
        /// Handles the message at once on the caller's thread, using the given sender as the
        /// engine.
        /// </summary>
        internal void QueueMessage(ServerMsg msg, CPGE sender)
        {
            ProcessMessage(msg, sender);
        }

        /// <summary>
        /// The order matters. A snapshot is applied first, resync state and missing players are
        /// checked next, the message is then applied under the lock, and listeners run last so they
        /// see the updated state. Any exception is logged and swallowed, and in that case no
        /// listener is notified.
        /// </summary>
        public void ProcessMessage(ServerMsg msg, CPGE cpge)
        {
            try
            {
                if (msg.Info != null)
                {
                    // A full snapshot ends any pending resync. The new Info is the state every
                    // later message edits, and the variant and limit overrides are re-read from
                    // it.
                    _reSyncInProgress = false;
                    Info = msg.Info;
                    _variantOverride = Info.VariantOverride;
                    _limitOverride = Info.LimitOverride;
                    // Counts seated players who have not folded and hold at least one card. In a
                    // snapshot taken between hands this gives zero.
                    NbPlayerPlayingTheHand = msg.Info.Players.Count(p2 => p2 != null && !p2.HasFold && p2.Cards != null && p2.Cards.Count > 0);
				}
				else if (_reSyncInProgress)
				{
					// While waiting for the requested table detail, messages without a snapshot
					// are discarded entirely, including their notification to listeners.
					return;
				}

                // Without any snapshot there is nothing to update, so the message is ignored and
                // listeners are not called.
                if (Info == null)
                    return;

                // Pot details carried by any message replace the current list wholesale.
                if (msg.Pots != null)
                    Info.PotsDetails = msg.Pots;

                Player player = null;
                // The player is looked up only for messages addressed to this table that name a
                // player. For other messages, player stays null.
                if (msg.IdPlayer != 0 && msg.IdTable == Id)
                {
                    player = FindPlayer(msg.IdPlayer);

                    // These message types may legitimately name someone not yet seated or already
                    // gone, as may messages about the user. Any other unknown player means the
                    // snapshot is stale, so the table requests a resync and drops the message.
                    if (player == null && msg.Type != ServerMsgType.PlayerTakeSeat
                        && msg.Type != ServerMsgType.PlayerWaiting 
                        && msg.Type != ServerMsgType.TournamentEndResult 
                        && msg.Type != ServerMsgType.MTTTableAssigned 
                        && msg.Type != ServerMsgType.TimeBankStatus 
                        && msg.IdPlayer != MyId
                        && msg.Type != ServerMsgType.PlayerLeave 
                        )
                    {
                        ReportMissingPlayerAndResyncTable(msg);
                        return;
                    }
                }

                // The same lock guards PotsOnTable, so pot readers wait until this message is
                // fully applied.
                lock (this)
                {
                    switch (msg.Type)
                    {
                        case ServerMsgType.EndOfHand:
                            // Clearing the pots at hand end makes PotsOnTable and Total drop to
                            // zero until new pots arrive.
                            Info?.PotsDetails?.Clear();
                            break;

                        case ServerMsgType.BlindLevel:
                            // Value2 is the new blind and Value3 the new ante. Setting
                            // BlindCurrent raises PropertyChanged when the blind changes.
                            BlindCurrent = msg.Value2;
                            _Ante = msg.Value3;
                            break;

                        case ServerMsgType.RunningTwice:
                            if (Info != null)
                                Info.RunningTwice = true;
                            break;

                        case ServerMsgType.VariantChanged:
                            // Value holds the enum number. The override lasts until the next
                            // snapshot replaces it.
                            _variantOverride = (VariantType)msg.Value;
                            break;

                        case ServerMsgType.LimitChanged:
                            _limitOverride = (LimitType)msg.Value;
                            break;

                        case ServerMsgType.PlayerSetRunItTwice:
                            // A Value of 1 means on; any other value means off.
                            if (player != null)
                                player.RunItTwice = (msg.Value == 1);
                            break;

                        case ServerMsgType.TimeBankStatus:
                            if (player != null)
                                player.TimeBank = (int)msg.Value;
                            break;

                        case ServerMsgType.MTTTableAssigned:
                            // This message changes nothing here. It is only forwarded to
                            // listeners.
                            break;

                        case ServerMsgType.GameStart:
                            // Only ring summaries are marked started. On tournament tables
                            // SummaryRing is null, which this check avoids.
                            if (Type == TableType.Ring)
                                SummaryRing.Started = true;
                            break;

                        case ServerMsgType.HandStart:
                            // Starts a fresh list for HandStartWithPlayers and moves the status to
                            // preflop. Re-entering the lock at the next step is allowed, because a
                            // thread may lock an object it already holds.
                            _playersPlayingHand = new List<Player>();
                            Info.Status = GameStatus.PreFlop;

                            lock (this)
                            {
                                Info.PublicCards.Clear();
                                Info.PotsDetails.Clear();
                            }

                            Info.HandNumber = (int)msg.Value;
                            Info.CurrentPlayerTurn = 0;
                            Info.RunningTwice = false;

                            // for RING games the number of players playing the hand is not known
                            // and can change after to join before the bb
                            if (!IsTournament)
                                if (msg.Values != null && msg.Values.Count >= 2)
                                    SummaryRing.MaxPlayers = (int)msg.Values[1];

                            // Value2 is the count of players dealt in. Both counters start equal,
                            // and only the playing count drops with folds.
                            NbPlayersStartOfHand = NbPlayerPlayingTheHand = (int)msg.Value2;

                            // Clears bets, folds and cards from the previous hand, so RunningPot
                            // starts at zero and stale cards are not shown.
                            foreach (var p in Info.Players)
                            {
                                if (p != null)
                                {
                                    p.MoneyBid = 0;
                                    p.MoneyBidTotal = 0;
                                    p.HasFold = false;
                                    p.Cards = null;
                                }
                            }
                            break;

                        case ServerMsgType.CommunityCards:
                            // The board is cleared first, so the message's cards replace it rather
                            // than extend it.
                            Info.PublicCards.Clear();
                            AddPublicCards(msg);
                            break;

                        case ServerMsgType.GameStatusChanged:
                            // Value carries the new status. Returning to WaitingPlayers clears the
                            // board and each player's bet, fold flag and cards, but leaves
                            // MoneyBidTotal as it is.
                            Info.Status = (GameStatus)msg.Value;

                            if (Info.Status == GameStatus.WaitingPlayers)
                            {
                                Info.PublicCards.Clear();
                                foreach (var p in Info.Players)
                                {
                                    if (p != null)
                                    {
                                        p.MoneyBid = 0;
                                        p.HasFold = false;
                                        p.Cards = null;
                                    }
                                }
                            }

                            // A status change may also carry board cards, which are appended to
                            // whatever board remains.
                            AddPublicCards(msg);
                            break;

                        case ServerMsgType.HandStartWithPlayers:
                            // Each id in Values is resolved to a seated player and appended in
                            // order. An id not found is logged and skipped.
                            foreach (long idPlayer in msg.Values)
                            {
                                int id = (int)idPlayer;
                                var p = FindPlayer(id);
                                if (p != null)
                                    _playersPlayingHand.Add(p);
                                else
                                    HandLogger.LogError(string.Format("Missing player #{0} on hand start!", id), Info, Engine);
                            }
                            break;

                        case ServerMsgType.HandStartPlayerBalances:
                            // The balance at index i goes to the i-th player added by
                            // HandStartWithPlayers. Balances beyond the list's length are ignored.
                            for (int i = 0; i < msg.Values.Count; i++)
                            {
                                long money = msg.Values[i];
                                if (i < _playersPlayingHand.Count)
                                    _playersPlayingHand[i].Money = money;
                            }
                            break;

                        case ServerMsgType.Fold:
                            {
                                // A fold from an unknown player is logged and the method returns,
                                // so listeners do not hear about it.
                                if (player == null)
                                {
                                    HandLogger.LogError(string.Format("Missing player '{0}' #{1}", msg.PlayerData?.Name ?? "???", msg.IdPlayer), Info, Engine);
                                    return;
                                }

                                // Folding drops the cards, which also removes the player from the
                                // card-holder count used when a snapshot arrives.
                                player.HasFold = true;
                                player.Cards = null;

                                NbPlayerPlayingTheHand--;
                                // The player leaves the per-hand list only when hand logging is
                                // enabled, since that list feeds the hand logger.
                                if (HandLogger.EnableHandLogging && _playersPlayingHand != null)
                                    if (_playersPlayingHand.Contains(player))
                                        _playersPlayingHand.Remove(player);

                                break;
                            }

                        case ServerMsgType.BidAnte:
                        case ServerMsgType.BidSmallBlind:
                        case ServerMsgType.BidBigBlind:
                        case ServerMsgType.BidCheck:
                        case ServerMsgType.BidBet:
                        case ServerMsgType.BidCall:
                        case ServerMsgType.BidRaise:
                        case ServerMsgType.BidAllIn:
                            {
                                if (player == null)
                                {
                                    Debug.Assert(false);
                                    ReportMissingPlayerAndResyncTable(msg);
                                    return;
                                }

                                // Value is the player's bet on this street and Value2 the stack
                                // left. Both are overwritten rather than added to.
                                player.MoneyBid = msg.Value;
                                player.Money = msg.Value2;
                                // Setting the turn to -1 marks that nobody is to act until the
                                // next PlayerTurnChange.
                                Info.CurrentPlayerTurn = -1;

                                // A big-blind post moves the big-blind flag to this player and
                                // clears it on every other seat.
                                if (msg.Type == ServerMsgType.BidBigBlind)
                                {
                                    foreach (var p in Info.Players)
                                        if (p != null)
                                            p.IsBigBlind = (p.Id == msg.IdPlayer);
                                }
                            }
                            break;

                        case ServerMsgType.Dealer:
                            // Marks only the named player as dealer and clears the flag on every
                            // other seat.
                            foreach (var p in Info.Players)
                                if (p != null)
                                    p.IsDealer = (p.Id == msg.IdPlayer);
                            break;

                        case ServerMsgType.PlayerTurnChange:
                            {
                                // Values must hold at least four entries, because index 3 is read
                                // without a check. Index 4 is optional and updates HighestBet only
                                // when present.
                                Info.CurrentPlayerTurn = msg.IdPlayer;
                                
                                Info.MinimunBid = msg.Value;
                                Info.MinimunRaise = msg.Value2;
                                Info.MaximumBid = msg.Value3;
                                Info.PotBet = msg.Values[3];
                                if (msg.Values.Count >= 5)
                                    Info.HighestBet = msg.Values[4];

                                // A zero id updates only the table-level limits. A named player
                                // who cannot be found triggers a resync and the message is
                                // dropped.
                                if (msg.IdPlayer != 0)
                                {
                                    if (player == null
                                     )
                                    {
                                        ReportMissingPlayerAndResyncTable(msg);
                                        return;
                                    }
                                    // Values[0] is the acting player's stack and Values[1] that
                                    // player's bet, refreshed on every turn change.
                                    player.Money = msg.Values[0];
                                    player.MoneyBid = msg.Values[1];
                                }

                                // The hand is logged at each turn change. The call is skipped when
                                // the logger is null, as it is on tournament tables.
                                if (HandLogger.EnableHandLogging)
                                    _handLogger?.LogHand(this, msg, cpge, _playersPlayingHand);
                            }
                            break;

                        case ServerMsgType.SendCardHidden:
                            if (player == null)
                            {
                                Debug.Assert(false);
                                ReportMissingPlayerAndResyncTable(msg);
                                return;
                            }

                            // Hidden cards are appended to what the player already holds. When
                            // AllCards is present it then replaces the whole list.
                            if (player.Cards == null)
                                player.Cards = new List<Card>();
                            player.Cards.AddRange(msg.Cards);

                            if (msg.AllCards != null)
                                player.Cards = msg.AllCards;
                            break;

                        case ServerMsgType.SendAllCardsToPlayer:
                            if (player == null)
                            {
                                Debug.Assert(false);
                                ReportMissingPlayerAndResyncTable(msg);
                                return;
                            }
                                // The message's cards replace the player's hand outright.
                                player.Cards = msg.Cards;
                            break;

                        case ServerMsgType.ReturnBackMoney:
                            // Uncalled chips come back: Value is subtracted from the bet and
                            // Value2 is the new stack. A player not found here changes nothing,
                            // and the message still reaches the listeners.
                            if (player != null)
                            {
                                player.Money = msg.Value2;
                                player.MoneyBid -= msg.Value;
                            }
                            break;

                        case ServerMsgType.MoveToPot:
                            // Each street bet moves into MoneyBidTotal and is zeroed. After this,
                            // RunningPot is 0 and Total rests on the pots.
                            Info.CurrentPlayerTurn = -1;
                            foreach (var p in Info.Players)
                            {
                                if (p != null)
                                {
                                    p.MoneyBidTotal += p.MoneyBid;
                                    p.MoneyBid = 0;
                                }
                            }
                            break;

                        case ServerMsgType.PotResult:
                            // Each winner's share is added to that player's stack. Winners who are
                            // not seated are skipped.
                            foreach (PlayerHand ws in msg.Pot.Winners)
                            {
                                var p = FindPlayer(ws.IdPlayer);
                                if (p != null)
                                    p.Money += ws.MoneyWin;
                            }
                            break;

                        case ServerMsgType.PlayerTakeSeat:
                            // The seat index is the player's Rank, and a player already on that
                            // seat is overwritten. When the user sits down, the auto-reload
                            // preference is sent at once.
                            Info.Players[msg.PlayerData.Rank] = msg.PlayerData;
                            if (msg.IdPlayer == MyId)
                                SendAutoReloadPreference();
                            break;

                        case ServerMsgType.PlayerLeave:
                            if (player != null)
                            {
                                // Empties the seat. When the leaving player is the user, the hand
                                // log is deleted.
                                Info.Players[player.Rank] = null;
                                if (player.Id == cpge.MyId)
                                    _handLogger?.DeleteLog();
                            }
                            break;

                        case ServerMsgType.PlayerStatus:
                            if (player == null)
                            {
                                Debug.Assert(false);
                                ReportMissingPlayerAndResyncTable(msg);
                                return;
                            }
                                // Value carries the new status.
                                player.Status = (PlayerStatus)msg.Value;
                            break;

                        case ServerMsgType.PlayerBuyChips:
                            if (player == null)
                            {
                                Debug.Assert(false);
                                ReportMissingPlayerAndResyncTable(msg);
                                return;
                            }
                            // Value is the new stack, not the amount bought.
                            player.Money = msg.Value;
                            break;

                        case ServerMsgType.PlayerWaiting:
                            // Updates the waiting list. It runs even for players who are not
                            // seated, since this type is exempt from the missing-player check.
                            ProcessPlayerWaiting(msg);
                            break;

                        case ServerMsgType.RevealCard:
                            if (player == null)
                            {
                                Debug.Assert(false);
                                ReportMissingPlayerAndResyncTable(msg);
                                return;
                            }
                            // Revealed cards replace the player's whole hand.
                            player.Cards = msg.Cards;
                            break;

						case ServerMsgType.HandType:
							break;

						default:
                            break;
                    }
                }

                // Listeners run after the state change so they read updated values. Me is looked
                // up at this moment.
                _onTableMsg?.Invoke(this, msg, Me);
                // The engine event is raised only for messages addressed to this table, while the
                // table's own listeners get every message that reaches this point.
                if (msg.IdTable == Id)
                    cpge.RaiseEvent(msg);
            }
            catch (Exception e)
            {
                // Any failure while applying a message is logged with the message text and not
                // rethrown, so one bad message does not stop later ones.
                ExceptionLog.Log(string.Format("ProcessMessage {0}", msg), e, false);
            }
        }

        /// <summary>
        /// Does nothing when the message has no cards, even if AllCards is present.
        /// </summary>
        private void AddPublicCards(ServerMsg msg)
        {
            List<Card> cards = msg.Cards;
            if (cards == null)
                return;

            Info.PublicCards.AddRange(cards);
            // The board is extended with Cards first. A full AllCards list then replaces it, so
            // the board matches the server's complete list.
            if (msg.AllCards != null)
                Info.PublicCards = msg.AllCards;
        }
        
        /// <summary>
        /// Sends at most one detail request per resync. Later misses while the flag is set return
        /// before logging.
        /// </summary>
        private void ReportMissingPlayerAndResyncTable(ServerMsg msg)
		{
			if (_reSyncInProgress)
				return;


			string reason = string.Format("Missing player '{0}' #{1} on {2}", msg.PlayerData?.Name ?? "???", msg.IdPlayer, msg);

			_reSyncInProgress = true;
			// Requests the full table detail by id. A message carrying Info then replaces the
			// snapshot and clears the flag.
			Engine.Send(new ClientMsg { Type = ClientMsgType.GetTableDetail, IdTable = this.Id });

			HandLogger.LogError(reason, Info, Engine);
		}
		#region Settings
		/// <summary>
		/// Sends only when both the trigger and the add-to choices are set, each as its integer
		/// enum value in Value2 and Value3.
		/// </summary>
		public void SendAutoReloadPreference()
        {
            if (SettingsUser.Current.AutoRebuyTriggerChoice != null && SettingsUser.Current.AutoRebuyAddChipsToChoice != null)
            {
                Engine.Send(new ClientMsg()
                {
                    Type = ClientMsgType.SetAutoReload,
                    IdTable = this.Id,
                    Value2 = (int)SettingsUser.Current.AutoRebuyTriggerChoice,
                    Value3 = (int)SettingsUser.Current.AutoRebuyAddChipsToChoice
                });
            }
        }
        #endregion Settings

        /// <summary>
        /// Value 1 adds the player to the waiting list and any other value removes the player.
        /// Info's list is created on first use.
        /// </summary>
        private void ProcessPlayerWaiting(ServerMsg msg)
        {
            if (Info.IdPlayersWaiting == null)
                Info.IdPlayersWaiting = new List<int>();

            if (msg.Value == 1)
                Info.IdPlayersWaiting.Add(msg.IdPlayer);
            else
                Info.IdPlayersWaiting.Remove(msg.IdPlayer);

            // Only ring tables have a summary. Text holds the waiting names separated by commas,
            // so "a,b" gives two names, and an empty count or blank text clears the names.
            if (SummaryRing != null)
            {
                SummaryRing.WaitingList = Info.IdPlayersWaiting.Count;
                if (SummaryRing.WaitingList == 0 || string.IsNullOrWhiteSpace(msg.Text))
                    SummaryRing.WaitingListName = null;
                else
                    SummaryRing.WaitingListName = new List<string>(msg.Text.Split(','));
            }
        }

        /// <summary>
        /// Returns null without a snapshot. Otherwise it returns the first seated player whose Id
        /// matches.
        /// </summary>
        public Player FindPlayer(int idPlayer)
        {
            if (Info == null)
                return null;

            return Info.Players.Find(p => p != null && p.Id == idPlayer);
        }

        /// <summary>
        /// An unknown player falls back to "#" and the id, so id 42 gives "#42".
        /// </summary>
        public string FindPlayerName(int idPlayer)
        {
            var p = FindPlayer(idPlayer);
            return (p != null) ? p.Name : "#" + idPlayer;
        }

        #region Chance to Win

        /// <summary>
        /// When the hand is run twice, the better of the two hands is used.
        /// </summary>
        public double ChanceToWin(out Hand hand, double maxTime = 1.0)
        {
            // The user must be seated and not folded, otherwise the hand is null and the chance is
            // 0.
            if (Me == null || Me.HasFold)
            {
                hand = null;
                return 0;
            }
            // Both second-run boards are used only when the first one has cards. Otherwise the
            // normal board below is used.
            if (Info.RunningTwice)
            {
                if (Info.CommunityCardsR2T1?.Count > 0)
                {
                    Hand h1 = new Hand(Variant, IsHiLo);
                    if (Me.Cards != null)
                        h1.PlayerCards.AddRange(Me.Cards);
                    h1.PublicCards.AddRange(Info.CommunityCardsR2T1);
                    h1.Analyse(); // needed for IsBetterThan 

                    Hand h2 = new Hand(Variant, IsHiLo);
                    if (Me.Cards != null)
                        h2.PlayerCards.AddRange(Me.Cards);
                    h2.PublicCards.AddRange(Info.CommunityCardsR2T2);
                    h2.Analyse(); // needed for IsBetterThan 

                    // The better of the two analysed hands is kept and returned through the out
                    // parameter, and its odds are computed against the current count of players
                    // still in the hand.
                    hand = h1.IsBetterThan(h2) ? h1 : h2;
                    return hand.ChanceToWin(NbPlayerPlayingTheHand, maxTime);
                }
            }

            // Builds the hand from the user's cards and the current board. Either may be missing,
            // giving a hand with fewer cards.
            hand = new Hand(Variant, IsHiLo);
            if (Me.Cards != null)
                hand.PlayerCards.AddRange(Me.Cards);
            if (Info.PublicCards != null)
                hand.PublicCards.AddRange(Info.PublicCards);

            // needed when starting the app for replaying an hand without the analysing the hand
            hand.Analyse();

            return hand.ChanceToWin(NbPlayerPlayingTheHand, maxTime);
        }
		#endregion

		#region Oval vs RaceTrack
		/// <summary>
		/// One set per table size, indexed by seat count minus 2. Each set lists the screen
		/// positions left empty, out of positions 0 to 9. For 4 seats, index 2 disables 1, 2, 4, 6,
		/// 7 and 9, leaving 0, 3, 5 and 8.
		/// </summary>
		static readonly HashSet<int>[] DisabledSeatOval =
        {
            new HashSet<int>() { 0, 1, 2, 3, 5, 6, 7, 8 }, // assuming that there is a prefered seat, we only have 2 player facing each other.
            new HashSet<int>() { 1, 2, 4, 5, 6, 8, 9 },    // dealer is seat 4, the prefered seat is 1
            new HashSet<int>() { 1, 2, 4, 6, 7, 9 },
            new HashSet<int>() { 1, 2, 4, 6, 9 },
            new HashSet<int>() { 0, 3, 5, 8 },             // dealer is seat 4, the prefered seat is 3
            new HashSet<int>() { 1, 2, 6 },
            new HashSet<int>() { 4, 9 },
            new HashSet<int>() { 6 },
            new HashSet<int>()                             // No 10 man
		};

		/// <summary>
		/// The race-track layout is chosen instead of the oval one when IsRaceTrack is true, and it
		/// is indexed the same way.
		/// </summary>
		static readonly HashSet<int>[] DisabledSeatRacetrack =
        {
            new HashSet<int>() { 0, 1, 2, 3, 5, 6, 7, 8 }, // assuming that there is a prefered seat, we only have 2 player facing each other.
            new HashSet<int>() { 1, 2, 4, 5, 6, 8, 9 },    // dealer is seat 4, the prefered seat is 1
            new HashSet<int>() { 1, 2, 4, 6, 7, 9 },
            new HashSet<int>() { 1, 2, 4, 6, 9 },
            new HashSet<int>() { 0, 3, 5, 8 },             // dealer is seat 4, the prefered seat is 3
            new HashSet<int>() { 1, 2, 6 },
            new HashSet<int>() { 4, 9 },
            new HashSet<int>() { 6 },
            new HashSet<int>()                             // No 10 man
        };

        /// <summary>
        /// Requires NbSeats between 2 and 10, since it indexes the array with NbSeats - 2.
        /// </summary>
        private HashSet<int> DisabledSeats => (IsRaceTrack ? DisabledSeatRacetrack : DisabledSeatOval)[NbSeats - 2];

        /// <summary>
        /// Ten seats use every position, so nothing is disabled there.
        /// </summary>
        public bool IsSeatDisable(int position)
        {
            if (NbSeats == 10)
                return false;
            return DisabledSeats.Contains(position);
        }

        public int GetPositionFromRank(int rank)
        {
            // given a RANK, let's resolve its POSITION when some seat are inactive.
            // we do this by shifting the seat to put them all following the other's posision
            // eg: for 4, (6)7 8 9(0)(1)(2)(3) 4(5) will become 0 1 2 3 4(5)

            rank = (rank - SeatRankOffsetBecauseOfPreferedSeat() + NbSeats) % NbSeats;

            // After rotating by the preferred-seat offset, the method walks positions 0 to 9 and
            // counts down rank at each enabled one. With 4 seats and no offset, rank 2 passes
            // positions 0 and 3 and lands on position 5.
            var disableSeats = DisabledSeats;
            for (int position = 0; position < 10; position++)
            {
                if (!disableSeats.Contains(position))
                    rank--;

                if (rank < 0)
                    return position;
            }
            // Reached only when rank is not smaller than the number of enabled positions.
            throw new Exception("Doesn't make sense");
        }

        /// <summary>
        /// For example, with rank 3 and preferred seat 1 the offset is 2, so rank 3 rotates to 1
        /// and shows at position 3 on a 4-seat table. The offset is 0 when there is no preference
        /// or the user is not seated.
        /// </summary>
        int SeatRankOffsetBecauseOfPreferedSeat()
        {
            var prefered = SettingsUser.Current.GetPreferedSeat(NbSeats);
            if (prefered == null || Me == null)
                return 0;

            // Since the idea of prefered seat change is that my seat is on bottom
            return Me.Rank - prefered.Value;
        }

        /// <summary>
        /// Counts the enabled positions before the given one. For 4 seats, position 5 has positions
        /// 0 and 3 before it, giving rank 2, which inverts GetPositionFromRank.
        /// </summary>
        public int GetRankFromPosition(int position, bool adjustWithPreferedSeat = true)
        {
            // given a POSITION, let's resolve its RANK when some seat are inactive.
            // we do this by shifting the seat position to put them all following the other's posision
            // eg: for 4, 0 1 2 3 4(5) will become (6)7 8 9(0)(1)(2)(3) 4(5)
            // return -1 if the seat is inactive

            if (IsSeatDisable(position))
                return -1;

            var disableSeats = DisabledSeats;

            int rank = 0;

            for (int p = 0; p < position; p++)
            {
                if (!disableSeats.Contains(p))
                    rank++;
            }

            // Adds the same offset that GetPositionFromRank subtracts, and the modulo wraps the
            // result back into 0 to NbSeats-1.
            if (adjustWithPreferedSeat)
                rank += SeatRankOffsetBecauseOfPreferedSeat();
            return (rank + NbSeats) % NbSeats;
        }

        /// <summary>
        /// A disabled position has no seat and returns null. Otherwise the seat at the mapped rank
        /// is returned, which may itself be null.
        /// </summary>
        public Player GetPlayerAtPosition(int position)
        {
            int rank = GetRankFromPosition(position);
            if (rank == -1)
                return null;

            return Info.Players[rank];
        }

        /// <summary>
        /// Runs both mappings over every position and rank and discards the results. Only
        /// exceptions, such as the one from GetPositionFromRank, have an effect.
        /// </summary>
        public void Test()
        {
            for (int position = 0; position < 10; position++)
            {
                int rank = GetRankFromPosition(position);
                if (rank != -1)
                    GetPositionFromRank(rank);
            }

            for (int rank = 0; rank < NbSeats; rank++)
            {
                GetPositionFromRank(rank);
            }
        }
        #endregion

        /// <summary>
        /// The attribute applies to the compiler-generated backing field, keeping subscribers out
        /// of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #region Debug Fill Table

        public bool IsFillTable
        {
            get;
            set;
        }

        // Mode "FillTable"
        // used to show the race track with dynamic data for debug
        public void DebugFillTableWithAnything()
        {
            // Requires a snapshot. It fills empty seats with generated players whose ids start at
            // 1, and it keeps seats that are already occupied.
            IsFillTable = true;

            // Fill players
            for (int i = 0; i < NbSeats; i++)
            {
                var player = Info.Players[i];
                if (player == null)
                {
                    player = new Player();
                    player.Id = i + 1;
                    player.Rank = (byte)i;
                    player.Name = "Fill Player #" + player.Id;
                    player.Avatar = Avatar.GetRandomAvatar();
                    Info.Players[i] = player;
                }

                // Fill hand
                player.MoneyBid = GetRandomNumberOfChips();
                if (player.Cards == null)
                    player.Cards = new List<Card>();
                // Tops each hand up to NbCards cards with ranks 2 to 13, since Next(12) gives 0 to
                // 11, and with random suits. Duplicate cards are possible.
                for (int c = player.Cards.Count; c < NbCards; c++)
                {
                    player.Cards.Add(new Card(Util.Rnd.Next(12) + 2, (CardSuit)Util.Rnd.Next(4)));
                }
            }
            // Fill Cards
            if (Info.PublicCards == null)
                Info.PublicCards = new List<Card>();
            // The board is completed to five cards.
            for (int c = Info.PublicCards.Count; c < 5; c++)
            {
                Info.PublicCards.Add(new Card(Util.Rnd.Next(12) + 2, (CardSuit)Util.Rnd.Next(4)));
            }

            // Fill pots
            if (Info.PotsDetails == null)
                Info.PotsDetails = new List<PotDetail>();
            // Existing pots get fresh random amounts, and pots are added until there are three.
            // Each rake is 5% of its pot.
            for (int p = 0; p < Info.PotsDetails.Count; p++)
            {
                var amount = GetRandomNumberOfChips();
                Info.PotsDetails[p].Amount = amount;
                Info.PotsDetails[p].AmountRake = (long)(amount * 0.05);
            }
            for (int p = Info.PotsDetails.Count; p < 3; p++)
            {
                var amount = GetRandomNumberOfChips();
                Info.PotsDetails.Add(new PotDetail
                {
                    Amount = amount,
                    AmountRake = (long)(amount * 0.05)
                });
            }
        }

        /// <summary>
        /// Builds a two-digit number from digits 1 to 9, then appends up to two more digits, each
        /// with a 50% chance. For example, digits 3 and 7 give 37, and one added 2 gives 372.
        /// </summary>
        private long GetRandomNumberOfChips()
        {
            decimal amount = 0;
            var rnd = Util.Rnd;
            for (int i = 0; i < 2; i++)
            {
                amount *= 10;
                amount += rnd.Next(9) + 1;
            }

            if (rnd.NextDouble() < 0.5)
            {
                amount *= 10;
                amount += rnd.Next(9) + 1;
            }

            if (rnd.NextDouble() < 0.5)
            {
                amount *= 10;
                amount += rnd.Next(9) + 1;
            }
            // The number is multiplied by the starting blind, so 372 at a blind of 20 gives 7440
            // chips.
            return (long)(amount * Blind);
        }
        #endregion
    }
}
