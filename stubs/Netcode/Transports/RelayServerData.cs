// Stand-in for Unity Transport's RelayServerData and its Error namespace: plain holders of the relay allocation's values.
namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        public RelayServerData(string host, ushort port, byte[] allocationId, byte[] connectionData, byte[] hostConnectionData, byte[] key, bool isSecure)
        {
            Host = host;
            Port = port;
            AllocationId = allocationId;
            ConnectionData = connectionData;
            HostConnectionData = hostConnectionData;
            Key = key;
            IsSecure = isSecure;
        }

        public string Host { get; }
        public ushort Port { get; }
        public byte[] AllocationId { get; }
        public byte[] ConnectionData { get; }
        public byte[] HostConnectionData { get; }
        public byte[] Key { get; }
        public bool IsSecure { get; }
    }
}
