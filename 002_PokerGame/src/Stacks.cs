/*
 * Turns a chip amount into counts of chip tokens: NormalizedChipStackWithBlind first divides the
 * amount by the largest power of ten in ChipsValue not above the blind, and GetStack then breaks
 * the result into counts per power of ten, highest first.
 */
using System.Collections.Generic;

namespace PokerGame
{
    public static class Stacks
    {
        private static int[] ChipsValue = new int[7] { 1, 10, 100, 1000, 10000, 100000, 1000000 };

        public static decimal[] FixValueChips =
            new decimal[17]{
                0.01m,
                0.05m,
                0.1m,
                0.5m,
                1m,
                5m,
                10m, 
                50m,
                100m,
                500m,
                1000m,
                5000m,
                10000m,
                50000m,
                100000m,
                500000m,
                1000000m,
                };

        /// <summary>
        /// A blind below 1 matches no value, so the amount comes back unscaled; e.g. amount 2500
        /// with blind 200 divides by 100 and returns 25, remainders dropped.
        /// </summary>
        public static long NormalizedChipStackWithBlind(long amount, long blind)
        {
            if (amount == 0)
                return amount;

            for (int i = ChipsValue.Length - 1; i >= 0; i--)
            {
                if (ChipsValue[i] <= blind)
                {
                    return amount / ChipsValue[i];
                }
            }

            return amount;
        }

        /// <summary>
        /// E.g. 2005 with blind 1 gives [2, 0, 0, 5]: zeros fill denominations below the first
        /// non-zero count, none are added above it. A negative amount gives an empty list.
        /// </summary>
        public static List<int> GetStack(long amount, long blind)
        {
            List<int> stack = new List<int>();

            if (amount == 0)
                return stack;

            if (blind <= 0)
                blind = 1;

            amount = NormalizedChipStackWithBlind(amount, blind);

            for (int i = ChipsValue.Length - 1; i >= 0; i--)
            {
                long val = ChipsValue[i];

                if (amount >= val)
                {
                    int n = (int)(amount / val);
                    stack.Add(n);
                    amount -= (n * val);
                }
                else if (stack.Count > 0)
                {
                    stack.Add(0);
                }
            }

            return stack;
        }
    }
}
