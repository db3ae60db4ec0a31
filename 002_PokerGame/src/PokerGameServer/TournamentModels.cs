using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    /// <summary>
    /// Standings and prizes of one tournament. When Players holds every registered player it
    /// replaces the client's list, otherwise it is merged into it.
    /// </summary>
    [DataContract]
    public class TournamentInformation
    {
        [DataMember]
        public int IdTournament { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NbPlayerRegistered { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NbRebuyUsed { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NbAddonUsed { get; set; }
        /// <summary>
        /// Null when the standings are not sent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<PlayerInfo> Players { get; set; }
        /// <summary>
        /// Null when the payouts are not sent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<PayoutStructure> Prizes { get; set; }
    }

    /// <summary>
    /// One player's line in the tournament standings.
    /// </summary>
    [DataContract]
    public class PlayerInfo
    {
        [DataMember]
        public int IdPlayer { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long NbChips { get; set; }
        /// <summary>
        /// 0 when the player has no table.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int IdTable { get; set; }
        /// <summary>
        /// Final place, 0 while still playing.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int PositionEnded { get; set; }
        /// <summary>
        /// Prize won at the final place.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long EndingPrice { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long Bounty { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long BountyEarned { get; set; }
    }

    /// <summary>
    /// One paid place (Position, from 1), in payout order.
    /// </summary>
    [DataContract]
    public class PayoutStructure
    {
        [DataMember]
        public long Amount { get; set; }
        [DataMember]
        public int Position { get; set; }
    }

    /// <summary>
    /// Live lobby update of one tournament. The *In values are seconds from now, 0 when nothing
    /// is scheduled; a BreakEndIn other than 0 means the tournament is on a break.
    /// </summary>
    [DataContract]
    public class LiveLobbyTournament
    {
        [DataMember]
        public int IdTournament { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public TournamentStatus Status { get; set; }
        [DataMember]
        public TournamentStatus2 Status2 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NbPlayersRegistered { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int NbPlayersActive { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int StartIn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int BreakIn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int BreakEndIn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int BlindIncreaseIn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int RegistrationsStartIn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int RegistrationEndIn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int ReBuyEndIn { get; set; }
        /// <summary>
        /// Seconds since the tournament ended.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int EndedSince { get; set; }
    }

    /// <summary>
    /// New data for a tournament already listed in the lobby.
    /// </summary>
    [DataContract]
    public class TournamentSummaryUpdate
    {
        [DataMember]
        public TournamentSummary Summary { get; set; }
    }

    [DataContract]
    public class TicketInfo
    {
        [DataMember]
        public Currency Currency { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>
        /// What one ticket is worth, raw in Currency.
        /// </summary>
        [DataMember]
        public long Value { get; set; }
        [DataMember]
        public int Quantity { get; set; }
    }

    /// <summary>
    /// A gift the member can unlock with PointsRequired points (AccountType.PointsToUnlock).
    /// </summary>
    [DataContract]
    public class Gift
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public Currency Currency { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long PointsRequired { get; set; }
    }

    /// <summary>
    /// A player's level in one currency; IsPromotion when the level has just gone up.
    /// </summary>
    [DataContract]
    public class PlayerLevelStatus
    {
        [DataMember]
        public int IdPlayer { get; set; }
        [DataMember]
        public Currency Currency { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Level { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsPromotion { get; set; }
    }
}
