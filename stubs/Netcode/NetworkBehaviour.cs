// Stand-in for Netcode's NetworkBehaviour: network state read from its NetworkObject and NetworkManager; spawn and despawn hooks for the game to override.
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => gameObject.GetComponentInParent<NetworkObject>(true);

        public NetworkManager NetworkManager
        {
            get
            {
                var networkObject = NetworkObject;
                return networkObject != null ? networkObject.NetworkManager : NetworkManager.Singleton;
            }
        }

        public bool IsServer => IsRunning(out var networkManager) && networkManager.IsServer;
        public bool IsClient => IsRunning(out var networkManager) && networkManager.IsClient;
        public bool IsHost => IsRunning(out var networkManager) && networkManager.IsHost;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsLocalPlayer => NetworkObject != null && NetworkObject.IsLocalPlayer;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }

        /// <summary>
        /// Empty in this stub; in Netcode, NetworkBehaviour.OnDestroy releases the behaviour's
        /// network variables, so overrides there need to call base.
        /// </summary>
        public virtual void OnDestroy()
        {
        }

        private bool IsRunning(out NetworkManager networkManager)
        {
            networkManager = NetworkManager;
            return networkManager != null && networkManager.IsListening;
        }
    }
}
