// Stand-in for Netcode's NetworkConfig, prefab list, prefab handler, clients and spawn registry: in-process holders the NetworkManager stand-in uses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    [Serializable]
    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
        public NetworkPrefabs Prefabs = new NetworkPrefabs();
        public byte[] ConnectionData = new byte[0];
        public NetworkTransport NetworkTransport;
    }

    [Serializable]
    public class NetworkPrefabs
    {
        [SerializeField] private List<NetworkPrefab> _prefabs = new List<NetworkPrefab>();

        public IReadOnlyList<NetworkPrefab> Prefabs => _prefabs;

        public bool Contains(GameObject prefab) => _prefabs.Exists(p => p.Prefab == prefab);

        internal void Add(NetworkPrefab networkPrefab) => _prefabs.Add(networkPrefab);
    }

    [Serializable]
    public class NetworkPrefab
    {
        public GameObject Prefab;
        public uint SourceHashToOverride;
        public uint TargetPrefabGlobalObjectIdHash;

        /// <summary>
        /// Always the hash of Prefab in this stub, and SourceHashToOverride is never read; in
        /// Netcode, an override of type Hash reports SourceHashToOverride instead.
        /// </summary>
        public uint SourcePrefabGlobalObjectIdHash => NetworkPrefabHandler.HashOf(Prefab);
    }

    public class NetworkClient
    {
        public ulong ClientId { get; internal set; }
        public NetworkObject PlayerObject { get; internal set; }
    }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();

        private ulong _nextNetworkObjectId = 1;

        internal ulong NextNetworkObjectId() => _nextNetworkObjectId++;
    }

    public interface INetworkPrefabInstanceHandler
    {
        NetworkObject Instantiate(ulong ownerClientId, Vector3 position, Quaternion rotation);

        void Destroy(NetworkObject networkObject);
    }

    public class NetworkPrefabHandler
    {
        private readonly Dictionary<uint, INetworkPrefabInstanceHandler> _handlers = new Dictionary<uint, INetworkPrefabInstanceHandler>();

        public bool AddHandler(GameObject networkPrefabAsset, INetworkPrefabInstanceHandler instanceHandler)
        {
            var hash = HashOf(networkPrefabAsset);
            return hash != 0 && _handlers.TryAdd(hash, instanceHandler);
        }

        public bool RemoveHandler(GameObject networkPrefabAsset) => _handlers.Remove(HashOf(networkPrefabAsset));

        internal INetworkPrefabInstanceHandler GetHandler(uint prefabIdHash) => _handlers.GetValueOrDefault(prefabIdHash);

        internal static uint HashOf(GameObject prefab)
        {
            var networkObject = prefab != null ? prefab.GetComponent<NetworkObject>() : null;
            return networkObject != null ? networkObject.PrefabIdHash : 0;
        }
    }
}
