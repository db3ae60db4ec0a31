/*
 * Carries one chip movement for a member: who, how much, in which currency and under which
 * transaction id.
 */
using PokerGameServer;
using System.Linq;

namespace PokerGame.Server.Models
{
    /// <summary>
    /// Deposit chips to or from a member's account
    /// </summary>
    public class DepositOrWithdrawal
    {
        public int IdMember{ get; set; }

        public long Amount{ get; set; }
        public Currency Currency{ get; set; }

        public long IdTransaction { get; set; }

        /// <summary>
        /// Leaves every property at its default: 0, and the Currency value whose number is 0.
        /// </summary>
        public DepositOrWithdrawal() { }

        public DepositOrWithdrawal(int idMember, long amount, Currency currency, long idTransaction)
        {
            IdMember = idMember;
            Amount = amount;
            Currency = currency;
            IdTransaction = idTransaction;
        }
    }
}
