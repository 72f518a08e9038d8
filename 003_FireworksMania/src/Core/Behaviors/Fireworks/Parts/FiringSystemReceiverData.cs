/*
 * A network-serialized pair of bytes giving a firing system receiver's module and cue.
 * Serialization reads and writes the two fields in one fixed order, and equality compares both
 * fields.
 */
using System;
using Unity.Netcode;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// The module (1-12) and cue (1-36) a receiver answers to; default means unassigned.
    /// </summary>
    [Serializable]
    public struct FiringSystemReceiverData : INetworkSerializable, IEquatable<FiringSystemReceiverData>
    {
        public byte ModuleIndex;
        public byte CueIndex;

        /// <summary>
        /// Either index at zero means unassigned: module 3 with cue 0 has no value.
        /// </summary>
        public bool HasValue => ModuleIndex > 0 && CueIndex > 0;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Module is read before cue, the same order the writer uses; changing one side alone
            // would swap the fields on the wire.
            if (serializer.IsReader)
            {
                var reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out ModuleIndex);
                reader.ReadValueSafe(out CueIndex);
            }
            else
            {
                var writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(ModuleIndex);
                writer.WriteValueSafe(CueIndex);
            }
        }

        public bool Equals(FiringSystemReceiverData other)
        {
            return ModuleIndex == other.ModuleIndex && CueIndex == other.CueIndex;
        }
    }
}
