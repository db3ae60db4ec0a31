/*
 * Describes one client-to-server message: a type plus generic string, id and numeric slots whose
 * meaning depends on the type. Static factory methods fill the right slots for each request. Most
 * members are skipped when serialized if they hold their default value.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
namespace PokerGameServer
{
    [DataContract]
    public class ClientMsg
    {
        /// <summary>
        /// Cached Type object for ClientMsgType, so the MsgTypeLog setter does not call typeof on
        /// each use.
        /// </summary>
        private static readonly Type TypeClientMsgType = typeof(ClientMsgType);

        public ClientMsg()
        {
        }

        /// <summary>
        /// Private constructor used by the factories that need only the message type.
        /// </summary>
        private ClientMsg(ClientMsgType type)
        {
            this.Type = type;

        }
        [DataMember]
        public ClientMsgType Type { get; set; }
        /// <summary>
        /// Serializes the type as its enum name as well, and setting it parses the name back into
        /// Type. Enum.Parse throws on a name that is not in ClientMsgType.
        /// </summary>
        [DataMember]
        public string MsgTypeLog
        {
            get { return Type.ToString(); }
            set { Type = (ClientMsgType)Enum.Parse(TypeClientMsgType, value); }
        }
        [DataMember(EmitDefaultValue = false)]
        public string Str1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Str2 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int IdTable { get; set; }
        /// <summary>
        /// None of the factories here set this field; they use IdTournament.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [Obsolete("Typo use IdTournament")]
        public int IdTournement { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int IdTournament { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long Value { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long Value2 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long Value3 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Str3 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Str4 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public long HandNumber { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Currency Currency { get; set; }

        public static ClientMsg GetTournamentSummary(int idTournament)
        {
            return new ClientMsg()
            {
                Type = ClientMsgType.GetTournamentSummary,
                IdTournament = idTournament
            };
        }
        /// <summary>
        /// Value2 carries the view flag as 1 or 0, and Str1 carries the optional password, which
        /// stays null when none is given.
        /// </summary>
        public static ClientMsg MTTView(int idTournament, bool view, string password = null)
        {
            return new ClientMsg()
            {
                Type = ClientMsgType.MTTView,
                IdTournament = idTournament,
                Value2 = view ? 1 : 0,
                Str1 = password
            };
        }
        public static ClientMsg MTTRegister(int idTournament, bool register)
        {
            return new ClientMsg()
            {
                Type = ClientMsgType.MTTRegister,
                IdTournament = idTournament,
                Value2 = register ? 1 : 0
            };
        }

        /// <summary>
        /// This message uses Value instead of Value2. Because of EmitDefaultValue = false, the
        /// "agree" value 0 is left out of the serialized message.
        /// </summary>
        public static ClientMsg PayBBOnNextHand(int idTable, bool agree)
        {
            return new ClientMsg()
            {
                Type = ClientMsgType.PayBBOnNextHand,
                IdTable = idTable,
                Value = agree ? 0 : -1 //-1 do not agree, 0 agree
            };

        }
        public static ClientMsg Disconnect()
        {
            return new ClientMsg(ClientMsgType.Disconnect);
        }

        /// <summary>
        /// Packs three enums as integers: currency in Value, filter in Value2 and seat filter in
        /// Value3.
        /// </summary>
        public static ClientMsg GetTables(Currency currency, RefreshTableOption filter, NumberOfSeats filterSeats)
        {
            return new ClientMsg(ClientMsgType.GetTables) { Value = (int)currency, Value2 = (int)filter, Value3 = (int)filterSeats };
        }
        public static ClientMsg Chat(int idTable, string text)
        {
            return new ClientMsg(ClientMsgType.Chat) { IdTable = idTable, Str1 = text };
        }
        public static ClientMsg JoinTable(int idTable, string password = null)
        {
            return new ClientMsg(ClientMsgType.JoinTable) { IdTable = idTable, Str1 = password };
        }
        public static ClientMsg LeaveTable(int idTable)
        {
            return new ClientMsg(ClientMsgType.LeaveTable) { IdTable = idTable };
        }
        public static ClientMsg TakeSeat(int idTable, int position)
        {
            return new ClientMsg(ClientMsgType.TakeSeat) { IdTable = idTable, Value2 = position };
        }

        public static ClientMsg ChangeStatus(int idTable, PlayerStatus status)
        {
            return new ClientMsg(ClientMsgType.ChangeStatus) { IdTable = idTable, Value2 = (int)status };
        }
        public static ClientMsg BuyChips(int idTable, long amount, int idTournament = 0)
        {
            return new ClientMsg(ClientMsgType.BuyChips) { IdTable = idTable, Value2 = amount, IdTournament = idTournament };
        }
        /// <summary>
        /// HandNumber ties the bid to a particular hand; the amount travels in Value2.
        /// </summary>
        public static ClientMsg Bid(int idTable, long handNumber, long amount)
        {
            return new ClientMsg(ClientMsgType.Bid) { IdTable = idTable, Value2 = amount, HandNumber = handNumber };
        }
        /// <summary>
        /// Sent with the Muck message type; Value2 is 1 to show the cards and 0 to hide them.
        /// </summary>
        public static ClientMsg ShowCard(int idTable, long handNumber, bool showCard)
        {
            return new ClientMsg(ClientMsgType.Muck) { IdTable = idTable, Value2 = showCard ? 1 : 0, HandNumber = handNumber };
        }

        public static ClientMsg VerifyUsernameUnique(string username)
        {
            return new ClientMsg(ClientMsgType.AccountVerifyUsernameUnique) { Str1 = username };
        }
        public static ClientMsg VerifyEmailUnique(string email)
        {
            return new ClientMsg(ClientMsgType.AccountVerifyEmailUnique) { Str1 = email };
        }
        public static ClientMsg VerifyPhoneUnique(string phone)
        {
            return new ClientMsg(ClientMsgType.AccountVerifyPhoneUnique) { Str1 = phone };
        }

        public static ClientMsg AccountRequestSecurityCode(string email)
        {
            return new ClientMsg(ClientMsgType.AccountRequestSecurityCode) { Str1 = email };
        }
        /// <summary>
        /// The new password goes in Str1 and the old one in Str2.
        /// </summary>
        public static ClientMsg AccountChangePassword(string password, string oldPassword)
        {
            return new ClientMsg(ClientMsgType.AccountChangePassword) { Str1 = password, Str2 = oldPassword };
        }

        /// <summary>
        /// Builds a log line that skips zero ids and values and null strings, and never includes
        /// Value, HandNumber or Currency. For example, TakeSeat(5, 3) gives "TakeSeat IdTable: 5
        /// Value2: 3 ", while seat 0 would leave out Value2.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(string.Format("{0} ", Type));

            if (IdTable != 0)
                sb.AppendFormat("IdTable: {0} ", IdTable);

            if (IdTournament != 0)
                sb.AppendFormat("IdTournament: {0} ", IdTournament);

            if (Value2 != 0)
                sb.AppendFormat("Value2: {0} ", Value2);
            if (Value3 != 0)
                sb.AppendFormat("Value3: {0} ", Value3);

            if (Str1 != null)
                sb.AppendFormat("Str1: {0} ", Str1);

            if (Str2 != null)
                sb.AppendFormat("Str2: {0} ", Str2);

            if (Str3 != null)
                sb.AppendFormat("Str3: {0} ", Str3);

            if (Str4 != null)
                sb.AppendFormat("Str4: {0} ", Str4);

            return sb.ToString();
        }
    }
}
