/*
 * Reads the current engine's available cash balance in Indian rupees or in TDS, returned as a
 * long.
 */
using PokerGameServer;

namespace PokerGame
{
    public static class TdsTransfer
    {
        public static long GetBalanceRupees()
        {
            return CPGE.Current.GetMoneyBalance(Currency.IndianRupee, AccountType.CashAvailable);
        }

        public static long GetBalanceTDS()
        {
            return CPGE.Current.GetMoneyBalance(Currency.TDS, AccountType.CashAvailable);
        }
    }
}
