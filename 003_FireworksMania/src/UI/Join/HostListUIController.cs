/*
 * Fetches joinable lobbies from the Unity Lobby service and rebuilds a list of HostListItem rows
 * from them. RefreshServerList needs a signed-in player. It clears old rows, queries up to 30
 * lobbies whose S1 index field equals the running version, and turns each into a
 * ServerListItemData, dropping those with unreadable metadata. It then adds rows sorted by player
 * count, one per frame. Each row's selection event is forwarded through this controller's
 * OnServerLobbySelected, so listeners subscribe once here rather than to each row.
 * ServerListItemData pairs the raw Lobby with its deserialized PublicLobbyData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using Newtonsoft.Json;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI.Join
{
    public class HostListUIController : MonoBehaviour
    {
        [SerializeField]
        private HostListItem _itemTemplate = default;
        [SerializeField]
        private Transform _itemContainer = default;
        [SerializeField]
        private GameObject _progressIndicator = default;
        [SerializeField]
        private GameObject _noServersFoundFallback = default;

        /// <summary>
        /// Re-raised from whichever row the player selects, carrying that row's entry.
        /// </summary>
        public event Action<ServerListItemData> OnServerLobbySelected;

        private Lobby _selectedLobby = default;
        private UIToggleGroup _toggleGroup = default;

        private void Start()
        {
            Preconditions.CheckNotNull(_itemTemplate, this);
            Preconditions.CheckNotNull(_progressIndicator, this);

            // Rows are added to the toggle group found on the container, so the container is
            // expected to carry a UIToggleGroup.
            _toggleGroup = _itemContainer.GetComponent<UIToggleGroup>();
            _progressIndicator.SetActive(false);
            _noServersFoundFallback.SetActive(false);
        }

        public async Task RefreshServerList()
        {
            // Without sign-in the query is skipped entirely, leaving the current rows, progress
            // indicator and fallback as they are.
            if(!AuthenticationService.Instance.IsSignedIn)
            {
                Debug.LogWarning("Player not signedin/authorized and therefore cannot retrieve server list. If problem persist, try restarting the game.");
                return;
            }

            try
            {
                _noServersFoundFallback.SetActive(false);
                _progressIndicator.SetActive(true);

                // Destroy all items
                foreach (Transform itemTransform in _itemContainer)
                {
                    HostListItem item = itemTransform.GetComponent<HostListItem>();
                    if (item != null)
                    {    
                        // Removing this controller's handler first means a row that is going away
                        // no longer forwards selections here.
                        item.OnServerLobbySelected -= ServerItem_OnServerLobbySelected;
                    }

                    // Unity's Destroy takes effect at the end of the frame, so enumerating the
                    // container's children while flagging them still visits every row.
                    Destroy(itemTransform.gameObject);
                }

                // Query all lobbies matching game version
                QueryLobbiesOptions options = new QueryLobbiesOptions()
                {
                    Count = 30,
                    Filters = new() {
                        new QueryFilter(field: QueryFilter.FieldOptions.S1, Application.version, QueryFilter.OpOptions.EQ)
                    }
                };

                // The filter keeps lobbies whose S1 string index equals Application.version,
                // capped at 30 results. Create and HostListItem still read the version from the
                // lobby's JSON data.
                QueryResponse lobbies = await LobbyService.Instance.QueryLobbiesAsync(options);
                
                // Create list of valid lobbies for player to join
                var validServerList = new System.Collections.Generic.List<ServerListItemData>();
                foreach (var lobby in lobbies.Results)
                {
                    // Create returns null when the lobby has no public data entry or its JSON
                    // fails to parse; such lobbies are logged and left out.
                    ServerListItemData validServer = ServerListItemData.Create(lobby);
                    if (validServer == null)
                    {
                        Debug.LogWarning($"Skipped Lobby '{lobby.Name}' due to invalid metadata");
                        continue;
                    }

                    validServerList.Add(validServer);
                }

                // Order by player count
                var orderedValidServerList = validServerList.OrderByDescending(x => x.Lobby.Players.Count);

                // OrderByDescending is stable: lobbies with 2, 7 and 2 players appear as 7, then
                // the two 2-player lobbies in query order.
                foreach (ServerListItemData validServer in orderedValidServerList)
                {
                    // Instantiate new prefab for each list item
                    HostListItem serverUIItem = Instantiate(_itemTemplate, _itemContainer);
                 
                    // Add to UI toggle group
                    serverUIItem.GetComponent<UIToggle>().AddToToggleGroup(_toggleGroup);

                    // Setup UI Item
                    serverUIItem.Setup(validServer);

                    // Listen to server selected event
                    serverUIItem.OnServerLobbySelected += ServerItem_OnServerLobbySelected;

                    // Yielding after each row spreads instantiation across frames, one row per
                    // frame, while the progress indicator stays visible. Thirty results take about
                    // thirty frames.
                    await Cysharp.Threading.Tasks.UniTask.Yield();
                }

                // This counts valid lobbies, not query results, so if every result had bad
                // metadata the fallback is still shown.
                if (validServerList.Count == 0)
                {
                    _noServersFoundFallback.SetActive(true);
                }

                _progressIndicator.SetActive(false);
            }
            catch (LobbyServiceException ex)
            {
                // On a service error the list shows the empty fallback and a modal with the
                // service message. Rows destroyed earlier in this call are not restored.
                _noServersFoundFallback.SetActive(true);
                _progressIndicator.SetActive(false);

                UINotificationManager.Instance.ShowOkModalPopup("Error - Server list", ex.Message, "Ok");
                Debug.LogException(ex);
            }
        }

        private void ServerItem_OnServerLobbySelected(ServerListItemData serverListItemData)
        {
            OnServerLobbySelected?.Invoke(serverListItemData);
        }
    }

    /// <summary>
    /// Pairs a lobby with its parsed public data; instances come only from Create because the
    /// constructor is private.
    /// </summary>
    public class ServerListItemData
    {
        public PublicLobbyData PublicLobbyData { get; }
        public Lobby Lobby { get; }

        public static ServerListItemData Create(Lobby lobby)
        {
            try
            {
                // A lobby lacking the PublicLobbyDataKey entry falls through to null without a
                // warning from this method, though the caller logs the skip.
                if (lobby.Data.TryGetValue(PublicLobbyData.PublicLobbyDataKey, out DataObject data))
                {
                    var publicLobbyData = JsonConvert.DeserializeObject<PublicLobbyData>(data.Value);

                    return new ServerListItemData(lobby, publicLobbyData);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"Failed loading PublicLobbyData from lobby '{lobby.Name}'. {ex}");
            }

            return null;
        }
        
        private ServerListItemData(Lobby lobby, PublicLobbyData publicLobbyData)
        {
            Lobby = lobby;
            PublicLobbyData = publicLobbyData;
        }
    }
}
