// Stand-in for Netcode's NetworkObject: in-process spawn registry entry; spawning calls OnNetworkSpawn on its NetworkBehaviours, despawning OnNetworkDespawn.
using System;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        /// <summary>
        /// The prefab hash comes from this per-process counter, so it depends on the order in which
        /// objects are constructed; Netcode computes it in the editor from the asset's or scene
        /// object's global id.
        /// </summary>
        private static uint _nextGlobalObjectIdHash = 1;

        /// <summary>Identifies the prefab: serialized, so an instance keeps the hash of the prefab it was cloned from.</summary>
        [SerializeField] private uint GlobalObjectIdHash = _nextGlobalObjectIdHash++;

        private NetworkManager _networkManager;

        public uint PrefabIdHash => GlobalObjectIdHash;
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsPlayerObject { get; private set; }
        internal bool IsSceneObject { get; private set; }

        public NetworkManager NetworkManager => IsSpawned ? _networkManager : NetworkManager.Singleton;
        public bool IsOwner => IsSpawned && OwnerClientId == _networkManager.LocalClientId;
        public bool IsLocalPlayer => IsPlayerObject && IsOwner;

        /// <summary>
        /// destroyWithScene is ignored in this stub; in Netcode, it ties the object to the
        /// unloading of its scene.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => SpawnInternal(NetworkManager, NetworkManager.ServerClientId, false, false);

        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) => SpawnInternal(NetworkManager, clientId, false, false);

        internal void SpawnInternal(NetworkManager networkManager, ulong ownerClientId, bool playerObject, bool sceneObject)
        {
            if (networkManager == null || !networkManager.IsListening)
            {
                throw new InvalidOperationException("NetworkManager is not listening, start a server or host before spawning objects");
            }

            if (!networkManager.IsServer)
            {
                // Throws InvalidOperationException here, where Netcode throws NotServerException,
                // so a catch for that type will not see it.
                throw new InvalidOperationException("Only server can spawn NetworkObjects");
            }

            if (IsSpawned)
            {
                throw new InvalidOperationException($"Object '{name}' is already spawned");
            }

            _networkManager = networkManager;
            NetworkObjectId = networkManager.SpawnManager.NextNetworkObjectId();
            OwnerClientId = ownerClientId;
            IsPlayerObject = playerObject;
            IsSceneObject = sceneObject;
            IsSpawned = true;
            networkManager.SpawnManager.SpawnedObjects[NetworkObjectId] = this;

            if (playerObject)
            {
                var client = networkManager.FindClient(ownerClientId);
                if (client != null)
                {
                    client.PlayerObject = this;
                }
            }

            foreach (var networkBehaviour in GetNetworkBehaviours())
            {
                networkBehaviour.OnNetworkSpawn();
            }
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned)
            {
                NetworkLog.LogErrorServer($"Object '{name}' is not spawned!");
                return;
            }

            DespawnInternal(destroy);
        }

        internal void DespawnInternal(bool destroy)
        {
            foreach (var networkBehaviour in GetNetworkBehaviours())
            {
                networkBehaviour.OnNetworkDespawn();
            }

            var networkManager = _networkManager;
            IsSpawned = false;
            networkManager.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            var client = IsPlayerObject ? networkManager.FindClient(OwnerClientId) : null;
            if (client != null && client.PlayerObject == this)
            {
                client.PlayerObject = null;
            }

            if (destroy)
            {
                var handler = networkManager.PrefabHandler.GetHandler(PrefabIdHash);
                if (handler != null)
                {
                    handler.Destroy(this);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        public void ChangeOwnership(ulong newOwnerClientId)
        {
            // Sets the owner with no checks in this stub; Netcode throws NotServerException when
            // this is called off the server and raises the ownership-change callbacks.
            OwnerClientId = newOwnerClientId;
        }

        public void RemoveOwnership()
        {
            OwnerClientId = NetworkManager.ServerClientId;
        }

        public bool TrySetParent(Transform parent, bool worldPositionStays = true)
        {
            if (!IsSpawned)
            {
                return false;
            }

            // Any transform is accepted in this stub; Netcode returns false unless the caller is
            // the server and the parent is null or carries a spawned NetworkObject.
            transform.SetParent(parent, worldPositionStays);
            return true;
        }

        private NetworkBehaviour[] GetNetworkBehaviours()
        {
            return GetComponentsInChildren<NetworkBehaviour>(true)
                .Where(networkBehaviour => networkBehaviour.NetworkObject == this)
                .ToArray();
        }

        private void OnDestroy()
        {
            // A spawned object destroyed directly is despawned first, as Netcode does.
            if (IsSpawned)
            {
                DespawnInternal(false);
            }
        }
    }
}
