/*
 * Hosts a multiplayer or singleplayer game session as a singleton: it prepares a fresh
 * NetworkManager, creates matchmaking lobbies, starts Netcode as host or server, and tears
 * everything down again. Each start method first runs Setup, which registers prefabs, collects
 * spawn points, creates the Unity lobby (plus a Steam lobby for Steam relay) and hooks the
 * approval, connect and disconnect callbacks. Approval checks capacity and bans, stores each
 * client's payload in a dictionary keyed by Netcode client id, and picks a spawn point. The
 * connect and disconnect callbacks, kick, ban and the periodic lobby cleanup all read that
 * dictionary. Background coroutines keep the lobby alive, prune stale lobby members and save the
 * dirty game config.
 */
using FireworksMania.Core.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Persistance;
using FireworksMania.Replay;
using FireworksMania.UI;
using Netcode.Transports.Facepunch;
using Newtonsoft.Json;
using QFSW.QC;
using QFSW.QC.Suggestors;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Networking.Transport.Relay;
using Unity.Networking.Transport.Error;
using Unity.Services.Analytics;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using Event = Unity.Services.Analytics.Event;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace FireworksMania.Common
{
    /// <summary>
    /// Scene component that must exist only once; it owns the lobby handles and the per-client data
    /// for the current session, and is reset by each Setup call.
    /// </summary>
    public class HostNetworkManager : BaseHostClientNetworkManager
    {
        [Header("Prefabs")]
        [SerializeField] private SharedNetworkManager _sharedNetworkManagerPrefab;

        /// <summary>
        /// Config of the running session, set at the start of Setup and read by approval
        /// (MaxPlayers), the save coroutine and MaxPlayers.
        /// </summary>
        private GameHostConfig _currentGameConfig;
        /// <summary>
        /// Unity lobby created in SetupUnityLobby; it stays null in singleplayer and after a
        /// successful TryDeleteUnityLobby.
        /// </summary>
        private Lobby _unityLobby;
        /// <summary>
        /// Set only for SteamRelay sessions; cleared when the lobby is left.
        /// </summary>
        private Steamworks.Data.Lobby? _steamLobby;
        /// <summary>
        /// Filled by the approval callback before a client finishes connecting, so the connected
        /// callback can find the same entry; entries are removed on disconnect.
        /// </summary>
        private Dictionary<ulong, ConnectedPlayerData> _clientDataDictionary = new Dictionary<ulong, ConnectedPlayerData>();
        /// <summary>
        /// Interval between passes that prune lobby members who are no longer in game.
        /// </summary>
        private readonly float _manualLobbyUpdateTimeInSeconds = 15f;
        /// <summary>
        /// Grace period: a lobby member updated more recently than this is never pruned, even if no
        /// connected client matches it.
        /// </summary>
        private readonly float _minTimeSinceLastUpdatedInSeconds = 60f;
        private List<PlayerSpawnLocation> _playerSpawnLocations = new();

        private static HostNetworkManager _instance;
        public static HostNetworkManager Instance => _instance;

        public GameHostConfig Config => _currentGameConfig;

        /// <summary>
        /// Registers the singleton; a second instance throws instead of replacing the first.
        /// </summary>
        private void Awake()
        {
            if (_instance != null)
            {
                throw new UnityException($"{nameof(HostNetworkManager)} already exists - only once you ever be created per game");
            }

            _instance = this;
        }

        /// <summary>
        /// Shuts the session down when this object is destroyed; the method is async void, so the
        /// shutdown carries on after OnDestroy returns.
        /// </summary>
        private async void OnDestroy()
        {
            await ShutdownHost();
        }

        /// <summary>
        /// Singleplayer path: Setup creates no lobby for this connection type, so the shared config
        /// gets an empty lobby code and no heartbeat or lobby cleanup coroutine is started, only
        /// the 5-second config save loop.
        /// </summary>
        public async UniTask StartSingleplayerHostAsync(GameHostConfig config)
        {
            await Setup(config);
            // The host's own connection carries the same ASCII JSON payload a remote client sends,
            // so the approval callback can record the host like any other player.
            NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes(AuthManager.Instance.GetClientPayloadAsJson());

            NetworkManager.Singleton.StartHost();

            SharedNetworkManager.Instance.SetSharedGameHostConfig(string.Empty, config);

            StartCoroutine(SaveGameHostConfigCoroutine(5));

            TrackGameSession(config);
        }

        /// <summary>
        /// Multiplayer host path; it reads _unityLobby right after Setup, so it relies on Setup
        /// having created the Unity lobby.
        /// </summary>
        public async UniTask StartHostAsync(GameHostConfig config)
        {
            await Setup(config);

            Messenger.Broadcast(new MessengerEventLoadSceneProgress("Starting host...", 0.8f));
            // Gives the player loop a frame so the progress message can appear before the blocking
            // StartHost call.
            await UniTask.Yield();

            NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes(AuthManager.Instance.GetClientPayloadAsJson());

            NetworkManager.Singleton.StartHost();

            SharedNetworkManager.Instance.SetSharedGameHostConfig(_unityLobby.LobbyCode, config);

            NetworkLog.LogInfo($"Started Lobby: {_unityLobby.LobbyCode} ({config.HostConfig.ConnectionType})");

            await UniTask.Yield();

            // Heartbeat every 15 seconds keeps the Unity lobby alive, while the cleanup loop runs
            // every 15 seconds and the config save loop every 5.
            StartCoroutine(HeartbeatLobbyCoroutine(_unityLobby.Id, 15));
            StartCoroutine(ManualUpdatePlayerCountLobbyCoroutine(_unityLobby.Id, _manualLobbyUpdateTimeInSeconds));
            StartCoroutine(SaveGameHostConfigCoroutine(5));

            TrackGameSession(config);
        }

        /// <summary>
        /// Dedicated-server path: unlike the host paths it sets no ConnectionData, because there is
        /// no local client connection to approve.
        /// </summary>
        public async UniTask StartServerAsync(GameHostConfig config)
        {
            await Setup(config);

            NetworkManager.Singleton.StartServer();

            SharedNetworkManager.Instance.SetSharedGameHostConfig(_unityLobby.LobbyCode, config);

            StartCoroutine(HeartbeatLobbyCoroutine(_unityLobby.Id, 15));
            StartCoroutine(ManualUpdatePlayerCountLobbyCoroutine(_unityLobby.Id, _manualLobbyUpdateTimeInSeconds));
            StartCoroutine(SaveGameHostConfigCoroutine(5));

            TrackGameSession(config);
        }

        /// <summary>
        /// Records an analytics event only in built players, never in the editor; the debug log is
        /// written either way.
        /// </summary>
        private void TrackGameSession(GameHostConfig config)
        {
            if (!Application.isEditor)
            {
                AnalyticsService.Instance.RecordEvent(new AnalyticsGameSessionEvent()
                {
                    MapName = config.GameConfig.Map,
                    GameMode = config.HostConfig.ConnectionType.ToString(),
                    IsPrivate = config.HostConfig.IsPrivate,
                });
            }

            Debug.Log($"Starting game -> GameMode: '{config.HostConfig.ConnectionType}', MapName: '{config.GameConfig.Map}'");
        }


        /// <summary>
        /// Order matters: callbacks are unhooked first so the mass disconnect below does not run
        /// the per-player leave handling, then clients are dropped, the Unity lobby is deleted and
        /// the Steam lobby is left before Netcode shuts down and its GameObject is destroyed.
        /// </summary>
        public async UniTask ShutdownHost()
        {
            // Does nothing when no NetworkManager exists, so calling it twice is harmless.
            if (NetworkManager.Singleton.OrNull() != null)
            {
                NetworkManager.Singleton.OnClientConnectedCallback -= Host_NetworkManager_OnClientConnectedCallback;
                NetworkManager.Singleton.OnClientDisconnectCallback -= Host_NetworkMananger_OnClientDisconnectCallback;

                DisconnectAllClients();

                await TryDeleteUnityLobby();

                // TryDeleteUnityLobby also leaves the Steam lobby when the delete succeeds; this
                // call covers a failed delete and is a no-op otherwise because _steamLobby is
                // cleared after leaving.
                TryLeaveSteamLobby();

                NetworkManager.Singleton.Shutdown();
                Destroy(NetworkManager.Singleton.gameObject);
            }
        }

        /// <summary>
        /// Client id 0 is the server's own id and is skipped, and ToList takes a snapshot so
        /// disconnecting does not change the sequence being iterated.
        /// </summary>
        private void DisconnectAllClients()
        {
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.ConnectedClientsList.Any())
            {
                // disconnect all connected clients indiviudlly (hosts disconnect shortly after that)
                foreach (ulong clientId in NetworkManager.Singleton.ConnectedClientsList
                    .Where(x => x.ClientId != 0)
                    .Select(x => x.ClientId)
                    .ToList())
                {
                    NetworkManager.Singleton.DisconnectClient(clientId, "Server shutdown");
                }
            }
        }

        /// <summary>
        /// Order matters: prefabs must be registered on the fresh NetworkManager before it starts,
        /// spawn points are read from the currently loaded scene, and the lobby also selects the
        /// transport before the callbacks are hooked. The SharedNetworkManager prefab is
        /// instantiated last because the start methods use SharedNetworkManager.Instance right
        /// after this.
        /// </summary>
        private async UniTask Setup(GameHostConfig config)
        {
            _currentGameConfig = config;

            EnsureFreshNetworkManager();

            await SceneLoadingManager.Instance.PopulateNetworkManagerPrefabsAsync();

            PopulatePlayerSpawnLocations();

            await SetupUnityLobby(config);

            NetworkManager.Singleton.ConnectionApprovalCallback = Host_NetworkMananger_ConnctionApprovalCallBack;
            NetworkManager.Singleton.OnClientDisconnectCallback += Host_NetworkMananger_OnClientDisconnectCallback;
            NetworkManager.Singleton.OnClientConnectedCallback += Host_NetworkManager_OnClientConnectedCallback;

            Instantiate(_sharedNetworkManagerPrefab);
        }

        /// <summary>
        /// Picks the transport and creates the lobbies for the connection type. Direct requires IP
        /// and a non-zero port, SteamRelay creates a Steam lobby first, Singleplayer returns with
        /// no lobby, and any other type throws ArgumentException.
        /// </summary>
        private async UniTask SetupUnityLobby(GameHostConfig config)
        {
            var publicLobbyData = CreatePublicLobbyData(config);
            var memberLobbyData = CreateMemberLobbyData(config);

            // connection payload
            if (config.HostConfig.ConnectionType == ConnectionTypes.Direct)
            {
                if (string.IsNullOrEmpty(config.HostConfig.IP))
                {
                    throw new UnityException("Missing IP from host.config file or command args");
                }
                else if (config.HostConfig.Port == 0)
                {
                    throw new UnityException("Missing Port from host.config file or command args");
                }

                var transport = GetAndSetNetworkTransport<UnityTransport>();
                // Binds to all local interfaces on the configured port; the configured IP is only
                // published to members through the member lobby data.
                transport.SetConnectionData("0.0.0.0", config.HostConfig.Port, "0.0.0.0");
            }
            else if (config.HostConfig.ConnectionType == ConnectionTypes.SteamRelay)
            {
                try
                {
                    var steamId = await CreateSteamLobbyAndSetupNetworkManager(config.HostConfig.MaxPlayers, config.HostConfig.IsPrivate);

                    memberLobbyData.ConnectionType = ConnectionTypes.SteamRelay;
                    // Clients read this Steam lobby id from the member-only lobby data to reach
                    // the host through Steam.
                    memberLobbyData.SteamLobbyId = steamId.Value;

                    GetAndSetNetworkTransport<FacepunchTransport>();
                }
                catch (Exception e)
                {
                    // A Steam failure is only logged and the method returns before the Unity lobby
                    // is created, so _unityLobby stays as it was.
                    Debug.LogError(e);
                    return;
                }
            }
            else
            {
                if (config.HostConfig.ConnectionType == ConnectionTypes.Singleplayer)
                {
                    return; // singleplayer
                }

                throw new ArgumentException($"Unable to handle ConnectionType '{config.HostConfig.ConnectionType}'");
            }

            _unityLobby = await CreateUnityLobby(config, publicLobbyData, memberLobbyData);

            // Cross-links the lobbies so someone who finds the Steam lobby can look up the
            // matching Unity lobby by id or code.
            if (_steamLobby != null)
            {
                // steam lobby data
                _steamLobby.Value.SetData("Id", _unityLobby.Id);
                _steamLobby.Value.SetData("LobbyCode", _unityLobby.LobbyCode);
            }
        }

        /// <summary>
        /// Returns the chosen index and the list size for logging. With no spawn points it returns
        /// index 0, length 0 and the origin with no rotation; otherwise Random.Range with an int
        /// upper bound picks 0..Count-1, e.g. 0..3 for four spawn points.
        /// </summary>
        private (int index, int length, Vector3 pos, Quaternion rot) GetRandomPlayerSpawnLocation()
        {
            if (_playerSpawnLocations.Count == 0)
            {
                return (0, 0, Vector3.zero, Quaternion.identity);
            }

            var index = UnityEngine.Random.Range(0, _playerSpawnLocations.Count);
            var count = _playerSpawnLocations.Count;
            var spawn = _playerSpawnLocations[index];
            return (index, count, spawn.transform.position, spawn.transform.rotation);
        }

        /// <summary>
        /// Replaces the list on every Setup with the active PlayerSpawnLocation objects found at
        /// that moment.
        /// </summary>
        private void PopulatePlayerSpawnLocations()
        {
            _playerSpawnLocations = FindObjectsOfType<PlayerSpawnLocation>()
                .ToList();

            Debug.Log($"Found {_playerSpawnLocations.Count} player spawn locations");
        }

        /// <summary>
        /// Looks up the data stored during approval; a default value means approval never recorded
        /// this client, so the player is not added to the shared list.
        /// </summary>
        private void Host_NetworkManager_OnClientConnectedCallback(ulong clientId)
        {
            ConnectedPlayerData playerData = TryFindClientPayload(clientId);
            if (!playerData.Equals(default(ConnectedPlayerData)))
            {
                SharedNetworkManager.Instance.ConnectedPlayers.Add(playerData);
                Debug.Log($"Player '{playerData.Username}' joined server");

                // server message chat
                SharedNetworkManager.Instance.WritePlayerJoinedToAllClients($"{playerData.Username} joined server");
            }
            else
            {
                Debug.LogError($"OnClientConnected (ClientId: '{clientId}'). Player joined but failed to add client as no client data was found");
            }
        }

        /// <summary>
        /// Undoes the connect handling: it removes the player from the shared list, announces the
        /// leave, removes the player from the Unity lobby by Unity player id, and finally drops the
        /// dictionary entry. Lobby errors are only logged, so the local cleanup still runs.
        /// </summary>
        private async void Host_NetworkMananger_OnClientDisconnectCallback(ulong clientId)
        {
            ConnectedPlayerData playerData = TryFindClientPayload(clientId);
            if (!playerData.Equals(default(ConnectedPlayerData)))
            {
                SharedNetworkManager.Instance.ConnectedPlayers.Remove(playerData);
                Debug.Log($"Player '{playerData.Username}' left server");

                // server message chat
                SharedNetworkManager.Instance.WritePlayerLeftToAllClients($"{playerData.Username} left server");

                // unity lobby
                try
                {
                    if ((LobbyService.Instance != null) && (_unityLobby != null))
                    {
                        await LobbyService.Instance.RemovePlayerAsync(_unityLobby?.Id, playerData.UnityPlayerId.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }

                if (_clientDataDictionary.TryGetValue(clientId, out _))
                {
                    _clientDataDictionary.Remove(clientId);
                }
            }
            else
            {
                Debug.LogError($"OnClientDisconnect (ClientId: '{clientId}'). Player left but failed to remove client as no client data was found");
            }
        }

        /// <summary>
        /// Runs before a client joins and rejects in this order: full server, missing payload,
        /// banned identity. Capacity counts every connected id including the host, e.g. with
        /// MaxPlayers 8 and a host plus 7 clients the count is 8 and the next request is refused.
        /// </summary>
        private void Host_NetworkMananger_ConnctionApprovalCallBack(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
        {
            // full
            if (NetworkManager.Singleton.ConnectedClientsIds.Count >= _currentGameConfig.HostConfig.MaxPlayers)
            {
                response.Reason = "Game is full";
                response.Approved = false;

                NetworkLog.LogError($"Disapproved client['{request.ClientNetworkId}'] with reason: '{response.Reason}'");
                return;
            }

            if (request.Payload == null || !request.Payload.Any())
            {
                NetworkLog.LogError($"Client['{request.ClientNetworkId}']: No ClientPayload received - connection disapproved");
                response.Approved = false;
                return;
            }

            // client payload
            string clientPayloadJson = Encoding.ASCII.GetString(request.Payload);
            // The payload is ASCII JSON, matching how the host encodes its own ConnectionData in
            // the start methods.
            PlayerConnectionPayload clientPayload = JsonConvert.DeserializeObject<PlayerConnectionPayload>(clientPayloadJson);

            // if player has been perm bamned in this game instance, deny trying to connect
            if (BannedPlayersManager.Instance.IsPlayerBanned(clientPayload.UniqueIdentifier, out var banData))
            {
                // Bans are matched on the payload's UniqueIdentifier, the same key BanPlayer
                // stores; the rejection reason falls back to "Banned" when the stored reason is
                // empty.
                NetworkLog.LogWarning($"Client['{request.ClientNetworkId}'] Attempted to connect but were rejected due to ban. Username: '{clientPayload.Username}'");

                response.Reason = string.IsNullOrEmpty(banData.Reason) ? "Banned" : banData.Reason;
                response.Approved = false;
                return;
            }

            ConnectedPlayerData playerData = new()
            {
                UniqueIdentifier = clientPayload.UniqueIdentifier,
                UnityPlayerId = clientPayload.UnityPlayerId,
                Username = clientPayload.Username,
                ClientNetworkId = request.ClientNetworkId,
            };


            // save client data for later
            _clientDataDictionary[request.ClientNetworkId] = playerData;

            // random spawn position
            (int index, int length, Vector3 position, Quaternion rotation) spawnLocation = GetRandomPlayerSpawnLocation();

            response.Approved = true;
            response.Position = spawnLocation.position;
            response.Rotation = spawnLocation.rotation;
            // Netcode spawns a player object at the chosen point; a null prefab hash makes it use
            // the default player prefab.
            response.CreatePlayerObject = true;
            response.PlayerPrefabHash = null;

            // Index is shown 1-based, e.g. index 2 of 5 spawn points is logged as "3/5".
            NetworkLog.LogInfo($"Client['{request.ClientNetworkId}'] UniqueIdentifier: '{playerData.UniqueIdentifier}', PlayerName: '{playerData.Username}', " +
                $"SpawnLocation {spawnLocation.index + 1}/{spawnLocation.length}, Position: {spawnLocation.position}, Rotation: {spawnLocation.rotation}");
        }

        

        /// <summary>
        /// Loops until the coroutine is stopped or its object is destroyed; real-time waits keep
        /// the 15-second cadence independent of Time.timeScale.
        /// </summary>
        private IEnumerator HeartbeatLobbyCoroutine(string lobbyId, float waitTimeSeconds)
        {
            var delay = new WaitForSecondsRealtime(waitTimeSeconds);
            while (true)
            {
#pragma warning disable CS4014
                // The ping task is not awaited, so a failed ping is neither waited for nor caught
                // here and the loop keeps going.
                LobbyService.Instance.SendHeartbeatPingAsync(lobbyId);
#pragma warning restore CS4014

                yield return delay;
            }
        }

        /// <summary>
        /// _unityLobby is cleared only after a successful delete; a LobbyServiceException is logged
        /// and the reference kept.
        /// </summary>
        private async UniTask TryDeleteUnityLobby()
        {
            if (_unityLobby == null) return;

            try
            {
                Debug.Log($"Deleting Unity lobby '{_unityLobby.Id}'");

                await LobbyService.Instance.DeleteLobbyAsync(_unityLobby.Id);
                _unityLobby = null;

                TryLeaveSteamLobby();
            }
            catch (LobbyServiceException e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Leave errors are logged and _steamLobby is then kept, since the clear happens only after
        /// Leave returns.
        /// </summary>
        private void TryLeaveSteamLobby()
        {
            if (_steamLobby == null) return;

            try
            {
                Debug.Log($"Leaving Steam lobby '{_steamLobby.Value.Id}'");

                _steamLobby.Value.Leave();
                _steamLobby = null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Removes lobby members that have no matching connected client. Each pass fetches the
        /// lobby on the thread pool and waits for it without blocking the main thread; a failed
        /// fetch is logged and retried after the normal delay.
        /// </summary>
        private IEnumerator ManualUpdatePlayerCountLobbyCoroutine(string lobbyId, float waitTimeSeconds)
        {
            var delay = new WaitForSecondsRealtime(waitTimeSeconds);
            while (true)
            {
                var getLobbyTask = Task.Run<Lobby>(async () =>
                {
                    return await LobbyService.Instance.GetLobbyAsync(lobbyId);
                });

                yield return new WaitUntil(() => getLobbyTask.IsCompleted);

                if (getLobbyTask.IsFaulted)
                {
                    Debug.LogException(getLobbyTask.Exception);
                    yield return delay;
                    continue;
                }

                var lobby = getLobbyTask.Result;

                // The Unity player ids of everyone currently recorded through approval; lobby
                // members outside this set are candidates for removal.
                var unityAuthIdentifiers = _clientDataDictionary.Values.Select(x => x.UnityPlayerId.ToString()).ToHashSet();
                foreach (var lobbyPlayer in lobby.Players)
                {
                    // The host's own lobby membership is never pruned.
                    if (lobbyPlayer.Id == AuthenticationService.Instance.PlayerId) continue;

                    // player can have been in game, but another player (number 1 is not remove until the last state is fetched from host)
                    var secondsSinceLastUpdate = DateTime.UtcNow - lobbyPlayer.LastUpdated.ToUniversalTime();
                    // Example: a member last updated 45 seconds ago is kept under the 60-second
                    // grace, while one updated 90 seconds ago with no connected client is removed.
                    if (secondsSinceLastUpdate < TimeSpan.FromSeconds(_minTimeSinceLastUpdatedInSeconds))
                    {
                        continue;
                    }

                    if (!unityAuthIdentifiers.Contains(lobbyPlayer.Id))
                    {
                        var removePlayerTask = Task.Run(async () =>
                        {
                            try
                            {
                                await LobbyService.Instance.RemovePlayerAsync(lobbyId, lobbyPlayer.Id);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        });

                        // Removals run one at a time, and a failed removal is logged inside the
                        // task, so the info line below is written either way.
                        yield return new WaitUntil(() => removePlayerTask.IsCompleted);

                        NetworkLog.LogInfo($"LobbyPlayer '{lobbyPlayer.Id}' no longer ingame and therefore removed from Lobby");
                    }
                }

                yield return delay;
            }
        }

        /// <summary>
        /// Saves at most once per interval and only when the game config reports changes; the dirty
        /// flag is reset after the save task completes.
        /// </summary>
        private IEnumerator SaveGameHostConfigCoroutine(float waitTimeSeconds)
        {
            var delay = new WaitForSecondsRealtime(waitTimeSeconds);
            while (true)
            {
                if (_currentGameConfig.GameConfig.IsDirty)
                {
                    yield return SaveCurrentGameHostConfigToFile().ToCoroutine();
                    _currentGameConfig.GameConfig.ResetIsDirty();
                }

                yield return delay;
            }
        }

        /// <summary>
        /// Singleplayer and multiplayer configs are saved through separate persistence calls.
        /// </summary>
        private async UniTask SaveCurrentGameHostConfigToFile()
        {
            if (_currentGameConfig.HostConfig.ConnectionType == ConnectionTypes.Singleplayer)
            {
                await GameHostConfigPersistenceManager.Instance.SaveSinglePlayerHostConfigAsync(_currentGameConfig);
            }
            else
            {
                await GameHostConfigPersistenceManager.Instance.SaveHostConfigAsync(_currentGameConfig);
            }
        }

        /// <summary>
        /// Console command whose argument is suggested from inventory entity ids; it only acts on
        /// the server, where the shared manager applies the lock.
        /// </summary>
        [Command]
        public void AddLockedItem([InventoryEntityId] string entityId)
        {
            if (!NetworkManager.Singleton.IsServer)
            {
                Debug.LogError($"Item Lock is only available on host");
                return;
            }

            SharedNetworkManager.Instance.AddLockedItem(entityId);
        }

        [Command]
        public void RemoveLockedItem([InventoryEntityId] string entityId)
        {
            if (!NetworkManager.Singleton.IsServer)
            {
                Debug.LogError($"Item Unlock is only available on host");
                return;
            }

            SharedNetworkManager.Instance.RemoveLockedItem(entityId);
        }

        /// <summary>
        /// Returns default(ConnectedPlayerData) for an unknown id, so callers compare against
        /// default to detect a missing entry.
        /// </summary>
        public ConnectedPlayerData TryFindClientPayload(ulong clientId)
        {
            if (_clientDataDictionary.TryGetValue(clientId, out var savedClientData))
            {
                return savedClientData;
            }

            return default(ConnectedPlayerData);
        }

        /// <summary>
        /// Host-only; it does nothing when no clients are connected and refuses client id 0, the
        /// host itself. A reason "spam" becomes "You have been kicked (spam)"; an empty reason
        /// leaves "You have been kicked " with a trailing space.
        /// </summary>
        public void KickPlayer(ulong clientId, string reason = "")
        {
            if (!NetworkManager.Singleton.IsServer)
            {
                Debug.LogWarning($"Only available for Host");
                return;
            }

            if (NetworkManager.Singleton != null && NetworkManager.Singleton.ConnectedClientsList.Any())
            {
                if (clientId == 0)
                {
                    UINotificationManager.Instance.ShowOkModalPopup($"Oops!", $"Unable to kick the host", "Ok");
                    return;
                }

                if (!string.IsNullOrEmpty(reason))
                {
                    reason = $"({reason})";
                }

                NetworkManager.Singleton.DisconnectClient(clientId, $"You have been kicked {reason}");

                var clientData = TryFindClientPayload(clientId);
                UINotificationManager.Instance.ShowOkModalPopup("Player kicked", $"Kicked player '{clientData.Username}' (ID:{clientId})", "Ok");
            }
        }

        /// <summary>
        /// Records a ban keyed by the player's UniqueIdentifier, which the approval callback checks
        /// on later connects, then disconnects the client the same way as KickPlayer.
        /// </summary>
        public void BanPlayer(ulong clientId, string reason = "")
        {
            if (!NetworkManager.Singleton.IsServer)
            {
                Debug.Log($"Only available for Host");
                return;
            }

            if (NetworkManager.Singleton != null && NetworkManager.Singleton.ConnectedClientsList.Any())
            {
                if (clientId == 0)
                {
                    UINotificationManager.Instance.ShowOkModalPopup($"Oops!", $"Unable to ban the host", "Ok");
                    return;
                }

                // banned players (also deny in case chaning back to private game)
                var clientData = TryFindClientPayload(clientId);
                // Without stored data the ban cannot be recorded, but the client is still
                // disconnected below.
                if (!clientData.Equals(default(ConnectedPlayerData)))
                {
                    var banData = new BannedClientData()
                    {
                        UniqueIdentifier = clientData.UniqueIdentifier.ToString(),
                        Username = clientData.Username.ToString(),
                        Reason = reason,
                        BannedDate = DateTime.Now,
                    };

                    BannedPlayersManager.Instance.AddBannedPlayer(banData);
                }
                else
                {
                    NetworkLog.LogError($"Trying to ban Client['{clientId}'] but no client payload found, so cannot perm ban.");
                }

                // kick player
                if (!string.IsNullOrEmpty(reason))
                {
                    reason = $"({reason})";
                }

                NetworkManager.Singleton.DisconnectClient(clientId, $"You have been banned {reason}");

                // Looked up again for the confirmation popup after the disconnect call.
                clientData = TryFindClientPayload(clientId);
                UINotificationManager.Instance.ShowOkModalPopup("Player banned", $"Banned player '{clientData.Username}' (ID:{clientId})", "Ok");
            }
        }

        public int MaxPlayers
        {
            get
            {
                // Clients get -1, since only the host holds the session config.
                if (!NetworkManager.Singleton.IsServer)
                {
                    Debug.LogWarning($"Only available for Host");
                    return -1;
                }

                return _currentGameConfig.HostConfig.MaxPlayers;
            }
            set
            {
                if (!NetworkManager.Singleton.IsServer)
                {
                    Debug.LogWarning($"Only available for Host");
                    return;
                }

                Debug.LogWarning($"Setting MaxPlayers after starting game is no longer supported (might be in future).");
            }
        }

        private async UniTask<string> CreateRelayAndSetupNetworkManager(int maxPlayers)
        {
            Messenger.Broadcast(new MessengerEventLoadSceneProgress("Creating relay...", 0.4f));

            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxPlayers);
            string relayJoinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

            RelayServerData relayServerData = AllocationUtils.ToRelayServerData(allocation, "dtls");

            var unityTransport = NetworkManager.Singleton.GetComponent<UnityTransport>();
            unityTransport.SetRelayServerData(relayServerData);

            return relayJoinCode;
        }

        /// <summary>
        /// Creates the Steam lobby, makes it friends-only or public, marks it joinable, names the
        /// local Steam user as its game server and joins it. CreateLobbyAsync yields null on
        /// failure, which is turned into an exception here.
        /// </summary>
        private async UniTask<Steamworks.SteamId> CreateSteamLobbyAndSetupNetworkManager(int maxPlayers, bool isPrivate)
        {
            Messenger.Broadcast(new MessengerEventLoadSceneProgress("Creating Steam lobby...", 0.4f));

            _steamLobby = await Steamworks.SteamMatchmaking.CreateLobbyAsync(maxPlayers);
            if (_steamLobby == null)
            {
                throw new UnityException("Unable to create Steam lobby");
            }

            if (isPrivate)
            {
                _steamLobby.Value.SetFriendsOnly();
            }
            else
            {
                _steamLobby.Value.SetPublic();
            }

            _steamLobby.Value.SetJoinable(true);
            _steamLobby.Value.SetGameServer(Steamworks.SteamClient.SteamId);

            await _steamLobby.Value.Join();
            return _steamLobby.Value.Id;
        }

        /// <summary>
        /// Stores three entries: the public summary JSON, the game version as an indexed public
        /// string (S1) that lobby queries can filter on, and the member-only JSON with connection
        /// details that only lobby members can read.
        /// </summary>
        private async UniTask<Lobby> CreateUnityLobby(GameHostConfig config, PublicLobbyData publicLobbyData, MemberLobbyData memberLobbyData)
        {
            Messenger.Broadcast(new MessengerEventLoadSceneProgress("Creating lobby...", 0.6f));

            var memberLobbyDataJson = JsonConvert.SerializeObject(memberLobbyData, Formatting.None);
            var publicLobbyDataJson = JsonConvert.SerializeObject(publicLobbyData, Formatting.None);
            return await LobbyService.Instance.CreateLobbyAsync(config.HostConfig.Name, config.HostConfig.MaxPlayers, new CreateLobbyOptions()
            {
                IsPrivate = config.HostConfig.IsPrivate,
                Data = new()
                {
                    { PublicLobbyData.PublicLobbyDataKey, new DataObject(DataObject.VisibilityOptions.Public, publicLobbyDataJson) },
                    { PublicLobbyData.PublicLobbyGameVersionDataKey, new DataObject(DataObject.VisibilityOptions.Public, Application.version, DataObject.IndexOptions.S1) },
                    // private only entities
                    { MemberLobbyData.MemberLobbyDataKey, new DataObject(DataObject.VisibilityOptions.Member, memberLobbyDataJson)}
                }
            });
        }

        /// <summary>
        /// Fields visible to anyone browsing lobbies; ModCount counts the configured mods.
        /// </summary>
        private PublicLobbyData CreatePublicLobbyData(GameHostConfig config)
        {
            return new PublicLobbyData()
            {
                Name = config.HostConfig.Name,
                Description = config.HostConfig.Description,
                GameVersion = Application.version,
                Author = config.HostConfig.Author,
                Map = config.GameConfig.Map,
                ModCount = config.GameConfig.Mods.Count()
            };
        }

        /// <summary>
        /// IP and Port are published only for Direct connections; other types get an empty string
        /// and port 0.
        /// </summary>
        private MemberLobbyData CreateMemberLobbyData(GameHostConfig config)
        {
            return new MemberLobbyData()
            {
                ModIds = config.GameConfig.Mods,
                ConnectionType = config.HostConfig.ConnectionType,
                Map = config.GameConfig.Map,
                IP = config.HostConfig.ConnectionType == ConnectionTypes.Direct ? config.HostConfig.IP : string.Empty,
                Port = config.HostConfig.ConnectionType == ConnectionTypes.Direct ? config.HostConfig.Port : (ushort)0,
            };
        }
    }
}
