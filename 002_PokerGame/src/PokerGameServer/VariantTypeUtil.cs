/*
 * Maps a poker variant to the number of cards each player holds and to a display name, giving
 * fixed answers for some variants and a fallback for the rest.
 */
namespace PokerGameServer
{
    public static class VariantTypeUtil
    {
        /// <summary>
        /// Cards each player holds by the end of a hand.
        /// </summary>
        public static int NbCards(VariantType variant)
        {
            switch (variant)
            {
                case VariantType.Omaha:
                    return 4;
                case VariantType.Omaha5:
                    return 5;
                case VariantType.TriOmaha:
                    return 3;
                case VariantType.SevenStud:
                    return 7;
                // Every variant without a case gets two, including Texas Hold'em and MixTable.
                default:
                    return 2;
            }
        }

        public static string TypeToString(VariantType variant)
        {
            switch (variant)
            {
                case VariantType.TexasHoldEm:
                    return "Texas Hold'em";
                case VariantType.Omaha5:
                    return "5 Card Omaha";
                case VariantType.SevenStud:
                    return "7 Card Stud";
                case VariantType.TriOmaha:
                    return "3 Card Omaha";
                case VariantType.MixTable:
                    return "Mixed Games";
                // A variant without a case, such as Omaha, shows its enum member name.
                default:
                    return variant.ToString();
            }
        }
    }
}
