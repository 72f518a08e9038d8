/*
 * Value-type key that names a fuse on every peer by its spawned object id and its index among that
 * object's child fuses. The two fields are serialized by hand in a fixed order, and equality and
 * hashing use both fields, so the key works in comparisons and dictionaries. TryGetFuse turns the
 * key back into the local fuse once the object is spawned on this peer.
 */
using System;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using Unity.Netcode;

namespace FireworksMania.Core.Netcode
{
    /// <summary>
    /// Names a fuse the same way on every peer: the id of the spawned object holding it and the
    /// fuse's index among that object's fuses.
    /// </summary>
    [Serializable]
    public struct FuseNetworkIdentifier : INetworkSerializable, IEquatable<FuseNetworkIdentifier>
    {
        public ulong NetworkObjectId;
        public int FuseIndex;

        public FuseNetworkIdentifier(ulong networkObjectId, int fuseIndex)
        {
            NetworkObjectId = networkObjectId;
            FuseIndex = fuseIndex;
        }

        /// <summary>
        /// Finds the fuse on this peer; false while its object is not spawned here.
        /// </summary>
        public bool TryGetFuse(out IFuse fuse)
        {
            fuse = null;
            var networkManager = NetworkManager.Singleton;
            if (networkManager == null || !networkManager.SpawnManager.SpawnedObjects.TryGetValue(NetworkObjectId, out var networkObject))
            {
                return false;
            }

            // The index follows the order of GetComponentsInChildren, with inactive children
            // included. It points to the same fuse on each peer only while all peers have the same
            // fuse hierarchy under the object. For example, index 1 is the second fuse found.
            var fuses = networkObject.GetComponentsInChildren<IFuse>(true);
            if (FuseIndex < 0 || FuseIndex >= fuses.Length)
            {
                return false;
            }

            fuse = fuses[FuseIndex];
            return true;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Reading and writing must keep the same order and types, a ulong and then an int.
            // Changing one side alone misreads the id and every value after it.
            if (serializer.IsReader)
            {
                var reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out NetworkObjectId);
                reader.ReadValueSafe(out FuseIndex);
            }
            else
            {
                var writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(NetworkObjectId);
                writer.WriteValueSafe(FuseIndex);
            }
        }

        public bool Equals(FuseNetworkIdentifier other)
        {
            return NetworkObjectId == other.NetworkObjectId && FuseIndex == other.FuseIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is FuseNetworkIdentifier other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal keys always hash alike.
            return HashCode.Combine(NetworkObjectId, FuseIndex);
        }
    }
}
