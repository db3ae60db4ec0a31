using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    [DataContract]
    public class PotDetail
    {
        /// <summary>
        /// What the winners receive, the rake taken off.
        /// </summary>
        [DataMember]
        public long Amount { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long AmountRake { get; set; }

        /// <summary>
        /// With run it twice, the pot of the first or of the second board.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsR2TSerie1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsR2TSerie2 { get; set; }
        /// <summary>
        /// In a hi-lo game, the low or the high half of a split pot.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool OmahaLow { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool OmahaHi { get; set; }

        public long AmountIncludingRake => Amount + AmountRake;
    }

    /// <summary>
    /// How one pot was shared at the end of a hand.
    /// </summary>
    [DataContract]
    public class PotResult
    {
        [DataMember(EmitDefaultValue = false)]
        public long IndexPot { get; set; }
        [DataMember]
        public long Amount { get; set; }
        /// <summary>
        /// Players who were still in for this pot.
        /// </summary>
        [DataMember]
        public int NbPlayer { get; set; }
        [DataMember]
        public List<PlayerHand> Winners { get; set; } = new List<PlayerHand>();
        /// <summary>
        /// With run it twice, the pot of the first or of the second board.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsR2TSerie1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsR2TSerie2 { get; set; }
    }

    /// <summary>
    /// A winner's share of a pot and the hand that won it.
    /// </summary>
    [DataContract]
    public class PlayerHand
    {
        [DataMember]
        public int IdPlayer { get; set; }
        [DataMember]
        public long MoneyWin { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public HandType HandResult { get; set; }
        /// <summary>
        /// The cards of the best hand.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<Card> Cards { get; set; }
        /// <summary>
        /// Kickers that broke a tie.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<Card> Breakers { get; set; }
    }
}
