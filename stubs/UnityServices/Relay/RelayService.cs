// Stand-in for Unity.Services.Relay (Unity's relay server): allocations made in-process, each with its join code; every request is logged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace Unity.Services.Relay
{
    public sealed class RelayService
    {
        private const string CodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        private readonly Dictionary<Guid, string> _joinCodes = new Dictionary<Guid, string>();
        private readonly System.Random _random = new System.Random();

        public static RelayService Instance { get; } = new RelayService();

        public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null)
        {
            var allocation = new Allocation();
            _joinCodes[allocation.AllocationId] = new string(Enumerable.Range(0, 6).Select(_ => CodeCharacters[_random.Next(CodeCharacters.Length)]).ToArray());
            Debug.Log($"[Relay] Allocation '{allocation.AllocationId}' created for {maxConnections} connections");
            return Task.FromResult(allocation);
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            if (!_joinCodes.TryGetValue(allocationId, out string joinCode))
            {
                return Task.FromException<string>(new ArgumentException($"No relay allocation '{allocationId}'"));
            }
            Debug.Log($"[Relay] Join code of allocation '{allocationId}' is '{joinCode}'");
            return Task.FromResult(joinCode);
        }
    }

    public static class AllocationUtils
    {
        /// <summary>
        /// The relay server data that Unity Transport needs for the allocation; the relay runs in this process.
        /// </summary>
        public static RelayServerData ToRelayServerData(Allocation allocation, string connectionType)
        {
            byte[] allocationId = allocation.AllocationId.ToByteArray();
            bool isSecure = connectionType == "dtls" || connectionType == "wss";
            return new RelayServerData("127.0.0.1", 7777, allocationId, allocation.ConnectionData, allocation.ConnectionData, allocation.Key, isSecure);
        }
    }
}
