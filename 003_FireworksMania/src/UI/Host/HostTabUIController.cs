/*
 * Drives the in-game host tab: it mirrors the shared host config into the game-settings view,
 * pushes the host's edits back out, runs the weather dropdown, lists banned players and offers a
 * confirm-to-clear action. Config messages from Messenger fill the view and mark it initialized.
 * Only on the server, and only after the owner player spawns, does it subscribe to the view's
 * PropertyChanged. Each change is then copied into HostNetworkManager's config and republished
 * through SharedNetworkManager. The banned list is rebuilt from BannedPlayersManager at Start and
 * on every change event, and OnDestroy undoes the subscriptions made in Start and
 * OnOwnerPlayerSpawned.
 */
using System.ComponentModel;
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace FireworksMania.UI.Host
{
    public class HostTabUIController : MonoBehaviour
    {
        [Header("General")]
        [SerializeField]
        private HostGameSettingsUIController _hostGameSettingsUiController;

        [Header("Banned Players")]
        [SerializeField]
        private GameObject _bannedPlayerItemPrefab;

        [SerializeField]
        private GameObject _bannedPlayerItemContainer;

        [Header("Runtime Settings")]
        [SerializeField]
        private TMP_Dropdown _weatherDropdown;

        /// <summary>
        /// Set only at the end of OnSharedGameHostConfigUpdated, so PropertyChanged events raised
        /// before the first config message has fully filled the view are ignored rather than
        /// published.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Checks every serialized reference in Awake so a misconfigured prefab fails before Start
        /// and the handlers use them.
        /// </summary>
        private void Awake()
        {
            Preconditions.CheckNotNull(_hostGameSettingsUiController, this);
            Preconditions.CheckNotNull(_weatherDropdown, this);
            Preconditions.CheckNotNull(_bannedPlayerItemPrefab, this);
            Preconditions.CheckNotNull(_bannedPlayerItemContainer, this);
        }

        /// <summary>
        /// The listeners are registered before the first population, so a config message or ban
        /// change that arrives later is not missed.
        /// </summary>
        private void Start()
        {
            Messenger.AddListener<MessengerEventSharedGameHostConfigChanged>(OnSharedGameHostConfigUpdated);
            Messenger.AddListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
            // BannedPlayersManager.Instance must already exist by Start; only OnDestroy guards
            // against it being gone.
            BannedPlayersManager.Instance.OnBannedPlayersChanged += OnBannedPlayersChanged;
            InitializeWeatherDropdown();
            PopulateBannedPlayerList();
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventSharedGameHostConfigChanged>(OnSharedGameHostConfigUpdated);
            Messenger.RemoveListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
            // During teardown the manager may already be destroyed, so the unsubscribe is skipped
            // through OrNull instead of touching a dead instance.
            if (BannedPlayersManager.Instance.OrNull() != null)
            {
                BannedPlayersManager.Instance.OnBannedPlayersChanged -= OnBannedPlayersChanged;
            }
            // Mirrors the condition used in OnOwnerPlayerSpawned; removing a handler that was
            // never added is a no-op for a C# event.
            if (NetworkManager.Singleton.OrNull() != null && NetworkManager.Singleton.IsServer)
            {
                _hostGameSettingsUiController.PropertyChanged -= OnHostGameSettingsUiController_PropertyChanged;
            }
        }

        private void OnOwnerPlayerSpawned(MessengerEventOwnerPlayerSpawned arg)
        {
            // Clients never subscribe, so settings they change in the view stay local and are
            // never written into the host config.
            if (!NetworkManager.Singleton.IsServer)
            {
                return;
            }
            _hostGameSettingsUiController.PropertyChanged += OnHostGameSettingsUiController_PropertyChanged;
        }

        /// <summary>
        /// Some names differ between the message and the view, for example AutoDespawnFireworks
        /// feeds EnableAutoDespawnUsedFireworks and EnableExplosionPhysicsForces feeds
        /// EnableExplosionForces.
        /// </summary>
        private void OnSharedGameHostConfigUpdated(MessengerEventSharedGameHostConfigChanged arg)
        {
            _hostGameSettingsUiController.EnableIgnitionForces = arg.SharedHostConfig.EnableIgnitionForces;
            _hostGameSettingsUiController.EnableAutoDespawnUsedFireworks = arg.SharedHostConfig.AutoDespawnFireworks;
            _hostGameSettingsUiController.EnableExplosionForces = arg.SharedHostConfig.EnableExplosionPhysicsForces;
            _hostGameSettingsUiController.EnableDestruction = arg.SharedHostConfig.EnableDestruction;
            _hostGameSettingsUiController.MaxAllowedSpawnFireworks = arg.SharedHostConfig.MaxAllowedSpawnFireworks;
            _hostGameSettingsUiController.MaxAllowedSpawnProps = arg.SharedHostConfig.MaxAllowedSpawnProps;
            _isInitialized = true;
        }

        /// <summary>
        /// Each event carries one property name, and only that one value is copied into the host's
        /// GameConfig before the whole config is republished.
        /// </summary>
        private void OnHostGameSettingsUiController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_isInitialized)
            {
                return;
            }
            var view = sender as HostGameSettingsUIController;
            if (view == null)
            {
                return;
            }

            // The case labels use the view's property names while the targets use GameConfig
            // names, for example EnableDestruction is written to EnableDestructions.
            switch (e.PropertyName)
            {
                case nameof(HostGameSettingsUIController.MaxAllowedSpawnFireworks):
                    HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedFireworks =
                        view.MaxAllowedSpawnFireworks;
                    break;
                case nameof(HostGameSettingsUIController.MaxAllowedSpawnProps):
                    HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedProps =
                        view.MaxAllowedSpawnProps;
                    break;
                case nameof(HostGameSettingsUIController.EnableAutoDespawnUsedFireworks):
                    HostNetworkManager.Instance.Config.GameConfig.EnableAutoDespawnUsedFireworks =
                        view.EnableAutoDespawnUsedFireworks;
                    break;
                case nameof(HostGameSettingsUIController.EnableDestruction):
                    HostNetworkManager.Instance.Config.GameConfig.EnableDestructions =
                        view.EnableDestruction;
                    break;
                case nameof(HostGameSettingsUIController.EnableExplosionForces):
                    HostNetworkManager.Instance.Config.GameConfig.EnableExplosionPhysicsForces =
                        view.EnableExplosionForces;
                    break;
                case nameof(HostGameSettingsUIController.EnableIgnitionForces):
                    HostNetworkManager.Instance.Config.GameConfig.EnableIgnitionForces =
                        view.EnableIgnitionForces;
                    break;
                // An unrecognised name only logs a warning; execution still reaches the republish
                // below, sending the unchanged config.
                default:
                    Debug.LogWarning($"Unknown property changed '{e.PropertyName}'");
                    break;
            }

            // The whole HostNetworkManager config is sent together with the current join code on
            // every single property change, not just the changed field.
            SharedNetworkManager.Instance.SetSharedGameHostConfig(
                SharedNetworkManager.Instance.JoinCode,
                HostNetworkManager.Instance.Config);
        }

        /// <summary>
        /// The options are filled before the listener is attached and the value is set last. If
        /// that index differs from the cleared dropdown's current one, the listener fires and
        /// assigns the same weather back.
        /// </summary>
        private void InitializeWeatherDropdown()
        {
            _weatherDropdown.ClearOptions();
            // The option order follows WeatherPresets, and each label is the preset's ToString
            // text.
            var options = WeatherManager.Instance.WeatherPresets.Select(type => type.ToString()).ToList();
            _weatherDropdown.AddOptions(options);
            _weatherDropdown.onValueChanged.AddListener(OnWeatherDropdownValueChanged);
            // The dropdown index is the enum's integer value, so the option at index N must be the
            // preset whose value is N. The same rule applies to the cast in
            // OnWeatherDropdownValueChanged.
            _weatherDropdown.value = (int) WeatherManager.Instance.Weather;
        }

        private void OnWeatherDropdownValueChanged(int weatherPresetId)
        {
            WeatherManager.Instance.Weather = (Core.Definitions.WeatherPresetType)weatherPresetId;
        }

        #region Banned Player Management

        private void OnBannedPlayersChanged()
        {
            PopulateBannedPlayerList();
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so removing children while iterating the
        /// transform does not disturb the loop. The old items still exist alongside the new ones
        /// until the frame ends.
        /// </summary>
        private void PopulateBannedPlayerList()
        {
            foreach (Transform child in _bannedPlayerItemContainer.transform)
            {
                Destroy(child.gameObject);
            }

            // Items are created in Username order, so the list shows banned players alphabetically
            // by that key.
            foreach (var bannedPlayerClientData in
                     BannedPlayersManager.Instance.GetAllBannedPlayers().OrderBy(x => x.Username))
            {
                var bannedPlayerListItem = Instantiate(_bannedPlayerItemPrefab,
                    _bannedPlayerItemContainer.transform
                );
                // The prefab must carry a BannedPlayerListItemUIController, since Setup is called
                // on the result without a null check.
                var controller = bannedPlayerListItem.GetComponent<UI.Inventory.BannedPlayerListItemUIController>();
                controller.Setup(bannedPlayerClientData);
            }
        }

        #endregion

        public void ClearFireworks()
        {
            // The context is captured before it is switched at the end of this method, so both
            // popup callbacks can restore what was active before the dialog opened.
            var previousContext = InputManager.Instance.CurrentContext;
            UINotificationManager.Instance.ShowYesNoModalPopup("Clear fireworks & props",
                $"Sure you want to remove all fireworks and props?",
                () =>
                {
                    FireworksManager.Instance.ClearFireworks();
                    InputManager.Instance.SetContext(previousContext);
                },
                () =>
                {
                    InputManager.Instance.SetContext(previousContext);
                }
            );
            // This runs as soon as the popup is shown, before the user answers. It routes input to
            // the dialog until one of the callbacks restores the saved context.
            InputManager.Instance.SetContext(InputContext.TextInputGeneral);
        }
    }
}
