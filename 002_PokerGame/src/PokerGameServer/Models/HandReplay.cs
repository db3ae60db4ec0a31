using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PokerGameServer.Models
{
    /// <summary>
    /// A hand listed in the hand history.
    /// </summary>
    [DataContract]
    public class HandPlayed
    {
        [DataMember]
        public long HandNumber { get; set; }
    }

    /// <summary>
    /// NotFound: the hand does not exist or the member did not play it.
    /// </summary>
    public enum HandReplayDataError
    {
        None = 0,
        NotFound = 1,
    }

    /// <summary>
    /// A dealt hand as the server messages of the table, in order, for the replayer.
    /// </summary>
    [DataContract]
    public class HandReplayData
    {
        [DataMember]
        public long HandNumber { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public HandReplayDataError Error { get; set; }
        [DataMember]
        public List<ServerMsg> Events { get; set; } = new List<ServerMsg>();
    }
}
