using Newtonsoft.Json.Linq;
using PokerGameServer;
using System;
using System.Collections.Generic;

namespace PokerGame
{
    /// <summary>
    /// Snapshot of one table, one list entry per seat, in decimal amounts.
    /// </summary>
    public class TableDetails
    {
        #region Properties.
        /// <summary>
        /// Hand id on the table (changes on every new hand).
        /// </summary>
        public long HandID { get; set; }
        /// <summary>
        /// In Progress status of a hand edge.
        /// </summary>
        public List<bool> InGame { get; set; }
        /// <summary>
        /// The bet (to match) of the current session of the betting round for all hands.
        /// </summary>
        public List<decimal> Bets { get; set; }
        /// <summary>
        /// StackValue of a seat.
        /// </summary>
        public List<decimal> Stacks { get; set; }
        /// <summary>
        /// Player Name of a seat.
        /// </summary>
        public List<string> Names { get; set; }
        /// <summary>
        /// EmptySeat status of a seat.
        /// </summary>
        public List<bool> EmptySeats { get; set; }
        /// <summary>
        /// Board community cards.
        /// </summary>
        public List<string> Cards { get; set; }
        /// <summary>
        /// Main hand pot.
        /// </summary>
        public decimal Pot { get; set; }
        /// <summary>
        /// Dealer button position.
        /// </summary>
        public int DealerID { get; set; }
        #endregion Properties.
    }
}
