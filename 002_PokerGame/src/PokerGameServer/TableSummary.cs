/*
 * Carries one lobby table's settings and live statistics between server and client through
 * DataContract serialization, and derives the big blind and a blind label from the small blind.
 * Members marked EmitDefaultValue = false are left out of the message when they are 0, false or
 * null, so a reader sees those defaults for them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    /// <summary>
    /// A ring table as listed in the lobby. The buy-in limits TakeSeatMin, TakeSeatMax and
    /// TakeSeatDefault count big blinds.
    /// </summary>
    [DataContract]
    public class TableSummary
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember]
        public TableType Type { get; set; }
        [DataMember]
        public Currency Currency { get; set; }
        [DataMember]
        public VariantType Variant { get; set; }
        [DataMember]
        public LimitType Limit { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsHiLo { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsFast { get; set; }
        /// <summary>
        /// The small blind.
        /// </summary>
        [DataMember]
        public long Blind { get; set; }
        [DataMember]
        public int MaxPlayers { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int PlayerCount { get; set; }
        /// <summary>
        /// With Blind 50, so BB 100, a TakeSeatMin of 20 stands for 2,000.
        /// </summary>
        [DataMember]
        public int TakeSeatMin { get; set; }
        [DataMember]
        public int TakeSeatMax { get; set; }
        [DataMember]
        public int TakeSeatDefault { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool CanTip { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Started { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int WaitingList { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<string> WaitingListName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long AveragePot { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int HandPerHour { get; set; }
        /// <summary>
        /// Share of the players who see the flop, in percent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int PlayerFlop { get; set; }

        /// <summary>
        /// The big blind is always twice the small blind, e.g. Blind 50 gives 100. It has no
        /// DataMember, so each side derives it from Blind.
        /// </summary>
        public long BB => Blind * 2;

        /// <summary>
        /// Small and big blind, each formatted in Currency and joined by "/"; Blind 50 gives the
        /// formatted 50, then "/", then the formatted 100.
        /// </summary>
        public string BlindsStr => Formatting.FormatNumberWithUnit(Blind, Currency) + "/" + Formatting.FormatNumberWithUnit(BB, Currency);
    }
}
