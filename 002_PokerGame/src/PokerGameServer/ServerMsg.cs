/*
 * The server's message to the client, serialized as a data contract. Type is always written. The
 * ids, generic values, text, cards, table, player and pot members are dropped while they hold
 * their default. MsgTypeLog has no DataMember attribute, so it is never serialized and serves only
 * for display.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    /// <summary>
    /// Server-to-client message. As in ClientMsg, the meaning of the generic Value, Value2, Value3,
    /// Values and Text fields depends on Type.
    /// </summary>
    [DataContract]
    public class ServerMsg
    {
        public ServerMsg()
        {
        }

        /// <summary>
        /// Sets only Type; every other member keeps its default until filled in.
        /// </summary>
        public ServerMsg(ServerMsgType type)
        {
            Type = type;
        }

        /// <summary>
        /// Fills the type, the player and the first two generic values; Value3, Values, Text and
        /// the object members stay at their defaults.
        /// </summary>
        public ServerMsg(ServerMsgType type, int idPlayer, long value, long value2)
        {
            Type = type;
            IdPlayer = idPlayer;
            Value = value;
            Value2 = value2;
        }

        [DataMember]
        public ServerMsgType Type { get; set; }
        /// <summary>
        /// The enum name of Type, computed on each read and never sent.
        /// </summary>
        public string MsgTypeLog => Type.ToString();
        [DataMember(EmitDefaultValue = false)]
        public int IdTable { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int IdTournament { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int IdPlayer { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long Value { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long Value2 { get; set; }
        /// <summary>
        /// The client sets 777 here once a message is handled (ServerMsgExt).
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long Value3 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<long> Values { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Text { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Error ErrorCode { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public TableInfo Info { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Player PlayerData { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<Card> Cards { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<Card> AllCards { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<Card> CommunityCardsR2T1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<Card> CommunityCardsR2T2 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public PotResult Pot { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PotDetail> Pots { get; set; }

        /// <summary>
        /// Builds one log line. The fixed part always holds the type, table, tournament, player and
        /// the three values joined by "/". Values, cards, error code and text are appended only
        /// when set. For example, table 5, player 7, Value 100 and Values {3, 4} give the type name
        /// followed by "table:5 mtt:0 player:7 v:100/0/0 [3,4]".
        /// </summary>
        public override string ToString()
        {
            return $"{Type} table:{IdTable} mtt:{IdTournament} player:{IdPlayer} v:{Value}/{Value2}/{Value3}"
                + (Values != null ? " [" + string.Join(",", Values) + "]" : "")
                + (Cards != null ? " " + string.Join(" ", Cards) : "")
                + (ErrorCode != Error.NoError ? " " + ErrorCode : "")
                + (Text != null ? " " + Text : "");
        }
    }
}
