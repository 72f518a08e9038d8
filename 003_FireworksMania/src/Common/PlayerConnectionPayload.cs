using System;

namespace FireworksMania.Common
{
    /// <summary>
    /// Sent as JSON in the connection data by a connecting client and read by the host in connection approval.
    /// </summary>
    [Serializable]
    public class PlayerConnectionPayload
    {
        public string UniqueIdentifier { get; set; }
        public string UnityPlayerId { get; set; }
        public string Username { get; set; }
    }
}
