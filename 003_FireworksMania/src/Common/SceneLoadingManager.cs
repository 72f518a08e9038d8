/*
 * Loads scenes and whole game sessions, with a "Loading" scene shown while the work runs. A single
 * guard flag stops a second load from starting while one is in progress. The client, host and
 * server paths share the same order of steps: show the loading scene, clear Messenger, audio and
 * tweens, enable mods, then load the map through LoadMapCoroutine. After that each path starts
 * networking, spawns the mod startup prefabs, broadcasts completion and unloads the loading scene.
 * The map step loads the weather and map-essentials scenes and merges them into the map scene,
 * then sets up components, post-processing volumes and Enviro from the map definition.
 */
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Enviro;
using FireworksMania.Core;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Inventory;
using FireworksMania.Modding;
using FireworksMania.UI;
using ModIO;
using ModManager = FireworksMania.Modding.ModManager;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace FireworksMania.Common
{
    /// <summary>
    /// Scene-loading singleton that lives across scene loads. Only one load can run at a time, and
    /// _isBusyLoadingScene is the only guard. Each load path sets it before its first await or
    /// yield and clears it on every exit it handles.
    /// </summary>
    public class SceneLoadingManager : MonoBehaviour
    {
        /// <summary>
        /// Scene names passed straight to SceneManager, so they must match scenes in the build.
        /// </summary>
        private static readonly string _loadingSceneName = "Loading";
        private static readonly string _mapEssentialsSceneName = "MapEssentials";
        private static readonly string _weatherSceneName = "Weather";

        [Header("Network Prefabs")]
        [SerializeField] private HostNetworkManager _hostNetworkManagerPrefab;
        [SerializeField] private ClientNetworkManager _clientNetworkManagerPrefab;

        [Header("Localization")]
        [SerializeField] private LocalizedString _loadingSceneLocalizedString;
        /// <summary>
        /// Must hold exactly one layer, because Awake turns the mask bit into a layer index.
        /// </summary>
        [SerializeField] private LayerMask _postProcessingLayer;

        /// <summary>
        /// Layer index taken from _postProcessingLayer in Awake and applied to every
        /// PostProcessVolume after a map loads.
        /// </summary>
        private int _postProcessingLayerAsInt;
        /// <summary>
        /// True while a coroutine or async load is running. LoadSingleScene with useLoadingScene
        /// false neither checks nor sets it.
        /// </summary>
        private bool _isBusyLoadingScene;
        /// <summary>
        /// Holds the requested name after a plain scene load, and the map definition's scene name
        /// after a map load.
        /// </summary>
        private string _currentLoadedSceneName;
        /// <summary>
        /// The map given to the last LoadMapCoroutine call; reset to null by a plain scene load.
        /// </summary>
        private MapData _currentMapData;

        private void Awake()
        {
            // The first instance stays in _instance; any later copy has its GameObject destroyed.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
            }
            else
                _instance = this;

            DontDestroyOnLoad(gameObject);

            // Turns the single-bit mask into a layer number, e.g. mask value 256 (bit 8) gives
            // Log2(256) = 8. A mask with several bits set yields a truncated, meaningless index.
            _postProcessingLayerAsInt = (int)Mathf.Log(_postProcessingLayer.value, 2);

            // These event types are marked permanent before the listener is added, because every
            // load path calls Messenger.Cleanup and this manager must still receive
            // MessengerEventLoadScene after it.
            Messenger.MarkAsPermanent<MessengerEventLoadSceneProgress>();
            Messenger.MarkAsPermanent<MessengerEventModLoadingProgress>();
            Messenger.MarkAsPermanent<MessengerEventLoadScene>();
            Messenger.AddListener<MessengerEventLoadScene>(OnMessengerEventLoadScene);

            Preconditions.CheckNotNull(_loadingSceneLocalizedString, this);
        }

        /// <summary>
        /// Stops all MasterAudio sounds and clears DOTween without destroying its pooled tweens, so
        /// nothing keeps running while the app shuts down.
        /// </summary>
        private void OnApplicationQuit()
        {
            MasterAudio.StopEverything();
            DOTween.Clear(false);
        }

        /// <summary>
        /// Any broadcast MessengerEventLoadScene becomes a plain scene load that goes through the
        /// loading scene.
        /// </summary>
        private void OnMessengerEventLoadScene(MessengerEventLoadScene arg)
        {
            LoadSingleScene(arg.SceneName);
        }

        public void LoadMainMenu(bool useLoadingScene = true)
        {
            LoadSingleScene("MainMenu", useLoadingScene);
        }

        /// <summary>
        /// With useLoadingScene false the scene is swapped synchronously, skipping the busy check,
        /// the audio and tween reset, and the loading screen. This is the route the error handlers
        /// use to return to the main menu.
        /// </summary>
        public void LoadSingleScene(string sceneName, bool useLoadingScene = true)
        {
            if (!useLoadingScene)
            {
                SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
                return;
            }

            // A second request during a load is logged and dropped, not queued.
            if (_isBusyLoadingScene)
            {
                Debug.LogError($"We are already trying to load another scene - what were you thinking?", this);
                return;
            }

            // Audio and tweens are stopped before the scene change so none carry over into the new
            // scene.
            MasterAudio.StopEverything();
            DOTween.Clear(false);
            StartCoroutine(LoadSingleSceneCoroutine(sceneName));
        }

        /// <summary>
        /// Sends a private "KeepAliveTrigger" player-data update to the lobby in an endless loop
        /// until StopCoroutine ends it. The update runs as a thread-pool Task so the main thread is
        /// not blocked.
        /// </summary>
        private IEnumerator KeepPlayerAliveInLobbyWhileLoadingCoroutine(string lobbyId, string playerId, float waitTimeSeconds)
        {
            // Realtime wait, so the interval is unaffected by Time.timeScale. With 10 seconds
            // there is one update every 10 s plus the request time.
            var delay = new WaitForSecondsRealtime(waitTimeSeconds);

            while (true)
            {
                // Failures are caught and logged inside the task, so one failed update does not
                // end the loop; the next attempt follows after the delay.
                Task task = Task.Run(async () =>
                {
                    try
                    {
                        await LobbyService.Instance.UpdatePlayerAsync(lobbyId, playerId, new UpdatePlayerOptions()
                        {
                            Data = new Dictionary<string, PlayerDataObject>()
                            {
                                { "KeepAliveTrigger", new PlayerDataObject(PlayerDataObject.VisibilityOptions.Private, "1") }
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Unable to keep lobby connection alive while loading. " + e.Message);
                        Debug.LogException(e);
                    }
                });

                // The next delay starts only once the request has finished, so two updates never
                // overlap.
                yield return new WaitUntil(() => task.IsCompleted);

                yield return delay;
            }
        }

        /// <summary>
        /// Joins a lobby as a client. The lobby must carry both MemberLobbyData and PublicLobbyData
        /// JSON under their keys. A missing key or a null deserialization throws, and that error
        /// goes to the generic handler, which shows the message and returns to the main menu.
        /// </summary>
        public async UniTask LoadGameAsClientAsync(Lobby lobby)
        {
            // Returns without any popup or scene change when another load is running.
            if (_isBusyLoadingScene)
            {
                Debug.LogError($"We are already trying to load another scene - what were you thinking?", this);
                return;
            }

            // Stays null until the version check passes, so the finally block only stops a
            // keep-alive that was actually started.
            Coroutine keepAliveRoutine = null;

            try
            {
                // The flag is set before the first await so that calls made during the awaits
                // below are rejected.
                _isBusyLoadingScene = true;
                CoreSettings.IsMultiplayer = true;

                // Single mode unloads every scene except DontDestroyOnLoad objects, leaving only
                // the loading scene before the map is built.
                await SceneManager.LoadSceneAsync(_loadingSceneName, LoadSceneMode.Single);

                // Half a second pause after the loading scene appears, before the Messenger is
                // cleared.
                await UniTask.Delay(500);

                Messenger.Cleanup();

                MasterAudio.StopEverything();

                DOTween.Clear(false);

                // Client joins need the mod.io terms accepted because the host's mods are
                // subscribed below.
                if (!SettingsManager.Instance.ModTermsOfUseAccepted)
                    throw new TermsNotAcceptedException();

                MemberLobbyData memberLobbyData = JsonConvert.DeserializeObject<MemberLobbyData>(lobby.Data[MemberLobbyData.MemberLobbyDataKey].Value);
                PublicLobbyData publicLobbyData = JsonConvert.DeserializeObject<PublicLobbyData>(lobby.Data[PublicLobbyData.PublicLobbyDataKey].Value);

                // Exact string comparison: any difference from the host's Application.version
                // aborts, e.g. host "1.2" against local "1.2.1".
                if (publicLobbyData.GameVersion != Application.version)
                    throw new GameVersionMismatchException(publicLobbyData.GameVersion);

                // Started only after the lobby data has been validated. It keeps this player
                // present in the lobby while downloads and map loading may take a long time.
                keepAliveRoutine = StartCoroutine(KeepPlayerAliveInLobbyWhileLoadingCoroutine(lobby.Id, AuthenticationService.Instance.PlayerId, 10f));

                // Subscribes locally to every host mod that is missing. Example: host mods [1,2,3]
                // with local subscriptions [2] adds 1 and 3. Adding to the local set as well means
                // a repeated id in the host list is added only once.
                HashSet<int> mySubscribedModIds = LocalUser.SubscribedModIds.ToHashSet();
                foreach (var hostModId in memberLobbyData.ModIds)
                {
                    if (!mySubscribedModIds.Contains(hostModId))
                    {
                        // A mod is queued for a remote subscribe only with a valid mod.io token;
                        // otherwise it is just recorded locally.
                        if (LocalUser.AuthenticationState == AuthenticationState.ValidToken)
                            LocalUser.QueuedSubscribes.Add(hostModId);

                        LocalUser.SubscribedModIds.Add(hostModId);
                        mySubscribedModIds.Add(hostModId);
                    }
                }

                LocalUser.Save(null);

                // Enables exactly the host's mod list, so the client runs the same mod set as the
                // host.
                ModManager.Instance.SetEnabledMods(memberLobbyData.ModIds);

                await ModManager.Instance.CheckForModUpdates(LocalUser.EnabledModIds);

                await ModManager.Instance.RefreshMapModDataItems().ToUniTask(this);

                // The map is looked up only after the refresh above, so map mods subscribed in
                // this call can be found.
                var mapData = ModManager.Instance.TryGetMapData(memberLobbyData.Map);
                if (mapData == null)
                    throw new UnityException($"Unable to load map '{memberLobbyData.Map}'");

                await LoadMapCoroutine(mapData).ToUniTask(this);

                // The client network manager is started only after the map and its mods are
                // loaded.
                await Instantiate(_clientNetworkManagerPrefab).StartClientAsync(memberLobbyData);

                await ModManager.Instance.InstansiateModStartupPrefabs().ToUniTask(this);

                Messenger.Broadcast(new MessengerEventLoadSceneCompleted(_currentLoadedSceneName));

                // One frame passes after the completion broadcast before the loading scene is
                // removed.
                await UniTask.Yield();

                await SceneManager.UnloadSceneAsync(_loadingSceneName).ToUniTask();
                _isBusyLoadingScene = false;
            }
            catch (TermsNotAcceptedException)
            {
                // Each handler clears the busy flag before calling LoadMainMenu; otherwise the
                // plain path would be blocked by the flag. Terms and version errors go straight to
                // the menu without a loading screen.
                _isBusyLoadingScene = false;
                UINotificationManager.Instance.ShowAcceptModIoTermsPopup();
                LoadMainMenu(useLoadingScene: false);
            }
            catch (GameVersionMismatchException versionMismatchException)
            {
                _isBusyLoadingScene = false;
                UINotificationManager.Instance.ShowOkModalPopup("Error", $"Unable to join game with different version. Host game version '" + versionMismatchException.MismatchGameVersion + "', your game version '" + Application.version + "'", "Ok");
                LoadMainMenu(useLoadingScene: false);
            }
            catch (Exception ex)
            {
                _isBusyLoadingScene = false;
                UINotificationManager.Instance.ShowOkModalPopup("Error", ex.Message, "Ok");
                Debug.LogException(ex);
                // Unexpected errors return to the menu through the loading scene, which also stops
                // audio and tweens.
                LoadMainMenu();
            }
            finally
            {
                // Runs on success as well as failure, so the lobby keep-alive never outlives the
                // join attempt.
                if (keepAliveRoutine != null)
                    StopCoroutine(keepAliveRoutine);
            }
        }

        /// <summary>
        /// Starts a local game as singleplayer or as a host. It follows the client path, but uses
        /// the config's own mod list and map, has no lobby, terms or version checks, and has no
        /// keep-alive. Any failure shows the error message and returns to the main menu.
        /// </summary>
        public async UniTask LoadGameAsHostAsync(GameHostConfig config)
        {
            if (_isBusyLoadingScene)
            {
                Debug.LogError($"We are already trying to load another scene - what were you thinking?", this);
                return;
            }

            try
            {
                _isBusyLoadingScene = true;
                // Only a Singleplayer connection type counts as non-multiplayer.
                CoreSettings.IsMultiplayer = config.HostConfig.ConnectionType != ConnectionTypes.Singleplayer;
                await SceneManager.LoadSceneAsync(_loadingSceneName, LoadSceneMode.Single);

                await UniTask.Delay(500);

                Messenger.Cleanup();

                MasterAudio.StopEverything();

                DOTween.Clear(false);

                // The config's mod list decides which mods are enabled for this session.
                ModManager.Instance.SetEnabledMods(config.GameConfig.Mods);

                await ModManager.Instance.CheckForModUpdates(LocalUser.EnabledModIds);

                await ModManager.Instance.RefreshMapModDataItems().ToUniTask(this);

                var mapData = ModManager.Instance.TryGetMapData(config.GameConfig.Map);
                if (mapData == null)
                    throw new UnityException($"Unable to find map '{config.GameConfig.Map}'");

                await LoadMapCoroutine(mapData).ToUniTask(this);

                // The prefab is instantiated before StartHostNetworkManager, which reads
                // HostNetworkManager.Instance.
                Instantiate(_hostNetworkManagerPrefab);
                await StartHostNetworkManager(config);

                await ModManager.Instance.InstansiateModStartupPrefabs().ToUniTask(this);

                Messenger.Broadcast(new MessengerEventLoadSceneCompleted(_currentLoadedSceneName));

                await UniTask.Yield();

                await SceneManager.UnloadSceneAsync(_loadingSceneName).ToUniTask();
                _isBusyLoadingScene = false;
            }
            catch (Exception ex)
            {
                _isBusyLoadingScene = false;
                UINotificationManager.Instance.ShowOkModalPopup("Error", ex.Message, "Ok");
                Debug.LogException(ex);
                LoadMainMenu();
            }
        }

        /// <summary>
        /// Picks the start call by connection type: Singleplayer uses the singleplayer host start,
        /// and every other type uses the networked host start.
        /// </summary>
        private async UniTask StartHostNetworkManager(GameHostConfig config)
        {
            if (config.HostConfig.ConnectionType == ConnectionTypes.Singleplayer)
                await HostNetworkManager.Instance.StartSingleplayerHostAsync(config);
            else
                await HostNetworkManager.Instance.StartHostAsync(config);
        }

        /// <summary>
        /// Starts a game as a server using the host network manager. It has no catch block, so any
        /// exception reaches the caller. The finally block still clears the busy flag on success
        /// and on failure.
        /// </summary>
        public async UniTask LoadGameAsServerAsync(GameHostConfig config)
        {
            if (_isBusyLoadingScene)
            {
                Debug.LogError($"We are already trying to load another scene - what were you thinking?", this);
                return;
            }

            try
            {
                _isBusyLoadingScene = true;
                CoreSettings.IsMultiplayer = true;
                await SceneManager.LoadSceneAsync(_loadingSceneName, LoadSceneMode.Single);

                await UniTask.Delay(500);

                Messenger.Cleanup();

                MasterAudio.StopEverything();

                DOTween.Clear(false);

                ModManager.Instance.SetEnabledMods(config.GameConfig.Mods);

                await ModManager.Instance.CheckForModUpdates(LocalUser.EnabledModIds);

                await ModManager.Instance.RefreshMapModDataItems().ToUniTask(this);

                var mapData = ModManager.Instance.TryGetMapData(config.GameConfig.Map);
                if (mapData == null)
                    throw new UnityException($"Unable to find map '{config.GameConfig.Map}'");

                await LoadMapCoroutine(mapData).ToUniTask(this);

                Instantiate(_hostNetworkManagerPrefab);
                await HostNetworkManager.Instance.StartServerAsync(config);

                await ModManager.Instance.InstansiateModStartupPrefabs().ToUniTask(this);

                Messenger.Broadcast(new MessengerEventLoadSceneCompleted(_currentLoadedSceneName));

                await UniTask.Yield();

                await SceneManager.UnloadSceneAsync(_loadingSceneName).ToUniTask();

                // Runs only on the server path: after the loading scene is gone, unused assets are
                // released and a garbage collection is forced.
                await Resources.UnloadUnusedAssets();
                GC.Collect();
            }
            finally
            {
                _isBusyLoadingScene = false;
            }
        }

        /// <summary>
        /// Swaps to the loading scene, then additively loads the target and unloads the loading
        /// scene. The target is then the only scene left apart from DontDestroyOnLoad objects.
        /// </summary>
        private IEnumerator LoadSingleSceneCoroutine(string sceneName)
        {
            _isBusyLoadingScene = true;

            var existingScene = SceneManager.GetSceneByName(sceneName);

            // Single mode unloads all other scenes, including a target scene that was already
            // open, before the check below.
            yield return SceneManager.LoadSceneAsync(_loadingSceneName, LoadSceneMode.Single);

            // Scaled wait, so a Time.timeScale of 0 holds it.
            yield return new WaitForSeconds(0.5f);

            Messenger.Cleanup();
            _currentLoadedSceneName = sceneName;
            // Clearing the map data marks that no map is loaded after a plain scene load.
            _currentMapData = null;

            // Skips loading when the target is already loaded, so no second additive copy is
            // created.
            if (!SceneManager.GetSceneByName(sceneName).isLoaded)
                yield return LoadAndActivateSceneAsync(sceneName);

            yield return SceneManager.UnloadSceneAsync(_loadingSceneName);

            _isBusyLoadingScene = false;
        }

        /// <summary>
        /// Builds a playable map scene inside the loading screen. The order matters: support scenes
        /// load first, then mods are reconciled, then the map definition is read to find the scene
        /// name, and only then are mod content and the map scene loaded. Mod-unload steps run
        /// before the map definition is loaded.
        /// </summary>
        private IEnumerator LoadMapCoroutine(MapData mapData)
        {
            _currentMapData = mapData;
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // The weather and map-essentials scenes load first so they exist before the map scene
            // and can be merged into it.
            yield return LoadAndActivateSceneAsync(_weatherSceneName);

            yield return LoadAndActivateSceneAsync(_mapEssentialsSceneName);

            yield return ModManager.Instance.RefreshModDirectories();

            yield return ModManager.Instance.UnloadModsMarkedAsDirty();
            yield return ModManager.Instance.UnloadModsMarkedAsDisabled();

            yield return ModManager.Instance.LoadAndSetCurrentMapDefitionAndMapData(mapData);

            // From here GetCurrentSceneName returns the map definition's scene name, not any
            // requested name.
            var sceneName = _currentLoadedSceneName = ModManager.Instance.CurrentMapDefinition.SceneName;

            // Without accepted terms the map still loads, but with no mods, and no mod entity
            // definitions are added to the repository.
            if (SettingsManager.Instance.ModTermsOfUseAccepted)
            {
                yield return ModManager.Instance.LoadModsForMap();

                DependencyResolver.Instance.Get<EntityDefinitionRepository>()
                    .AddEntityDefinition(ModManager.Instance.InventoryEntityDefinitions);
            }
            else
            {
                Debug.LogWarning("No mods will be loaded before the Terms Of Use have been accepted in the Workshop in the MainMenu");
            }

            // A map scene that is already loaded is reused rather than loaded again.
            if (!SceneManager.GetSceneByName(sceneName).isLoaded)
                yield return LoadAndActivateSceneAsync(sceneName);

            // Each merge needs both scenes loaded. Merging moves all objects into the map scene
            // and unloads the source scene, so a failed map load leaves the weather and essentials
            // scenes separate.
            if (SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                if (SceneManager.GetSceneByName(_weatherSceneName).isLoaded)
                    SceneManager.MergeScenes(SceneManager.GetSceneByName(_weatherSceneName), SceneManager.GetSceneByName(sceneName));
            }

            if (SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                if (SceneManager.GetSceneByName(_mapEssentialsSceneName).isLoaded)
                    SceneManager.MergeScenes(SceneManager.GetSceneByName(_mapEssentialsSceneName), SceneManager.GetSceneByName(sceneName));
            }

            // Will set map as current scene -> this will take new Skybox settings and stuff
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));

            // Each yield null waits one frame, so the merged and activated objects exist before
            // the next step runs.
            yield return null;

            // Runs after the merges so audio sources that came from the weather and essentials
            // scenes are also routed to the mixer.
            ModManager.Instance.FindAndAssignAllAudioSourcesInHierarchyToAudioMixer();

            yield return null;
            yield return null;

            // Initialization runs after merging and activation, so components in all merged
            // scenes, active or not, are found.
            yield return InitializeComponents();

            yield return null;

            yield return SetLayerOnAllPostProgessingVolumes();

            yield return null;

            // Objects created under the loading scene are rescued into the map scene before the
            // load paths unload the loading scene.
            yield return MoveGameObjectsFromLoadingToTargetScene(sceneName);

            yield return null;

            // Applied last, because Enviro is set up only after the weather scene has been merged
            // and initialized.
            AdjustAndModifyBasedOnMapDefinition(ModManager.Instance.CurrentMapDefinition);

            stopWatch.Stop();

            Debug.Log($"Loaded map '{mapData.GetMapIdentifier()}' in time: {stopWatch.Elapsed}");
        }

        /// <summary>
        /// Moves every PostProcessVolume, including inactive ones, onto the configured layer.
        /// Yielding a non-null object waits one frame per volume, so 3 volumes take 3 frames plus
        /// the final one.
        /// </summary>
        private IEnumerator SetLayerOnAllPostProgessingVolumes()
        {
            var postProcessingVolumes = FindObjectsOfType<MonoBehaviour>(true).OfType<PostProcessVolume>();

            foreach (var ppv in postProcessingVolumes)
            {
                Debug.Log($"Found PostProcessing Volume '{ppv.gameObject.name}' and setting layer to '{_postProcessingLayerAsInt}'");
                ppv.gameObject.layer = _postProcessingLayerAsInt;
                yield return gameObject;
            }

            yield return null;
        }

        /// <summary>
        /// Registers network prefabs in a fixed order: inventory items first, then map-definition
        /// prefabs, then mod startup prefabs, and last the destruction object pool is filled. One
        /// token cancels every stage.
        /// </summary>
        public async UniTask PopulateNetworkManagerPrefabsAsync(CancellationToken token = default)
        {
            await PopulateNetworkPrefabsWithInventoryPrefabs(token);
            await ModManager.Instance.PopulateNetworkPrefabsWithCurrentMapDefinitionDefinedNetworkPrefabs(token);
            await ModManager.Instance.PopulateNetworkPrefabsWithStartupPrefabs(token);
            await DestructionObjectPool.Instance.PopulateObjectPoolAsync(token);
        }

        /// <summary>
        /// Does nothing when there is no InventoryManager or it holds no items. Otherwise it
        /// reports progress at 0.3 and yields a frame so the progress message can be shown before
        /// the loop.
        /// </summary>
        private async UniTask PopulateNetworkPrefabsWithInventoryPrefabs(CancellationToken token)
        {
            if (InventoryManager.Instance != null && InventoryManager.Instance.Items.Count > 0)
            {
                Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Populating {InventoryManager.Instance.Items.Count} inventory network prefabs...", 0.3f));
                await UniTask.Yield(token);

                foreach (var item in InventoryManager.Instance.Items.Values)
                {
                    // Items without a prefab are logged and skipped, so one broken item does not
                    // stop the rest.
                    if (item.PrefabGameObject.OrNull() == null)
                    {
                        Debug.LogError($"Unable to add '{item?.name}' ({item?.Id}) to NetworkManager NetworkPrefabs as the PrefabGameObject is null");
                        continue;
                    }

                    // Only prefabs with a NetworkObject on their root are registered, and the
                    // Contains check keeps a prefab from being added twice.
                    var networkObject = item.PrefabGameObject.GetComponent<NetworkObject>();
                    if (networkObject != null && !NetworkManager.Singleton.NetworkConfig.Prefabs.Contains(networkObject.gameObject))
                        NetworkManager.Singleton.AddNetworkPrefab(networkObject.gameObject);
                }
            }
        }

        private void AdjustAndModifyBasedOnMapDefinition(MapDefinition mapDef)
        {
            AdjustObjectCatcherDepth(mapDef);
            AdjustEnviroBasedOnMapDefinitions(mapDef);
        }

        /// <summary>
        /// Moves the ObjectCatcher only when the map definition sets a depth. x and z are reset to
        /// 0, e.g. a depth of -50 gives position (0, -50, 0). Without a definition, a depth value
        /// or a catcher, nothing changes.
        /// </summary>
        private void AdjustObjectCatcherDepth(MapDefinition mapDef)
        {
            if (mapDef != null)
            {
                if (mapDef.GameSettings.ObjectCatcherDepth.HasValue)
                {
                    var objectCatcher = FindObjectOfType<ObjectCatcher>();

                    if (objectCatcher != null)
                    {
                        objectCatcher.gameObject.transform.position = new Vector3(0f, mapDef.GameSettings.ObjectCatcherDepth.Value, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Without an EnviroManager nothing is done. Otherwise the modules are loaded first, then
        /// every map-definition value that is set overrides the Enviro default, and unset values
        /// keep it. The apply calls at the end run even when mapDef is null.
        /// </summary>
        private void AdjustEnviroBasedOnMapDefinitions(MapDefinition mapDef)
        {
            if (EnviroManager.instance == null)
                return;

            EnviroManager.instance.LoadAllModules();

            if (mapDef != null)
            {
                Debug.Log($"Found 'MapDefinition' for map '{mapDef.MapName}' (Scene name: '{mapDef.SceneName}') adjust environment based on custom settings");
                var enviro = EnviroManager.instance;

                // Lighting
                if (mapDef.LightingSettings.AmbientIntensityCurve.HasValue)
                    enviro.Lighting.Settings.ambientIntensityCurve = mapDef.LightingSettings.AmbientIntensityCurve.Value;

                if (mapDef.LightingSettings.AmbientSkyColorGradient.HasValue)
                    enviro.Lighting.Settings.ambientSkyColorGradient = mapDef.LightingSettings.AmbientSkyColorGradient.Value;

                if (mapDef.LightingSettings.SunIntensityCurve.HasValue)
                    enviro.Lighting.Settings.sunIntensityCurve = mapDef.LightingSettings.SunIntensityCurve.Value;

                if (mapDef.LightingSettings.MoonIntensityCurve.HasValue)
                    enviro.Lighting.Settings.moonIntensityCurve = mapDef.LightingSettings.MoonIntensityCurve.Value;

                if (mapDef.LightingSettings.AmbientMode.HasValue)
                    enviro.Lighting.Settings.ambientMode = mapDef.LightingSettings.AmbientMode.Value;

                // Skybox
                if (mapDef.SkySettings.IntensityCurve.HasValue)
                    enviro.Sky.Settings.intensityCurve = mapDef.SkySettings.IntensityCurve.Value;

                if (mapDef.SkySettings.Intensity.HasValue)
                    enviro.Sky.Settings.intensity = mapDef.SkySettings.Intensity.Value;

                // Audio
                if (mapDef.AudioSettings.AmbientDayClip.HasValue)
                    EnviroManager.instance.Audio.Settings.ambientClips[0].audioClip = mapDef.AudioSettings.AmbientDayClip.Value;

                if (mapDef.AudioSettings.AmbientDayVolumeCurve.HasValue)
                    EnviroManager.instance.Audio.Settings.ambientClips[0].volumeCurve = mapDef.AudioSettings.AmbientDayVolumeCurve.Value;

                if (mapDef.AudioSettings.AmbientNightClip.HasValue)
                    EnviroManager.instance.Audio.Settings.ambientClips[1].audioClip = mapDef.AudioSettings.AmbientNightClip.Value;

                if (mapDef.AudioSettings.AmbientNightVolumeCurve.HasValue)
                    EnviroManager.instance.Audio.Settings.ambientClips[1].volumeCurve = mapDef.AudioSettings.AmbientNightVolumeCurve.Value;

                // Time
                if (mapDef.TimeSettings.StartTimeOfDay.HasValue)
                    EnviroManager.instance.Time.SetTimeOfDay(mapDef.TimeSettings.StartTimeOfDay.Value);

                if (mapDef.TimeSettings.startMonth.HasValue)
                    EnviroManager.instance.Time.months = mapDef.TimeSettings.startMonth.Value;

                // Weather settings after lighting settings for considering weather settings
                WeatherPresetType startWeather = WeatherPresetType.Clear;
                if (mapDef.WeatherSettings.StartWeather.HasValue)
                    startWeather = mapDef.WeatherSettings.StartWeather.Value;

                WeatherManager.Instance.SetEnviroSkyWeather(startWeather);
            }

            // These calls rebuild the skybox, audio, reflection probe, lighting, weather and time
            // after the settings above, so the overrides take effect in the current frame.
            EnviroManager.instance.Sky.SetupSkybox();
            EnviroManager.instance.Audio.CreateAudio();
            EnviroManager.instance.Reflections.RenderGlobalReflectionProbe(false, false);
            EnviroManager.instance.Lighting.ApplyLightingChanges();
            EnviroManager.instance.Weather.UpdateModule();
            EnviroManager.instance.Time.UpdateModule();
        }

        /// <summary>
        /// Copies each value the preset sets onto the Enviro weather type at enviroWeatherIndex,
        /// and leaves unset fields unchanged. The index must exist in weatherTypes.
        /// </summary>
        private void TrySetWeatherOverrides(int enviroWeatherIndex, WeatherSettingPreset weatherPreset)
        {
            if (weatherPreset.WindSpeed.HasValue)
                EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].environmentOverride.windSpeed = weatherPreset.WindSpeed.Value;

            if (weatherPreset.WindTurbulence.HasValue)
                EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].environmentOverride.windTurbulence = weatherPreset.WindTurbulence.Value;

            if (weatherPreset.WindDirectionX.HasValue)
                EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].environmentOverride.windDirectionX = weatherPreset.WindDirectionX.Value;

            if (weatherPreset.WindDirectionY.HasValue)
                EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].environmentOverride.windDirectionY = weatherPreset.WindDirectionY.Value;

            if (weatherPreset.FogDensity1.HasValue)
                EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].fogOverride.fogDensity = weatherPreset.FogDensity1.Value;

            if (weatherPreset.FogDensity2.HasValue)
                EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].fogOverride.fogDensity2 = weatherPreset.FogDensity2.Value;
        }

        /// <summary>
        /// The container is created in the active scene, which LoadMapCoroutine has already made
        /// the map scene.
        /// </summary>
        private IEnumerator MoveGameObjectsFromLoadingToTargetScene(string targetSceneName)
        {
            var dynamicGameObjectContainer = new GameObject("DynamicGameObjectContainer");

            yield return null;

            var loadingScene = SceneManager.GetSceneByName(_loadingSceneName);
            var targetScene = SceneManager.GetSceneByName(targetSceneName);

            // Every root of the loading scene except the one named "Root" is reparented. "Root"
            // stays behind and is destroyed when the loading scene is unloaded.
            foreach (var rootGameObject in loadingScene.GetRootGameObjects())
            {
                if (rootGameObject.name != "Root")
                    rootGameObject.transform.parent = dynamicGameObjectContainer.transform;
            }

            // Moving the container puts all its rescued children into the target scene, so they
            // survive the loading scene's unload.
            SceneManager.MoveGameObjectToScene(dynamicGameObjectContainer, targetScene);

            yield return null;
        }

        /// <summary>
        /// Finds every INeedInitalization component, including inactive ones, and runs their
        /// Initialize routines one after another. Each routine finishes before the next starts, and
        /// the order follows FindObjectsOfType.
        /// </summary>
        private IEnumerator InitializeComponents()
        {
            var componentsInitalization = FindObjectsOfType<MonoBehaviour>(true).OfType<INeedInitalization>();

            foreach (var c in componentsInitalization)
            {
                yield return c.Initialize();
            }
        }

        /// <summary>
        /// Loads a scene additively and broadcasts localized progress once per frame until it is
        /// done. The do-while means at least one progress message is sent even if loading finishes
        /// at once. It never calls SetActiveScene; LoadMapCoroutine does that.
        /// </summary>
        private IEnumerator LoadAndActivateSceneAsync(string sceneName)
        {
            Debug.Log($"### Loading scene '{sceneName}'");

            var asyncOperation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            do
            {
                // The localized string gets the scene name through its "scene-name" argument;
                // progress is Unity's raw AsyncOperation value.
                Messenger.Broadcast(new MessengerEventLoadSceneProgress(_loadingSceneLocalizedString.GetLocalizedString(new Dictionary<string, object> { { "scene-name", sceneName } }), asyncOperation.progress));
                yield return null;
            }
            while (!asyncOperation.isDone);
        }

        public string GetCurrentSceneName() => _currentLoadedSceneName;

        /// <summary>
        /// Set in Awake by the first instance; Instance is null until then.
        /// </summary>
        private static SceneLoadingManager _instance;

        public static SceneLoadingManager Instance
        {
            get { return _instance; }
        }
    }
}
