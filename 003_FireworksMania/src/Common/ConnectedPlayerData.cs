using System;
using Unity.Collections;
using Unity.Netcode;

namespace FireworksMania.Common
{
    /// <summary>
    /// Class representing individually connected player data in a running Fireworks Mania game for client reference
    /// </summary>
    [Serializable]
    public partial struct ConnectedPlayerData : INetworkSerializable, IEquatable<ConnectedPlayerData>
    {
        /// <summary>
        /// Fixed-size strings keep the struct serializable by Netcode without managed allocations.
        /// </summary>
        public FixedString128Bytes UniqueIdentifier;// FPN ID
        public FixedString128Bytes UnityPlayerId; // Unity Auth ID
        public FixedString128Bytes Username;
        public ulong ClientNetworkId; // Use this to associate with a NetworkObject for PlayerController
        /// <summary>
        /// The reader branch must read the four fields in exactly the order the writer writes them.
        /// Otherwise the values shift into the wrong fields. ReadValueSafe checks the buffer length
        /// first, so a short message fails instead of reading past the end.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsReader)
            {
                var reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out UniqueIdentifier);
                reader.ReadValueSafe(out UnityPlayerId);
                reader.ReadValueSafe(out Username);
                reader.ReadValueSafe(out ClientNetworkId);

            }
            else
            {
                var writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(UniqueIdentifier);
                writer.WriteValueSafe(UnityPlayerId);
                writer.WriteValueSafe(Username);
                writer.WriteValueSafe(ClientNetworkId);
            }
        }
    }
}
