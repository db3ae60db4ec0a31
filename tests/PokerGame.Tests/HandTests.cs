/*
 * Tests of Hand's ranking and odds. Each test builds hands through Make, which turns
 * space-separated short notations into player and board cards and calls Analyse before returning.
 * Type, Best, IsBetterThan and ChanceToWin are then read from the analysed hand.
 */
using System.Linq;
using PokerGameServer;
using Xunit;

namespace PokerGame.Tests
{
    public class HandTests
    {
        #region Ranking

        private static Hand Make(string player, string board = "",
            VariantType variant = VariantType.TexasHoldEm)
        {
            Hand hand = new Hand(variant, false);
            hand.PlayerCards.AddRange(player.Split(' ').Select(s => new Card(s)));
            // string.Split on an empty string yields one empty element, so an empty board is
            // skipped rather than turned into a Card.
            if (board != "")
                hand.PublicCards.AddRange(board.Split(' ').Select(s => new Card(s)));
            hand.Analyse();
            return hand;
        }

        /// <summary>
        /// Each row's lower hand is the cards of the next row, so the rows form a chain from
        /// straight flush down to high card; the last row has none.
        /// </summary>
        [Theory]
        [InlineData("Th Jh Qh Kh Ah", HandType.StraightFlush, "Ah Kh Qh Jh Th", "9c 9d 2c 9h 9s")]
        [InlineData("9c 9d 2c 9h 9s", HandType.FourOfaKind, "9c 9d 9h 9s 2c", "Kd 4s Kc 4h 4d")]
        [InlineData("Kd 4s Kc 4h 4d", HandType.FullHouse, "4s 4h 4d Kd Kc", "2s 9s Js 5s 7s")]
        [InlineData("2s 9s Js 5s 7s", HandType.Flush, "Js 9s 7s 5s 2s", "9d Tc 8h Jh 7s")]
        [InlineData("9d Tc 8h Jh 7s", HandType.Straight, "Jh Tc 9d 8h 7s", "Qd 7c Qs 2h Qh")]
        [InlineData("Qd 7c Qs 2h Qh", HandType.Tripple, "Qd Qs Qh 7c 2h", "5c Ah 5d 8s As")]
        [InlineData("5c Ah 5d 8s As", HandType.TwoPair, "Ah As 5c 5d 8s", "Kd 3c 9h 3d Ah")]
        [InlineData("Kd 3c 9h 3d Ah", HandType.Pair, "3c 3d Ah Kd 9h", "Kd 3c 9h 2d Ah")]
        [InlineData("Kd 3c 9h 2d Ah", HandType.High, "Ah Kd 9h 3c 2d", null)]
        public void EachTypeIsRecognisedOrderedAndBeatsTheTypeBelow(string cards, HandType type,
            string best, string lower)
        {
            Hand hand = Make(cards);

            Assert.Equal(type, hand.Type);
            Assert.Equal(best, Card.ToShortNotations(hand.Best));
            if (lower != null)
            {
                Assert.True(hand.IsBetterThan(Make(lower)));
                Assert.False(Make(lower).IsBetterThan(hand));
            }
        }

        [Fact]
        public void KickersBreakTiesButOnlyWithinTheBestFive()
        {
            const string board = "Ah 9c 7d 4s 2h";
            Hand kingKicker = Make("Ad Kc", board);
            Hand queenKicker = Make("As Qc", board);
            Hand sameFive = Make("Ac Kd", board);

            Assert.True(kingKicker.IsBetterThan(queenKicker));
            Assert.False(queenKicker.IsBetterThan(kingKicker));
            // Ad Kc and Ac Kd both give A A K 9 7, so each returns false against the other: a tie
            // counts as not better. Queen kicker gives A A Q 9 7 and loses.
            Assert.False(kingKicker.IsBetterThan(sameFive));
            Assert.False(sameFive.IsBetterThan(kingKicker));
        }

        [Fact]
        public void WheelIsTheLowestStraight()
        {
            Hand wheel = Make("Ah 2c", "3d 4s 5h Kc Kd");
            Hand sixHigh = Make("6h 2c", "3d 4s 5h Kc Kd");

            Assert.Equal(HandType.Straight, wheel.Type);
            // In the wheel the ace plays low, so the top card of Best is the five, and a six-high
            // straight beats it.
            Assert.Equal(5, wheel.Best[0].Number);
            Assert.True(sixHigh.IsBetterThan(wheel));
            Assert.False(wheel.IsBetterThan(sixHigh));
        }

        [Theory]
        [InlineData(VariantType.TexasHoldEm, HandType.Flush)]
        [InlineData(VariantType.Omaha, HandType.Pair)]
        public void OmahaUsesExactlyTwoHoleCardsAndThreeBoardCards(VariantType variant, HandType type)
        {
            // Hold'em can take Ah with four board hearts for a flush. Omaha must use exactly two
            // hole cards, and only Ah is a heart, so the best is the pair of eights.
            Assert.Equal(type, Make("Ah 3c 8d 8s", "2h 5h 9h Jh Kc", variant).Type);
        }

        #endregion

        #region Odds

        [Fact]
        public void ChanceToWinIsNearOneForTheNutsAndNearZeroForADeadHand()
        {
            // The royal flush cannot be beaten, while the dead hand's best five are all board
            // cards.
            Hand nuts = Make("Ah Kh", "Qh Jh Th 2c 3d");
            Hand dead = Make("2c 3d", "Ah Kd 9s 7c 5h");
            // The flop only: the turn and the river are drawn.
            Hand flopQuads = Make("Ah Ad", "As Ac 2d");

            Assert.True(nuts.ChanceToWin(3, 0.2) > 0.99);
            Assert.True(dead.ChanceToWin(9, 0.2) < 0.05);
            Assert.True(flopQuads.ChanceToWin(2, 0.2) > 0.95);
        }

        #endregion
    }
}
