using System;
using System.Collections.Generic;

namespace FireworksMania.Common
{
    /// <summary>
    /// Class representing the CSharp Lobby Data for each MEMBER in the group
    /// </summary>
    [Serializable]
    public class MemberLobbyData
    {
        /// <summary>
        /// Key under which this object is stored in a member's lobby data. Writers and readers must
        /// use the same string.
        /// </summary>
        public static readonly string MemberLobbyDataKey = "MemberLobbyData";
        public string UnityRelayJoinCode { get; set; }

        public ConnectionTypes ConnectionType { get; set; } = ConnectionTypes.UnityRelay;
        public IEnumerable<int> ModIds { get; set; } = new List<int>();
        /// <summary>
        /// Nullable, so a missing Steam lobby id is distinct from an id of zero.
        /// </summary>
        public ulong? SteamLobbyId { get; set; }
        public string Map { get; set; } = "Flat";
        public string IP { get; set; } = "";
        public ushort Port { get; set; }
    }
}
