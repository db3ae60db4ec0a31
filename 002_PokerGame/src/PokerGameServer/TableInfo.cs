using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    /// <summary>
    /// Snapshot of a table's game state, as sent in ServerMsg.Info.
    /// </summary>
    [DataContract]
    public class TableInfo
    {
        /// <summary>
        /// Players is indexed by seat; an empty seat is null.
        /// </summary>
        public const int MaxSeats = 10;

        [DataMember]
        public int Id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long HandNumber { get; set; }
        [DataMember]
        public GameStatus Status { get; set; }
        [DataMember]
        public List<Player> Players { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<Card> PublicCards { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PotDetail> PotsDetails { get; set; }
        /// <summary>
        /// Id of the player to act, -1 when nobody is.
        /// </summary>
        [DataMember]
        public int CurrentPlayerTurn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long MinimunBid { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long MinimunRaise { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long MaximumBid { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long PotBet { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long HighestBet { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool RunningTwice { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<int> IdPlayersWaiting { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public VariantType? VariantOverride { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public LimitType? LimitOverride { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<Card> CommunityCardsR2T1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<Card> CommunityCardsR2T2 { get; set; }
        /// <summary>
        /// Seconds until the break ends, 0 when there is no break.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int BreakEndIn { get; set; }

        /// <summary>
        /// Gives the lists that the serializer left out their empty value, and pads Players to
        /// MaxSeats so that every seat can be indexed.
        /// </summary>
        public void FixMe()
        {
            if (Players == null)
                Players = new List<Player>();
            while (Players.Count < MaxSeats)
                Players.Add(null);
            if (PublicCards == null)
                PublicCards = new List<Card>();
            if (PotsDetails == null)
                PotsDetails = new List<PotDetail>();
        }
    }
}
