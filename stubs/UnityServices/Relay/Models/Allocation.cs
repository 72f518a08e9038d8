// Stand-in for Unity.Services.Relay.Models.Allocation: a relay allocation of this process, with its id and connection keys.
using System;

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        internal Allocation()
        {
            AllocationId = Guid.NewGuid();
            var random = new Random();
            random.NextBytes(ConnectionData);
            random.NextBytes(Key);
        }

        public Guid AllocationId { get; }

        internal byte[] ConnectionData { get; } = new byte[255];

        internal byte[] Key { get; } = new byte[64];
    }
}
