/*
 * Joins a multiplayer game as a client. StartClientAsync spawns a fresh NetworkManager, populates
 * its prefabs, then picks a transport by connection type. For Steam relay it joins the Steam lobby
 * and targets the game server Steam id stored on the lobby; for direct connections it sets IP and
 * port on the Unity transport. It then attaches the local player's JSON identity as connection
 * data and starts the client. LeaveHost leaves the lobby and tears the NetworkManager down, and a
 * disconnect shows a popup and returns to the main menu.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.UI;
using Netcode.Transports.Facepunch;
using System;
using System.Text;
using System.Threading;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Localization;

namespace FireworksMania.Common
{
    public class ClientNetworkManager : BaseHostClientNetworkManager
    {
        [SerializeField][Header("Localization")]
        private LocalizedString _connectionToHostLocalizedString;

        private static ClientNetworkManager _instance;
        private Steamworks.Data.Lobby? _steamLobby;

        public static ClientNetworkManager Instance => _instance;

        private void Awake()
        {
            // Checked in Awake so a missing localized string is reported before any connection
            // attempt uses it.
            Preconditions.CheckNotNull(_connectionToHostLocalizedString, this);
        }

        private void Start()
        {
            // Registration happens in Start, so Instance is still null during other objects'
            // Awake, and a second instance throws.
            if (_instance != null)
            {
                throw new UnityException("ClientNetworkManager already exists - only once you ever be created per game");
            }

            _instance = this;
        }

        private void OnDestroy()
        {
            LeaveHost();
        }

        public async UniTask StartClientAsync(MemberLobbyData lobbyData)
        {
            // Must come first, because the transport lookups below read NetworkManager.Singleton,
            // which this call creates.
            EnsureFreshNetworkManager();
            await SceneLoadingManager.Instance.PopulateNetworkManagerPrefabsAsync(default(CancellationToken));

            if (lobbyData.ConnectionType == ConnectionTypes.UnityRelay)
            {
                throw new NotSupportedException("Unity Relay no longer supported");
            }
            else if (lobbyData.ConnectionType == ConnectionTypes.SteamRelay)
            {
                // Returns after the popup without starting the client or loading the main menu.
                if (!lobbyData.SteamLobbyId.HasValue)
                {
                    UINotificationManager.Instance.ShowOkModalPopup("Missing Steam Lobby Id", "Unable to join game without a Steam lobby id - Doh!", "Ok", null);
                    return;
                }

                try
                {
                    Debug.Log($"Joining Steam lobby: {lobbyData.SteamLobbyId}");

                    Messenger.Broadcast(new MessengerEventModLoadingProgress(_connectionToHostLocalizedString.GetLocalizedString(), 0.4f));

                    _steamLobby = await Steamworks.SteamMatchmaking.JoinLobbyAsync(lobbyData.SteamLobbyId.Value);
                    if (!_steamLobby.HasValue)
                    {
                        throw new UnityException("Unable to join Steam lobby");
                    }

                    uint serverIp = 0;
                    ushort serverPort = 0;
                    Steamworks.SteamId serverId = default;
                    // The lobby's game server data supplies the host's Steam id; the IP and port
                    // filled in here are not used.
                    _steamLobby.Value.GetGameServer(ref serverIp, ref serverPort, ref serverId);

                    GetAndSetNetworkTransport<FacepunchTransport>().targetSteamId = serverId.Value;
                }
                catch (Exception ex)
                {
                    // Any failure in the block, including a join that yields no lobby, shows the
                    // message, logs it and sends the player back to the main menu.
                    UINotificationManager.Instance.ShowOkModalPopup("Error", $"Something went wrong. {ex.Message}", "Ok", null);
                    Debug.LogException(ex);

                    SceneLoadingManager.Instance.LoadMainMenu(true);
                    return;
                }
            }
            else if (lobbyData.ConnectionType == ConnectionTypes.Direct)
            {
                // Port 0 counts as missing, so a non-empty IP and a non-zero port are both
                // required.
                if (string.IsNullOrEmpty(lobbyData.IP) || lobbyData.Port == 0)
                {
                    UINotificationManager.Instance.ShowOkModalPopup("Error", $"Unable to join game as either IP or Port is missing", "Ok", null);
                    Debug.LogError("Unable to join game as either IP or Port is missing - Doh!", this);
                    return;
                }

                GetAndSetNetworkTransport<UnityTransport>().SetConnectionData(lobbyData.IP, lobbyData.Port);
            }

            Debug.Log("Connecting to host");

            Messenger.Broadcast(new MessengerEventModLoadingProgress(_connectionToHostLocalizedString.GetLocalizedString(), 0.7f));
            await UniTask.Yield();

            // Encoding.ASCII turns any non-ASCII character, for example in a Steam name, into '?'
            // in the bytes the host receives.
            NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes(AuthManager.Instance.GetClientPayloadAsJson());
            // Subscribed before StartClient, so a failed first connection is reported as well;
            // LeaveHost removes this handler.
            NetworkManager.Singleton.OnClientDisconnectCallback += ClientJoin_OnClientDisconnectCallback;
            NetworkManager.Singleton.StartClient();
        }

        /// <summary>
        /// Each part is skipped when its object is absent, as is the case in OnDestroy when no game
        /// was joined.
        /// </summary>
        public void LeaveHost()
        {
            if (_steamLobby.HasValue)
            {
                _steamLobby.Value.Leave();
            }

            if (NetworkManager.Singleton.OrNull() != null)
            {
                NetworkManager.Singleton.OnClientDisconnectCallback -= ClientJoin_OnClientDisconnectCallback;
                NetworkManager.Singleton.Shutdown();

                Destroy(NetworkManager.Singleton.gameObject);
            }
        }

        private void ClientJoin_OnClientDisconnectCallback(ulong clientId)
        {
            // The host's disconnect reason is preferred; an empty one falls back to a generic
            // lost-connection message.
            string disconnectReason = string.Empty;

            if (!string.IsNullOrEmpty(NetworkManager.Singleton.DisconnectReason))
            {
                disconnectReason = NetworkManager.Singleton.DisconnectReason;
            }
            else
            {
                disconnectReason = "Lost connection to host. This can happen for many reasons, like host crashed, unexpected shutdown or lost internet connection.";
            }

            UINotificationManager.Instance.ShowOkModalPopup("Disconnected", $"{disconnectReason}", "Ok", null);

            SceneLoadingManager.Instance.LoadMainMenu(useLoadingScene: true);
        }
    }
}
