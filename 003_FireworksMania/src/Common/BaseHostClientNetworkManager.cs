/*
 * Shared base for host and client setup: it spawns the NetworkManager from a prefab and selects
 * which transport component on it Netcode will use. Subclasses call EnsureFreshNetworkManager
 * first and GetAndSetNetworkTransport after it, because the latter reads NetworkManager.Singleton,
 * which must exist by then.
 */
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Common
{
    public abstract class BaseHostClientNetworkManager : MonoBehaviour
    {
        [SerializeField][Header("Prefabs")]
        private GameObject _networkManagerPrefab;

        protected void EnsureFreshNetworkManager()
        {
            // Throws instead of reusing an existing manager, so the previous session's manager
            // must be destroyed before a new start.
            if (Unity.Netcode.NetworkManager.Singleton != null && Unity.Netcode.NetworkManager.Singleton.gameObject != null)
            {
                throw new UnityException("NetworkManager already exists - something is wrong!");
            }

            Instantiate(_networkManagerPrefab);
        }

        protected T GetAndSetNetworkTransport<T>() where T : Unity.Netcode.NetworkTransport
        {
            var networkTransport = Unity.Netcode.NetworkManager.Singleton
                .GetComponent<T>();
            Preconditions.CheckNotNull(networkTransport, $"NetworkTransport of type '{typeof(T)}' was not found on NetworkManager GameObject", this);

            Unity.Netcode.NetworkManager.Singleton.NetworkConfig.NetworkTransport = networkTransport;

            return networkTransport;
        }
    }
}
