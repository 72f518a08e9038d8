/*
 * Holds the settings for hosting a session, with defaults for any value left unset: public, direct
 * connection, six players, the loopback address and port 7777.
 */
using System;

namespace FireworksMania.Common
{
    [Serializable]
    public class HostConfiguration
    {
        public bool IsPrivate { get; set; }
        public ConnectionTypes ConnectionType { get; set; } = ConnectionTypes.Direct;
        public string Name { get; set; } = "My Server";
        public string Description { get; set; } = "My Fireworks Mania Server";
        public string Author { get; set; } = "Unknown";
        public int MaxPlayers { get; set; } = 6;
        public string IP { get; set; } = "127.0.0.1";
        public ushort Port { get; set; } = 7777;
    }
}
