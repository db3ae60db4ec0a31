using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    /// <summary>
    /// The logged-in member. The bots also send it to create their account; the password travels
    /// only then.
    /// </summary>
    [DataContract]
    public class MemberProfile
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Password { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Email { get; set; }
        /// <summary>
        /// 'M' or 'F'.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public char Gender { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int AgeGroup { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Avatar { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ReferalCode { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public MemberPreference Preferences { get; set; }
    }

    [DataContract]
    public class MemberPreference
    {
        [DataMember(EmitDefaultValue = false)]
        public bool AutoMuck { get; set; }
        /// <summary>
        /// The member's notes on other players, by player id.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Dictionary<int, string> PlayerNotes { get; set; }
    }
}
