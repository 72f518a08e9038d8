/*
 * Network-serializable record of a connection between two fuses, together with the fuse type id.
 * NetworkSerialize reads or writes the three fields in a single fixed order, so both ends of the
 * connection stay in step.
 */
using System;
using FireworksMania.Core.Netcode;
using Unity.Collections;
using Unity.Netcode;

namespace FireworksMania.Fireworks.Parts
{
    [Serializable]
    public struct FuseConnectionNetworkData : INetworkSerializable, IEquatable<FuseConnectionNetworkData>
    {
        public FuseNetworkIdentifier FuseANetworkIdentifier;
        public FuseNetworkIdentifier FuseBNetworkIdentifier;
        public FixedString64Bytes FuseTypeId;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // One method serves both directions: IsReader chooses between filling the fields from
            // the buffer and writing them out, in the same order.
            if (serializer.IsReader)
            {
                var reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out FuseANetworkIdentifier);
                reader.ReadValueSafe(out FuseBNetworkIdentifier);
                reader.ReadValueSafe(out FuseTypeId);
            }
            else
            {
                var writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(FuseANetworkIdentifier);
                writer.WriteValueSafe(FuseBNetworkIdentifier);
                writer.WriteValueSafe(FuseTypeId);
            }
        }

        /// <summary>
        /// Compares field by field, so a record with A and B swapped is not equal unless both
        /// identifiers match.
        /// </summary>
        public bool Equals(FuseConnectionNetworkData other)
        {
            return FuseANetworkIdentifier.Equals(other.FuseANetworkIdentifier) &&
                   FuseBNetworkIdentifier.Equals(other.FuseBNetworkIdentifier) &&
                   FuseTypeId.Equals(other.FuseTypeId);
        }
    }
}
