// Stand-in for the community Steam (Facepunch) transport for Netcode: holds the Steam id of the server to reach.
using Unity.Netcode;

namespace Netcode.Transports.Facepunch
{
    public class FacepunchTransport : NetworkTransport
    {
        public ulong targetSteamId;
    }
}
