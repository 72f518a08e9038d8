// Stand-in for Unity Transport's UnityTransport component: holds the connection and relay settings it is given.
using System;
using Unity.Networking.Transport.Relay;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData;

        public RelayServerData RelayServerData { get; private set; }

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress ?? string.Empty };
        }

        /// <summary>
        /// Unity Transport also switches its protocol to Relay here; this stub only stores it.
        /// </summary>
        public void SetRelayServerData(RelayServerData serverData)
        {
            RelayServerData = serverData;
        }
    }
}
