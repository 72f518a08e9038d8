/*
 * Turns the host menu's inputs into a GameHostConfig and starts a hosted game from it, in
 * multiplayer or singleplayer mode according to _isMultiplayer. Refresh loads the stored config
 * for that mode and pushes it into the lobby settings, game settings and map list views. StartHost
 * goes the other way: it loads the stored config again, overwrites it from the views, checks the
 * mod limit, saves it and hands it to SceneLoadingManager. Both paths go through
 * GetOrCreateGameHostConfig, so the two modes read and write separate saved configs.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using FireworksMania.Modding;
using FireworksMania.Persistance;
using UnityEngine;
using UnityEngine.Localization;
using Debug = UnityEngine.Debug;

namespace FireworksMania.UI.Host
{
    public class HostViewUIController : MonoBehaviour
    {
        [Header("Game type")]
        [SerializeField]
        private bool _isMultiplayer = true;

        [Header("UI Controllers")]
        [SerializeField]
        private HostSettingsUIController _hostSettingsUIController;

        [SerializeField]
        private HostGameSettingsUIController _hostGameSettingsUiController;

        [SerializeField]
        private MapListUIController _mapListUIController;

        [Header("UI")]
        [SerializeField] private GameObject _contentUI; // for visibility toggling

        [Header("Localization")]
        [SerializeField]
        private LocalizedString _okLocalizedString;

        [SerializeField]
        private LocalizedString _tooManyModsHeaderLocalizedString;

        [SerializeField]
        private LocalizedString _tooManyModsMessageLocalizedString;

        /// <summary>
        /// Compared with &gt;, so exactly 200 mods is still allowed and 201 is rejected.
        /// </summary>
        private const int MaxMultiplayerModCount = 200;

        /// <summary>
        /// Passed as arguments to the too-many-mods message, so its text can show the limit through
        /// the "max-mod-count" key.
        /// </summary>
        private readonly Dictionary<string, string> _localizationDictionary = new()
        {
            {"max-mod-count", MaxMultiplayerModCount.ToString()}
        };

        /// <summary>
        /// Only checks the serialized references; the views are filled later by Refresh, not here.
        /// </summary>
        private async void Start()
        {
            Preconditions.CheckNotNull(_hostSettingsUIController, this);
            Preconditions.CheckNotNull(_hostGameSettingsUiController, this);
            Preconditions.CheckNotNull(_mapListUIController, this);
            Preconditions.CheckNotNull(_okLocalizedString, this);
            Preconditions.CheckNotNull(_tooManyModsHeaderLocalizedString, this);
            Preconditions.CheckNotNull(_tooManyModsMessageLocalizedString, this);
        }

        /// <summary>
        /// Showing the content on every enable undoes the hide that StartHost applies just before
        /// loading the game.
        /// </summary>
        private void OnEnable()
        {
            _contentUI.SetActive(true);
        }

        public async void StartHost()
        {
            // Without a selected map, IsMapSelected shows a popup and nothing else happens, so
            // nothing is loaded or saved.
            if (IsMapSelected())
            {
                var hostConfig = await GetPopulatedHostConfigAsync();

                // Only multiplayer is limited. For example, 200 selected mods plus a mod.io map
                // gives 201 ids, which shows the popup and returns with the content still visible.
                if (_isMultiplayer && IsMaxModAmountExceeded(hostConfig))
                {
                    UINotificationManager.Instance.ShowOkModalPopup(
                        _tooManyModsHeaderLocalizedString.GetLocalizedString(),
                        _tooManyModsMessageLocalizedString.GetLocalizedString(_localizationDictionary),
                        _okLocalizedString.GetLocalizedString(),
                        null);
                    return;
                }

                // The content is hidden before the save and the scene load are awaited. The
                // early-return path above never reaches this line.
                _contentUI.SetActive(false);

                if (_isMultiplayer)
                {
                    // The connection type is set before saving, so the persisted multiplayer
                    // config carries it too.
                    hostConfig.HostConfig.ConnectionType = ConnectionTypes.SteamRelay;
                    await GameHostConfigPersistenceManager.Instance.SaveHostConfigAsync(hostConfig);
                }
                else
                {
                    // Singleplayer replaces the lobby values taken from the views with fixed ones:
                    // private, one player, no spawn delay and -1 for both spawn caps. These are
                    // then saved to the singleplayer slot.
                    hostConfig.HostConfig.IsPrivate = true;
                    hostConfig.HostConfig.Name = "Singleplayer";
                    hostConfig.HostConfig.Description = "Singleplayer Game";
                    hostConfig.HostConfig.ConnectionType = ConnectionTypes.Singleplayer;
                    hostConfig.HostConfig.MaxPlayers = 1;
                    hostConfig.GameConfig.MinTimeBetweenPlayerSpawnInSeconds = 0.0f;
                    hostConfig.GameConfig.MaxAllowedPlayerSpawnedFireworks = -1;
                    hostConfig.GameConfig.MaxAllowedPlayerSpawnedProps = -1;
                    await GameHostConfigPersistenceManager.Instance.SaveSinglePlayerHostConfigAsync(hostConfig);
                }

                // The scene load starts only after the save has completed, using the same config
                // object that was saved.
                await SceneLoadingManager.Instance.LoadGameAsHostAsync(hostConfig);
            }
        }

        /// <summary>
        /// The count includes the map's own mod id appended by GetModIdsIncludingMapModId.
        /// </summary>
        private bool IsMaxModAmountExceeded(GameHostConfig config)
        {
            return config.GameConfig.Mods.Count() > MaxMultiplayerModCount;
        }

        /// <summary>
        /// Starts from the stored config, so any fields not overwritten here keep their saved
        /// values. Name and description pass through BadWordManager, the name through its
        /// server-name variant.
        /// </summary>
        private async UniTask<GameHostConfig> GetPopulatedHostConfigAsync()
        {
            var hostConfig = await GetOrCreateGameHostConfig();

            hostConfig.HostConfig.IsPrivate = _hostSettingsUIController.IsPrivateLobby;
            hostConfig.HostConfig.Name = BadWordManager.Instance.ParseServerNameForBadWords(_hostSettingsUIController.LobbyName);
            hostConfig.HostConfig.Description = BadWordManager.Instance.ParseForBadWords(_hostSettingsUIController.LobbyDescription);
            hostConfig.HostConfig.MaxPlayers = _hostSettingsUIController.MaxPlayer;
            hostConfig.HostConfig.Author = AuthManager.Instance.GetPlayerUsername();

            // SelectedMap is non-null here only because StartHost checks IsMapSelected first; any
            // other caller must ensure the same.
            hostConfig.GameConfig.Map = _mapListUIController.SelectedMap.GetMapIdentifier();
            hostConfig.GameConfig.Mods = GetModIdsIncludingMapModId();

            hostConfig.GameConfig.EnableIgnitionForces = _hostGameSettingsUiController.EnableIgnitionForces;
            hostConfig.GameConfig.EnableAutoDespawnUsedFireworks = _hostGameSettingsUiController.EnableAutoDespawnUsedFireworks;
            hostConfig.GameConfig.EnableDestructions = _hostGameSettingsUiController.EnableDestruction;
            hostConfig.GameConfig.EnableExplosionPhysicsForces = _hostGameSettingsUiController.EnableExplosionForces;

            hostConfig.GameConfig.MaxAllowedPlayerSpawnedFireworks =
                _hostGameSettingsUiController.MaxAllowedSpawnFireworks;
            hostConfig.GameConfig.MaxAllowedPlayerSpawnedProps = _hostGameSettingsUiController.MaxAllowedSpawnProps;
            return hostConfig;
        }

        private IEnumerable<int> GetModIdsIncludingMapModId()
        {
            // ToList makes a new list, so appending the map id does not change the view's ModIds.
            // No de-duplication is done, so a map mod already in ModIds appears twice.
            var combinedModsToIncludeInServerSettings = _hostGameSettingsUiController.ModIds.ToList();
            // Built-in and local maps have no ModIoMod, so they add no id.
            if (_mapListUIController.SelectedMap.ModIoMod != null)
            {
                combinedModsToIncludeInServerSettings.Add(_mapListUIController.SelectedMap.ModIoMod.ModProfile.id);
            }

            return combinedModsToIncludeInServerSettings;
        }

        private bool IsMapSelected()
        {
            // The popup text here is fixed English, unlike the localized too-many-mods popup.
            if (_mapListUIController.SelectedMap == null)
            {
                UINotificationManager.Instance.ShowOkModalPopup("Please select a map",
                    "Unable to start without a map selected",
                    "Ok", null);
                return false;
            }
            return true;
        }

        #region Refresh

        public async void Refresh()
        {
            await PopulateFromHostConfigAsync();
        }

        private async UniTask PopulateFromHostConfigAsync()
        {
            // The map list is refreshed first so SetPreSelectedMapName below can find the saved
            // map's button. If a refresh is already running, RefreshAsync returns at once and
            // preselection sees the buttons as they are then.
            await _mapListUIController.RefreshAsync();

            var hostConfig = await GetOrCreateGameHostConfig();
            if (hostConfig != null)
            {
                _hostSettingsUIController.IsPrivateLobby = hostConfig.HostConfig.IsPrivate;
                _hostSettingsUIController.LobbyName =  hostConfig.HostConfig.Name;
                _hostSettingsUIController.LobbyDescription  =  hostConfig.HostConfig.Description;
                _hostSettingsUIController.MaxPlayer  =  hostConfig.HostConfig.MaxPlayers;

                _hostGameSettingsUiController.EnableIgnitionForces = hostConfig.GameConfig.EnableIgnitionForces;
                _hostGameSettingsUiController.EnableAutoDespawnUsedFireworks = hostConfig.GameConfig.EnableAutoDespawnUsedFireworks;
                _hostGameSettingsUiController.EnableExplosionForces = hostConfig.GameConfig.EnableExplosionPhysicsForces;
                _hostGameSettingsUiController.EnableDestruction = hostConfig.GameConfig.EnableDestructions;

                _hostGameSettingsUiController.MaxAllowedSpawnFireworks =
                    hostConfig.GameConfig.MaxAllowedPlayerSpawnedFireworks;
                _hostGameSettingsUiController.MaxAllowedSpawnProps = hostConfig.GameConfig.MaxAllowedPlayerSpawnedProps;
                _hostGameSettingsUiController.ModIds = hostConfig.GameConfig.Mods;
                _mapListUIController.SetPreSelectedMapName(hostConfig.GameConfig.Map);

                // Called after every property and ModIds are assigned, so the view refreshes from
                // the complete set of values.
                _hostGameSettingsUiController.Refresh();
            }
            else
            {
                Debug.LogError("No GameHostConfig found", this);
            }
        }

        #endregion

        /// <summary>
        /// Only loads, choosing the multiplayer or singleplayer slot from _isMultiplayer. What
        /// comes back when nothing is stored is decided by GameHostConfigPersistenceManager.
        /// </summary>
        private async UniTask<GameHostConfig> GetOrCreateGameHostConfig()
        {
            GameHostConfig gameHostConfig;
            if (_isMultiplayer)
            {
                gameHostConfig = await GameHostConfigPersistenceManager.Instance.LoadHostConfigAsync();
            }
            else
            {
                gameHostConfig = await GameHostConfigPersistenceManager.Instance.LoadSinglePlayerHostConfigAsync();
            }

            return gameHostConfig;
        }
    }
}
