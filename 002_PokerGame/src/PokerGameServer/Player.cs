using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    /// <summary>
    /// A player seated at a table. Rank is the seat, and TableInfo.Players is indexed by it.
    /// </summary>
    [DataContract]
    public class Player
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember]
        public byte Rank { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Avatar { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<Card> Cards { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool HasFold { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long Money { get; set; }
        /// <summary>
        /// Put in during the current street.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long MoneyBid { get; set; }
        /// <summary>
        /// Put in during the earlier streets of the hand.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long MoneyBidTotal { get; set; }
        [DataMember]
        public PlayerStatus Status { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsDealer { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsBigBlind { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool RunItTwice { get; set; }
        /// <summary>
        /// Seconds left in the time bank.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int TimeBank { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long Bounty { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Level { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NbRebuy { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NbAddOn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Mark { get; set; }

        /// <summary>
        /// Order in which the client dealt this player's cards; not sent.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Holds cards in the current hand and has not folded.
        /// </summary>
        public bool IsPlaying => Cards != null && Cards.Count > 0 && !HasFold;

        public bool IsAllIn => IsPlaying && Money == 0;
    }
}
