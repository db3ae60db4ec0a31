using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


namespace PokerGameServer
{
    /// <summary>
    /// A player's cards and the public cards, evaluated as the best five-card high hand of the
    /// variant. Call Analyse after filling the cards and before reading Type, Best or IsBetterThan.
    /// </summary>
    public class Hand
    {
        public VariantType Variant;
        public bool IsHiLo;

        public List<Card> PlayerCards = new List<Card>();
        public List<Card> PublicCards = new List<Card>();

        public HandType Type;

        /// <summary>
        /// The chosen five cards, highest first in ranking order: groups by size, then by rank.
        /// In the wheel A-2-3-4-5 the ace comes last.
        /// </summary>
        public List<Card> Best = new List<Card>();

        /// <summary>
        /// Type, then the five ranks, four bits each, so comparing scores compares hands.
        /// </summary>
        private long _score;

        public Hand(VariantType variant, bool isHiLo)
        {
            Variant = variant;
            IsHiLo = isHiLo;
        }

        public void Analyse()
        {
            _score = Evaluate(Variant, PlayerCards, PublicCards, out Best);
            Type = (HandType)(_score >> 20);
        }

        public bool IsBetterThan(Hand other)
        {
            return _score > other._score;
        }

        /// <summary>
        /// The share of random deals of the unseen cards that this hand wins against
        /// nbPlayers - 1 opponents, ties shared, sampled until maxTime seconds have passed.
        /// </summary>
        public double ChanceToWin(int nbPlayers, double maxTime)
        {
            if (nbPlayers <= 1)
                return 1;

            // In Seven Stud every card of the player is his own and opponents get seven cards.
            bool stud = Variant == VariantType.SevenStud;
            var mine = stud ? PlayerCards.Concat(PublicCards).ToList() : PlayerCards;
            var board = stud ? new List<Card>() : PublicCards;
            int mineMissing = stud ? Math.Max(0, 7 - mine.Count) : 0;
            int boardMissing = stud ? 0 : Math.Max(0, 5 - board.Count);
            int oppCards = stud ? 7 : mine.Count;

            var known = PlayerCards.Concat(PublicCards).ToList();
            var suits = Enum.GetValues(typeof(CardSuit)).Cast<CardSuit>().ToList();
            var deck = Enumerable.Range(2, 13)
                .SelectMany(n => suits.Select(s => new Card(n, s)))
                .Where(c => !known.Contains(c))
                .ToArray();
            // Never deal more cards than the deck holds.
            int opponents = Math.Min(
                nbPlayers - 1, (deck.Length - mineMissing - boardMissing) / Math.Max(1, oppCards));

            var rnd = new Random();
            var watch = Stopwatch.StartNew();
            double wins = 0;
            int samples = 0;
            do
            {
                int next = 0;
                List<Card> Draw(List<Card> start, int count)
                {
                    var cards = new List<Card>(start);
                    for (int i = 0; i < count; i++, next++)
                    {
                        int j = rnd.Next(next, deck.Length);
                        (deck[next], deck[j]) = (deck[j], deck[next]);
                        cards.Add(deck[next]);
                    }
                    return cards;
                }

                var fullBoard = Draw(board, boardMissing);
                long myScore = Evaluate(Variant, Draw(mine, mineMissing), fullBoard, out _);
                int ties = 0;
                bool beaten = false;
                for (int p = 0; p < opponents && !beaten; p++)
                {
                    long score = Evaluate(Variant, Draw(new List<Card>(), oppCards), fullBoard, out _);
                    beaten = score > myScore;
                    if (score == myScore)
                        ties++;
                }
                if (!beaten)
                    wins += 1.0 / (1 + ties);
                samples++;
            }
            while (watch.Elapsed.TotalSeconds < maxTime);

            return wins / samples;
        }

        /// <summary>
        /// Omaha variants must use exactly two hole cards and three board cards (fewer while not
        /// dealt yet). Other variants take any five of all the cards.
        /// </summary>
        private static long Evaluate(VariantType variant, List<Card> player, List<Card> board, out List<Card> best)
        {
            IEnumerable<IEnumerable<Card>> candidates;
            if (variant == VariantType.Omaha || variant == VariantType.Omaha5 || variant == VariantType.TriOmaha)
            {
                var fromBoard = board.Combinations(Math.Min(3, board.Count)).ToList();
                candidates = player.Combinations(Math.Min(2, player.Count))
                    .SelectMany(hole => fromBoard.Select(b => hole.Concat(b)));
            }
            else
            {
                var all = player.Concat(board).ToList();
                candidates = all.Combinations(Math.Min(5, all.Count));
            }

            long bestScore = -1;
            best = new List<Card>();
            foreach (var candidate in candidates)
            {
                long score = Score(candidate.ToList(), out var ordered);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = ordered;
                }
            }
            return bestScore;
        }

        /// <summary>
        /// Scores up to five cards and orders them highest first. No cards scores 0, a Hidden hand.
        /// </summary>
        private static long Score(List<Card> cards, out List<Card> ordered)
        {
            var groups = cards.GroupBy(c => c.Number)
                .OrderByDescending(g => g.Count())
                .ThenByDescending(g => g.Key)
                .ToList();
            ordered = groups.SelectMany(g => g).ToList();
            if (cards.Count == 0)
                return 0;

            bool five = groups.Count == 5;
            bool wheel = five && ordered[0].Number == Card.Ace && ordered[1].Number == 5;
            if (wheel)
                ordered = ordered.Skip(1).Append(ordered[0]).ToList();
            bool straight = wheel || (five && ordered[0].Number - ordered[4].Number == 4);
            bool flush = cards.Count == 5 && cards.All(c => c.Suit == cards[0].Suit);
            int first = groups[0].Count();
            int second = groups.Count > 1 ? groups[1].Count() : 0;

            HandType type;
            if (straight && flush)
                type = HandType.StraightFlush;
            else if (first == 4)
                type = HandType.FourOfaKind;
            else if (first == 3 && second == 2)
                type = HandType.FullHouse;
            else if (flush)
                type = HandType.Flush;
            else if (straight)
                type = HandType.Straight;
            else if (first == 3)
                type = HandType.Tripple;
            else if (first == 2 && second == 2)
                type = HandType.TwoPair;
            else if (first == 2)
                type = HandType.Pair;
            else
                type = HandType.High;

            long score = (long)type;
            for (int i = 0; i < 5; i++)
            {
                int rank = i < ordered.Count ? (wheel ? ordered[i].NumberLow : ordered[i].Number) : 0;
                score = score * 16 + rank;
            }
            return score;
        }
    }
}
