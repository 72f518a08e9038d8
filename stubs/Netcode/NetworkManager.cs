// Stand-in for Netcode's NetworkManager: an in-process host; clients reach only a server started in the same process.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public struct ConnectionApprovalRequest
        {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }

        /// <summary>
        /// Lacks Netcode's Pending flag, so approval here must be decided inside the callback and
        /// cannot be finished on a later frame.
        /// </summary>
        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public uint? PlayerPrefabHash;
            public Vector3? Position;
            public Quaternion? Rotation;
            public string Reason;
        }

        private static NetworkManager _runningServer;

        public NetworkConfig NetworkConfig = new NetworkConfig();

        private readonly List<NetworkClient> _clients = new List<NetworkClient>();
        private readonly Dictionary<ulong, NetworkManager> _inProcessClients = new Dictionary<ulong, NetworkManager>();
        private NetworkManager _server;
        private ulong _nextClientId = 1;

        public static NetworkManager Singleton { get; private set; }

        public NetworkSpawnManager SpawnManager { get; private set; } = new NetworkSpawnManager();
        public NetworkPrefabHandler PrefabHandler { get; } = new NetworkPrefabHandler();
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        public string DisconnectReason { get; private set; } = string.Empty;
        public NetworkClient LocalClient => IsClient ? FindClient(LocalClientId) : null;
        public IReadOnlyList<NetworkClient> ConnectedClientsList => _clients;
        public IReadOnlyList<ulong> ConnectedClientsIds => _clients.Select(client => client.ClientId).ToList();

        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback { get; set; }

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        private void Awake()
        {
            Singleton = this;
        }

        private void OnDestroy()
        {
            Shutdown();
            if (ReferenceEquals(Singleton, this))
            {
                Singleton = null;
            }
        }

        public void AddNetworkPrefab(GameObject prefab)
        {
            if (!NetworkConfig.Prefabs.Contains(prefab))
            {
                NetworkConfig.Prefabs.Add(new NetworkPrefab { Prefab = prefab });
            }
        }

        public bool StartHost() => StartServerInternal(true);

        public bool StartServer() => StartServerInternal(false);

        public bool StartClient()
        {
            if (!CanStart())
            {
                return false;
            }

            IsClient = true;
            IsListening = true;

            // As over a real transport, the outcome arrives on a later frame.
            EngineLoop.AddFrameCallback(() =>
            {
                ConnectToServer();
                return false;
            });
            return true;
        }

        /// <summary>
        /// A call on a client is dropped silently in this stub, since DropClient returns when
        /// IsServer is false; Netcode throws NotServerException.
        /// </summary>
        public void DisconnectClient(ulong clientId, string reason)
        {
            DropClient(clientId, reason, true);
        }

        /// <summary>
        /// Shuts down within the call in this stub, and discardMessageQueue is ignored; Netcode
        /// only marks the shutdown and completes it on a later frame.
        /// </summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening)
            {
                return;
            }

            if (IsServer)
            {
                foreach (var client in _clients.Where(client => !IsHost || client.ClientId != LocalClientId).ToList())
                {
                    DropClient(client.ClientId, string.Empty, true);
                }

                foreach (var networkObject in SpawnManager.SpawnedObjects.Values.ToList())
                {
                    networkObject.DespawnInternal(!networkObject.IsSceneObject);
                }

                if (ReferenceEquals(_runningServer, this))
                {
                    _runningServer = null;
                }
            }
            else if (_server != null)
            {
                _server.DropClient(LocalClientId, string.Empty, false);
            }

            ResetState();
        }

        internal NetworkClient FindClient(ulong clientId) => _clients.Find(client => client.ClientId == clientId);

        private bool CanStart()
        {
            if (IsListening)
            {
                NetworkLog.LogWarning("Cannot start: the NetworkManager is already running");
                return false;
            }

            DisconnectReason = string.Empty;
            return true;
        }

        private bool StartServerInternal(bool host)
        {
            if (!CanStart())
            {
                return false;
            }

            IsServer = true;
            IsHost = host;
            IsClient = host;
            IsListening = true;
            LocalClientId = ServerClientId;
            _runningServer = this;

            // The objects already in the scene are spawned when the server starts.
            foreach (var networkObject in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
            {
                if (!networkObject.IsSpawned)
                {
                    networkObject.SpawnInternal(this, ServerClientId, false, true);
                }
            }

            if (host)
            {
                var response = Approve(ServerClientId, NetworkConfig.ConnectionData);
                if (!response.Approved)
                {
                    Shutdown();
                    DisconnectReason = response.Reason ?? string.Empty;
                    return false;
                }

                Connect(ServerClientId, response);
            }

            return true;
        }

        private void ConnectToServer()
        {
            if (!IsListening || IsServer || _server != null)
            {
                return;
            }

            var server = _runningServer;
            if (server == null || !server.IsListening)
            {
                Disconnected("Failed to connect to server: no host is running in this process.", LocalClientId);
                return;
            }

            var clientId = server._nextClientId++;
            var response = server.Approve(clientId, NetworkConfig.ConnectionData);
            if (!response.Approved)
            {
                Disconnected(response.Reason, clientId);
                return;
            }

            _server = server;
            LocalClientId = clientId;
            SpawnManager = server.SpawnManager;
            server._inProcessClients[clientId] = this;
            _clients.Add(server.Connect(clientId, response));
            OnClientConnectedCallback?.Invoke(clientId);
        }

        private ConnectionApprovalResponse Approve(ulong clientId, byte[] payload)
        {
            var response = new ConnectionApprovalResponse();
            // Runs the callback whenever one is set; Netcode calls it only when
            // NetworkConfig.ConnectionApproval is on, a setting this stub lacks.
            if (ConnectionApprovalCallback != null)
            {
                ConnectionApprovalCallback(new ConnectionApprovalRequest { ClientNetworkId = clientId, Payload = payload }, response);
            }
            else
            {
                response.Approved = true;
                response.CreatePlayerObject = true;
            }

            return response;
        }

        private NetworkClient Connect(ulong clientId, ConnectionApprovalResponse response)
        {
            var client = new NetworkClient { ClientId = clientId };
            _clients.Add(client);
            if (response.CreatePlayerObject)
            {
                CreatePlayerObject(clientId, response);
            }

            OnClientConnectedCallback?.Invoke(clientId);
            return client;
        }

        private void CreatePlayerObject(ulong clientId, ConnectionApprovalResponse response)
        {
            var prefab = response.PlayerPrefabHash.HasValue
                ? NetworkConfig.Prefabs.Prefabs.FirstOrDefault(p => p.SourcePrefabGlobalObjectIdHash == response.PlayerPrefabHash.Value)?.Prefab
                : NetworkConfig.PlayerPrefab;
            if (prefab == null)
            {
                return;
            }

            var position = response.Position ?? Vector3.zero;
            var rotation = response.Rotation ?? Quaternion.identity;
            var handler = PrefabHandler.GetHandler(NetworkPrefabHandler.HashOf(prefab));
            var playerObject = handler != null
                ? handler.Instantiate(clientId, position, rotation)
                : Instantiate(prefab, position, rotation).GetComponent<NetworkObject>();
            if (playerObject == null)
            {
                NetworkLog.LogError($"Player prefab '{prefab.name}' has no NetworkObject");
                return;
            }

            playerObject.SpawnInternal(this, clientId, true, false);
        }

        private void DropClient(ulong clientId, string reason, bool notifyClient)
        {
            var client = FindClient(clientId);
            if (!IsServer || client == null || (IsHost && clientId == LocalClientId))
            {
                return;
            }

            _clients.Remove(client);
            if (client.PlayerObject != null && client.PlayerObject.IsSpawned)
            {
                client.PlayerObject.DespawnInternal(true);
            }

            OnClientDisconnectCallback?.Invoke(clientId);
            if (_inProcessClients.Remove(clientId, out var clientManager) && notifyClient)
            {
                clientManager.Disconnected(reason, clientId);
            }
        }

        private void Disconnected(string reason, ulong clientId)
        {
            ResetState();
            DisconnectReason = reason ?? string.Empty;
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        private void ResetState()
        {
            IsServer = false;
            IsClient = false;
            IsHost = false;
            IsListening = false;
            LocalClientId = ServerClientId;
            _clients.Clear();
            _server = null;
            SpawnManager = new NetworkSpawnManager();
        }
    }
}
