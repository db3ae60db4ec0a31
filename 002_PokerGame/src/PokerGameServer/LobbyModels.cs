/*
 * Data contracts for the lobby's list, player search, hand history and transaction history.
 * Members marked EmitDefaultValue = false are left out of the serialized form while they hold
 * their default (false, 0 or null), so a reader that finds them missing gets that default back.
 * Members without that flag are always written, even at their default. LiveLobbyRingSelected
 * declares no members, so it serializes as an empty element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PokerGameServer.Models;

namespace PokerGameServer
{
    /// <summary>
    /// Live update of a ring table in the lobby list.
    /// </summary>
    [DataContract]
    public class LiveLobbyRing
    {
        /// <summary>
        /// Always written, even when 0, because it identifies the table the update is about.
        /// </summary>
        [DataMember]
        public int IdTable { get; set; }
        /// <summary>
        /// Written only when true, so an update that does not remove the table omits it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool Removed { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NbPlayers { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long AveragePot { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int HandPerHour { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int PlayerFlop { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int WaitingList { get; set; }
    }

    /// <summary>
    /// Live update of the table selected in the lobby. The client only passes it on.
    /// </summary>
    [DataContract]
    public class LiveLobbyRingSelected
    {
    }

    [DataContract]
    public class FindPlayerResult
    {
        /// <summary>
        /// Always written, so a failed search still says false explicitly while the members below
        /// are dropped.
        /// </summary>
        [DataMember]
        public bool Exist { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Online { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<TableSummary> Tables { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<TournamentSummary> Tournaments { get; set; }
    }

    /// <summary>
    /// The member's last hands at a table, around NearHandNumber.
    /// </summary>
    [DataContract]
    public class HandHistory
    {
        [DataMember(EmitDefaultValue = false)]
        public long NearHandNumber { get; set; }
        /// <summary>
        /// A newly constructed history starts with an empty list rather than null.
        /// </summary>
        [DataMember]
        public List<HandPlayed> Hands { get; set; } = new List<HandPlayed>();
    }

    [DataContract]
    public class TransactionsHistory
    {
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public TransactionLineType Type { get; set; }
        [DataMember]
        public Currency Currency { get; set; }
        [DataMember]
        public long Amount { get; set; }
        [DataMember]
        public TransactionsHistoryStatus Status { get; set; }
    }
}
