/*
 * Discovers, loads and prepares user mods and map mods at runtime, using the UMod loader for .mod
 * files, the ModIO library for subscribed mods and Unity Netcode for networked prefabs. A loaded
 * mod host is first patched in HandleModLoadedClientAndHost (network components, audio mixer,
 * materials, particles, sound groups, static initializers). InitializeModsForMap then scans it and
 * fills the shared entity, character and startup-prefab collections that later steps read. Order
 * matters: RefreshModDirectories must fill _modDirectories before LoadModsForMap or
 * UnloadModsMarkedAsDisabled run, and PopulateNetworkPrefabsWithStartupPrefabs must run before
 * InstansiateModStartupPrefabs, which empties the set both read. File watchers mark changed .mod
 * files so UnloadModsMarkedAsDirty can unload them on the next map refresh.
 */
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using FireworksMania.Common;
using FireworksMania.Core.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Unity.Netcode;
using Unity.Netcode.Components;
using UMod;
using UMod.Debugging;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.CrashReportHandler;
using UnityEngine.Localization;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace FireworksMania.Modding
{
    /// <summary>
    /// Single scene-surviving component that owns mod discovery, loading, per-mod patching and the
    /// current map; other code reaches it through Instance and drives its coroutines in the order
    /// the overview gives.
    /// </summary>
    public class ModManager : MonoBehaviour
    {
        /// <summary>
        /// Prefab of the sound-group creator that HandleModLoadedClientAndHost clones once per
        /// loaded mod to register that mod's sounds.
        /// </summary>
        [Header("General")]
        [SerializeField]
        private DynamicSoundGroupCreator _dynamicSoundGroupCreatorReferenceForInstancing;
        /// <summary>
        /// Mixer group given to every AudioSource in mod prefabs (and, on request, the scene) that
        /// has no output group of its own.
        /// </summary>
        [SerializeField]
        private AudioMixerGroup _fireworksAudioMixerGroup;
        /// <summary>
        /// Project materials that replace same-named materials in mod assets; keyed by name in
        /// Awake, so two entries with one name make ToDictionary throw there.
        /// </summary>
        [SerializeField]
        private Material[] _modToolMaterialsToReplace = Array.Empty<Material>();
        /// <summary>
        /// Name-to-material lookup built from _modToolMaterialsToReplace in Awake; it must exist
        /// before any mod asset reaches TryEnableGPUInstancingAndReplaceMaterials.
        /// </summary>
        private Dictionary<string, Material> _modToolMaterialsToReplaceAsDictionary;
        /// <summary>
        /// Maps shipped with the game; each becomes a MapData entry ahead of all mod maps.
        /// </summary>
        [SerializeField]
        private MapDefinition[] _buildInMapDefinitions;
        /// <summary>
        /// Directories to load normal mods from: the local Mods folder first, then one install
        /// folder per enabled mod. Rebuilt by RefreshModDirectories; the order decides which copy
        /// wins when two mods share a name in InternalLoadMods.
        /// </summary>
        private List<string> _modDirectories = new List<string>();
        /// <summary>
        /// Startup prefabs collected by InitializeModsForMap; the set drops repeats of the same
        /// definition from the same mod, and InstansiateModStartupPrefabs empties it after
        /// spawning.
        /// </summary>
        private HashSet<StartupPrefabDefinitionItem> _startupPrefabDefinitionItemsToInstansiate = new HashSet<StartupPrefabDefinitionItem>();

        /// <summary>
        /// Progress texts for the loading screens; most take named arguments such as mod-name,
        /// mod-version, current-index and a count, filled in by the method that broadcasts them.
        /// </summary>
        [Header("Localization - Loading")]
        [SerializeField]
        private LocalizedString _checkingForUpdateAndDownloadMassModsLocalizedString;
        [SerializeField]
        private LocalizedString _loadingModsLocalizedString;
        [SerializeField]
        private LocalizedString _setupModLocalizedString;
        [SerializeField]
        private LocalizedString _preparingModLocalizedString;
        [SerializeField]
        private LocalizedString _findingBuildInMapsLocalizedString;
        [SerializeField]
        private LocalizedString _findingWorkshopModMapsLocalizedString;
        [SerializeField]
        private LocalizedString _findingLocalModMapsLocalizedString;
        [SerializeField]
        private LocalizedString _foundTotalMapsCountLocalizedString;
        [SerializeField]
        private LocalizedString _instantiatingStartUpPrefabLocalizedString;
        [SerializeField]
        private LocalizedString _loadingMapModLocalizedString;
        [SerializeField]
        private LocalizedString _initializingModLocalizedString;


        /// <summary>
        /// Header and message pairs for notifications shown by InternalLoadMods when many mods are
        /// found or loaded, at the thresholds coded there.
        /// </summary>
        [Header("Localization - Notifications")]
        [SerializeField]
        private LocalizedString _thisMightTakeAwhileNotificationHeaderLocalizedString;
        [SerializeField]
        private LocalizedString _thisMightTakeAwhileNotificationMessageLocalizedString;

        [SerializeField]
        private LocalizedString _halfWayThereNotificationHeaderLocalizedString;
        [SerializeField]
        private LocalizedString _halfWayThereNotificationMessageLocalizedString;

        [SerializeField]
        private LocalizedString _almostThereNotificationHeaderLocalizedString;
        [SerializeField]
        private LocalizedString _almostThereNotificationMessageLocalizedString;

        [SerializeField]
        private LocalizedString _loadingManyModsTakesTimeHeaderLocalizedString;
        [SerializeField]
        private LocalizedString _loadingManyModsTakesTimeMessageLocalizedString;

        [SerializeField]
        private LocalizedString _loadingFasterSecondTimeHeaderLocalizedString;
        [SerializeField]
        private LocalizedString _loadingFasterSecondTimeMessageLocalizedString;


        /// <summary>
        /// Queue that FileSystemWatcher events are routed into; drained in FixedUpdate so watcher
        /// handlers run on the Unity thread.
        /// </summary>
        private DeferredSynchronizeInvoke _syncInvoke;
        /// <summary>
        /// Every watcher made in Awake, kept so OnDestroy can dispose them.
        /// </summary>
        private readonly List<FileSystemWatcher> _modFileWatchers = new List<FileSystemWatcher>();
        /// <summary>
        /// Full paths of .mod files that changed on disk since the last UnloadModsMarkedAsDirty
        /// run; duplicates are ignored by the set.
        /// </summary>
        private readonly HashSet<string> _modPathsToReload = new HashSet<string>();
        /// <summary>
        /// Character definitions from Resources, keyed by Id; filled once in Awake.
        /// </summary>
        private readonly Dictionary<string, CharacterDefinition> _buildInCharacterDefinitions = new Dictionary<string, CharacterDefinition>();
        /// <summary>
        /// Character definitions found in loaded mods, keyed by Id; cleared at the start of
        /// LoadModsForMap and refilled by InitializeModsForMap.
        /// </summary>
        private readonly Dictionary<string, CharacterDefinition> _modCharacterDefinitions = new Dictionary<string, CharacterDefinition>();
        /// <summary>
        /// Inventory entity definitions from loaded mods; cleared and refilled on the same cycle as
        /// _modCharacterDefinitions, and it may hold the same definition more than once.
        /// </summary>
        private readonly List<BaseInventoryEntityDefinition> _modEntityDefinitions = new List<BaseInventoryEntityDefinition>();

        /// <summary>
        /// Cached singleton; set in Awake or found lazily by Instance.
        /// </summary>
        private static ModManager _instance;

        /// <summary>
        /// Starts as the lazy projection of built-in maps from InitializeMapDefinitions and is
        /// replaced by a full list (built-in, mod.io, local) by RefreshMapModDataItems.
        /// </summary>
        public IEnumerable<MapData> MapDataItems { get; private set; } = new List<MapData>();
        /// <summary>
        /// Map chosen by the last LoadAndSetCurrentMapDefitionAndMapData call.
        /// </summary>
        public MapData CurrentMapData { get; private set; }
        /// <summary>
        /// Definition of the current map; taken directly for built-in maps or from the first
        /// MapDefinition asset of a loaded map mod.
        /// </summary>
        public MapDefinition CurrentMapDefinition { get; private set; }

        /// <summary>
        /// Exposes the live list, so callers see later clears and additions made by LoadModsForMap.
        /// </summary>
        public IEnumerable<BaseInventoryEntityDefinition> InventoryEntityDefinitions => _modEntityDefinitions;

        /// <summary>
        /// Merged view of built-in and mod characters. A new dictionary is built on every read, so
        /// callers should cache the result rather than read it in a loop.
        /// </summary>
        public IReadOnlyDictionary<string, CharacterDefinition> CharacterDefinitions
        {
            get
            {
                Dictionary<string, CharacterDefinition> allCharacterDefinitions = new Dictionary<string, CharacterDefinition>();

                foreach (KeyValuePair<string, CharacterDefinition> definition in _buildInCharacterDefinitions)
                {
                    // Built-in entries go in first, so on an Id clash the built-in definition is
                    // kept and the mod one is only logged.
                    if (!allCharacterDefinitions.TryAdd(definition.Key, definition.Value))
                    {
                        Debug.LogWarning($"Unable to merge BuildIn CharacterDefinition '{definition.Key}' into common list");
                    }
                }

                foreach (KeyValuePair<string, CharacterDefinition> definition in _modCharacterDefinitions)
                {
                    if (!allCharacterDefinitions.TryAdd(definition.Key, definition.Value))
                    {
                        Debug.LogWarning($"Unable to merge Mod CharacterDefinition '{definition.Key}' into common list");
                    }
                }

                return allCharacterDefinitions;
            }
        }

        /// <summary>
        /// Returns the instance set in Awake, otherwise searches the loaded scenes; returns null
        /// with a warning when no ModManager exists, so callers must handle null.
        /// </summary>
        public static ModManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Unity's overloaded null check is used above, so a destroyed instance is
                    // looked up again here.
                    _instance = FindObjectOfType<ModManager>();
                    if (_instance == null)
                    {
                        Debug.LogWarning($"Unable to find gameobject of type 'ModManager'");
                    }
                }

                return _instance;
            }
        }
        internal Dictionary<string, Material> ModToolMaterialToReplace => _modToolMaterialsToReplaceAsDictionary;

        /// <summary>
        /// Enforces one instance, validates the serialized references, then builds the lookups and
        /// watchers. _syncInvoke is created before InitializeFileSystemWatchers because every
        /// watcher takes it as its SynchronizingObject.
        /// </summary>
        private void Awake()
        {
            // A second copy destroys its own GameObject and stops, leaving the first instance and
            // its watchers untouched.
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning($"Destroying ModManager instance... this shouldn't happen really as there should be only one", this);
                Object.Destroy(gameObject);
                return;
            }

            _instance = this;

            _syncInvoke = new DeferredSynchronizeInvoke();
            // Every serialized reference and localized string is checked up front, so a missing
            // inspector assignment fails here rather than in the middle of a loading coroutine.
            Preconditions.CheckNotNull(_dynamicSoundGroupCreatorReferenceForInstancing, this);
            Preconditions.CheckNotNull(_fireworksAudioMixerGroup, this);

            Preconditions.CheckNotNull(_checkingForUpdateAndDownloadMassModsLocalizedString, this);
            Preconditions.CheckNotNull(_loadingModsLocalizedString, this);
            Preconditions.CheckNotNull(_setupModLocalizedString, this);
            Preconditions.CheckNotNull(_preparingModLocalizedString, this);


            Preconditions.CheckNotNull(_thisMightTakeAwhileNotificationHeaderLocalizedString, this);
            Preconditions.CheckNotNull(_thisMightTakeAwhileNotificationMessageLocalizedString, this);

            Preconditions.CheckNotNull(_halfWayThereNotificationHeaderLocalizedString, this);
            Preconditions.CheckNotNull(_halfWayThereNotificationMessageLocalizedString, this);

            Preconditions.CheckNotNull(_almostThereNotificationHeaderLocalizedString, this);
            Preconditions.CheckNotNull(_almostThereNotificationMessageLocalizedString, this);

            Preconditions.CheckNotNull(_loadingManyModsTakesTimeHeaderLocalizedString, this);
            Preconditions.CheckNotNull(_loadingManyModsTakesTimeMessageLocalizedString, this);

            Preconditions.CheckNotNull(_loadingFasterSecondTimeHeaderLocalizedString, this);
            Preconditions.CheckNotNull(_loadingFasterSecondTimeMessageLocalizedString, this);

            Preconditions.CheckNotNull(_findingBuildInMapsLocalizedString, this);
            Preconditions.CheckNotNull(_findingWorkshopModMapsLocalizedString, this);
            Preconditions.CheckNotNull(_findingLocalModMapsLocalizedString, this);
            Preconditions.CheckNotNull(_foundTotalMapsCountLocalizedString, this);

            Preconditions.CheckNotNull(_instantiatingStartUpPrefabLocalizedString, this);
            Preconditions.CheckNotNull(_loadingMapModLocalizedString, this);
            Preconditions.CheckNotNull(_initializingModLocalizedString, this);

            // Keeps this object, its watchers and its loaded state alive across scene changes.
            DontDestroyOnLoad(gameObject);

            ModIO.UserDataStorage.SetActiveUser<string>(null, null);
            // Material lookup first: later steps and any mod loaded afterwards read
            // _modToolMaterialsToReplaceAsDictionary.
            InitializeModToolMaterialsToMap();
            InitializeMapDefinitions();
            InitializeCharacterDefinitions();
            InitializeFileSystemWatchers();

            // Removes a leftover folder under persistentDataPath if present; a failure only logs
            // and never stops Awake.
            TryDeleteOldModIoTestFolder();
        }

        /// <summary>
        /// Deletes the folder recursively; IO or permission errors are caught and logged, so
        /// startup continues either way.
        /// </summary>
        private void TryDeleteOldModIoTestFolder()
        {
            string testFolderToDelete = Path.Combine(Application.persistentDataPath, "Mod.io-test");
            try
            {
                if (Directory.Exists(testFolderToDelete))
                {
                    Debug.Log($"Deleting legacy test folder '{testFolderToDelete}' as its not used anymore");
                    Directory.Delete(testFolderToDelete, true);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Unable to delete legacy test folder '{testFolderToDelete}' -> {ex.Message}");
            }
        }

        /// <summary>
        /// Disposes each watcher so no more file events are queued after this object is gone; null
        /// entries are skipped.
        /// </summary>
        private void OnDestroy()
        {
            foreach (FileSystemWatcher watcher in _modFileWatchers)
            {
                watcher?.Dispose();
            }
        }

        /// <summary>
        /// Runs the watcher callbacks queued on _syncInvoke, so ModFileWatcher_Changed mutates
        /// _modPathsToReload from this update and not from the watcher's own thread.
        /// </summary>
        private void FixedUpdate()
        {
            _syncInvoke.ProcessQueue();
        }

        /// <summary>
        /// Watches both the local Mods folder and the ModIO installation folder, matching the two
        /// places mods are loaded from.
        /// </summary>
        private void InitializeFileSystemWatchers()
        {
            _modFileWatchers.Add(CreateFileWatcher(GetLocalModDirectory()));
            _modFileWatchers.Add(CreateFileWatcher(ModIO.DataStorage.INSTALLATION_DIRECTORY));
        }

        /// <summary>
        /// Creates the root folder if needed, because a FileSystemWatcher cannot watch a path that
        /// does not exist.
        /// </summary>
        private FileSystemWatcher CreateFileWatcher(string rootDirectoryPath)
        {
            if (!Directory.Exists(rootDirectoryPath))
            {
                Directory.CreateDirectory(rootDirectoryPath);
            }

            // Only *.mod files are reported, including those in any subfolder, for name, size,
            // write and creation changes.
            FileSystemWatcher watcher = new FileSystemWatcher
            {
                Path = rootDirectoryPath,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.CreationTime | NotifyFilters.Size,
                Filter = "*.mod"
            };
            // Renames are only logged; created, changed and deleted files all go to the same
            // handler and mark the path for reload.
            watcher.Renamed += ModFileWatcher_Renamed;
            watcher.Changed += ModFileWatcher_Changed;
            watcher.Created += ModFileWatcher_Changed;
            watcher.Deleted += ModFileWatcher_Changed;
            watcher.Error += ModFileWatcher_Error;
            watcher.IncludeSubdirectories = true;
            watcher.EnableRaisingEvents = true;
            // Handlers are marshalled through _syncInvoke and run when FixedUpdate drains its
            // queue.
            watcher.SynchronizingObject = _syncInvoke;
            return watcher;
        }

        /// <summary>
        /// Loads every CharacterDefinition under Resources and indexes it by Id; the first
        /// definition with a given Id wins and later ones are logged.
        /// </summary>
        private void InitializeCharacterDefinitions()
        {
            var allCharacterDefinitions = Resources.LoadAll<CharacterDefinition>("/").ToList();
            Preconditions.CheckNotNull(allCharacterDefinitions, this);

            foreach (CharacterDefinition definition in allCharacterDefinitions)
            {
                if (!_buildInCharacterDefinitions.TryAdd(definition.Id, definition))
                {
                    Debug.LogWarning($"Unable to add BuildIn CharacterDefinition '{definition.Id}' as an item with same id already exists");
                }
            }
        }

        /// <summary>
        /// Select is lazy, so each enumeration of MapDataItems creates fresh MapData objects until
        /// RefreshMapModDataItems stores a concrete list.
        /// </summary>
        private void InitializeMapDefinitions()
        {
            MapDataItems = _buildInMapDefinitions
                           .Select(x => new MapData(new BuildInMapData(x)));
        }

        private void ModFileWatcher_Error(object sender, ErrorEventArgs e)
        {
            Debug.LogError($"Detected ModFileWatcher Error: '{e}'");
        }

        /// <summary>
        /// Records a changed .mod path once; the mod is not unloaded here but later, in
        /// UnloadModsMarkedAsDirty.
        /// </summary>
        private void ModFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (string.IsNullOrEmpty(e.FullPath))
            {
                return;
            }

            // The set ignores duplicates anyway; this check also keeps repeated writes to one file
            // from logging again.
            if (_modPathsToReload.Contains(e.FullPath))
            {
                return;
            }

            Debug.LogWarning($"Detected mod file change. Reloading mod on next map load - '{e.FullPath}'");
            _modPathsToReload.Add(e.FullPath);
        }

        private void ModFileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            Debug.LogWarning($"Detected mod file renamed Old: '{e.OldFullPath}', New: '{e.FullPath}'");
        }

        /// <summary>
        /// Throws in Awake if two replacement materials share a name or an entry is null, since
        /// ToDictionary needs unique, non-null keys.
        /// </summary>
        private void InitializeModToolMaterialsToMap()
        {
            _modToolMaterialsToReplaceAsDictionary = _modToolMaterialsToReplace.ToDictionary(x => x.name, x => x);
        }

        /// <summary>
        /// Reset and refresh active mod directories. This will find the mod installation directory for every active mod. Should be run before loading any map or mod
        /// </summary>
        public IEnumerator RefreshModDirectories()
        {
            // Flag set by both the success and the error callback; the WaitWhile below keeps the
            // coroutine alive until one of them fires.
            bool done = false;
            // Profiles are looked up for enabled mods only, so subscribed but disabled mods get no
            // directory and are not loaded by LoadModsForMap.
            ModIO.ModManager.GetModProfiles(ModIO.LocalUser.EnabledModIds,
                                            modProfiles =>
                                            {
                                                // The list is rebuilt only in the success callback;
                                                // on a web error the previous contents stay as they
                                                // were.
                                                _modDirectories.Clear();
                                                // Local folder is added first, so when a local mod
                                                // and an installed one share a name,
                                                // InternalLoadMods keeps the local copy.
                                                _modDirectories.Add(GetLocalModDirectory());

                                                foreach (ModIO.ModProfile modProfile in modProfiles)
                                                {
                                                    // A null profile is skipped so one bad entry does
                                                    // not stop the rest.
                                                    if (modProfile == null)
                                                    {
                                                        Debug.LogError("Unable to refresh mod profile as it's null", this);
                                                        continue;
                                                    }

                                                    // Normalized so paths compare equal later, for
                                                    // example a trailing separator is removed and a file
                                                    // URI becomes a plain local path.
                                                    string modInstallDirectory = NormalizePath(ModIO.ModManager.GetModInstallDirectory(modProfile.id, modProfile.currentBuild.id));
                                                    // A missing install folder is skipped with a
                                                    // warning; that mod is not loaded until it is
                                                    // downloaded again.
                                                    if (Directory.Exists(modInstallDirectory))
                                                    {
                                                        _modDirectories.Add(modInstallDirectory);
                                                    }
                                                    else
                                                    {
                                                        Debug.LogWarning($"Installation directory '{modInstallDirectory}' for mod '{modProfile.name}' ({modProfile.id}) does not exists - try resubscribe to force redownload");
                                                    }
                                                }

                                                done = true;
                                            },
                                            webRequestError =>
                                            {
                                                Debug.LogError(webRequestError.errorMessage);
                                                done = true;
                                            });
            yield return new WaitWhile(() => done == false);
        }

        /// <summary>
        /// Set mods that are (user) enabled for later retreival
        /// </summary>
        public void SetEnabledMods(IEnumerable<int> modIds)
        {
            // Replaces the stored enabled list with modIds and persists it before anything else.
            ModIO.LocalUser.EnabledModIds.Clear();
            ModIO.LocalUser.EnabledModIds.AddRange(modIds);
            ModIO.LocalUser.Save();

            {
                // Crash reports get the number of enabled mods under a fixed key.
                string key_count = "mods_count";
                int value_count = modIds.Count();
                CrashReportHandler.SetUserMetadata(key_count, value_count.ToString());
            }


            {
                // Packs the ids into comma-separated chunks of at most 1000 characters, one chunk
                // per metadata value. With five-digit ids a chunk takes 166 ids (166 × 5 digits +
                // 165 commas = 995); the 167th would reach 1001, so it starts the next chunk.
                List<string> splitModIdsToSendToAnalyticsPacked = new List<string>();
                List<int> modIdsList = modIds.ToList();
                // i marks the first id of the current chunk; the inner loop moves j past every id
                // that fits.
                for (int i = 0; i < modIdsList.Count;)
                {
                    StringBuilder modIdBuilder = new StringBuilder();
                    int j = i;
                    for (; j < modIdsList.Count; j++)
                    {
                        int modId = modIdsList[j];
                        string modIdAsString = modId.ToString();

                        if (modIdBuilder.Length > 0)
                        {
                            _ = modIdBuilder.Append(',');
                        }
                        
                        // Measured after the separator is added, so the comma counts toward the
                        // 1000-character limit.
                        if (modIdBuilder.Length + modIdAsString.Length > 1000)
                        {
                            break;
                        }

                        _ = modIdBuilder.Append(modIdAsString);
                    }

                    if (modIdBuilder.Length > 0)
                    {
                        splitModIdsToSendToAnalyticsPacked.Add(modIdBuilder.ToString());
                    }

                    // Moves on by one if not even a single id fitted, so the outer loop cannot
                    // stall on the same index.
                    if (j == i)
                    {
                        j++;
                    }

                    i = j;
                }

                for (int i = 0; i < splitModIdsToSendToAnalyticsPacked.Count; i++)
                {
                    // Keys are "mods", then "mods_1", "mods_2" and so on; 400 five-digit ids give
                    // three chunks (166, 166, 68).
                    CrashReportHandler.SetUserMetadata(i == 0 ? "mods" : $"mods_{i}", splitModIdsToSendToAnalyticsPacked[i]);
                }
            }
        }

        /// <summary>
        /// Downloads updates for the listed mods, then fetches their profiles and uninstalls and
        /// unsubscribes from any that are no longer public, one mod at a time.
        /// </summary>
        public IEnumerator CheckForModUpdates(List<int> modIdsToUpdate)
        {
            // The text is built once and reused for both progress updates, at 0.4 before the
            // download and 0.9 when it finishes.
            string checkingForUpdatesLocalizedString = _checkingForUpdateAndDownloadMassModsLocalizedString.GetLocalizedString(new Dictionary<string, object>
            {
                {"mod-count", modIdsToUpdate.Count.ToString() }
            });
            Messenger.Broadcast(new MessengerEventModLoadingProgress(checkingForUpdatesLocalizedString, 0.4f));

            Debug.Log($"Checking for updates for {modIdsToUpdate.Count} mods");
            yield return ModIO.ModManager.DownloadAndUpdateMods_Coroutine(modIdsToUpdate, () =>
            {
                Messenger.Broadcast(new MessengerEventModLoadingProgress(checkingForUpdatesLocalizedString, 0.9f));
                Debug.Log($"Finished checking for updates for {modIdsToUpdate.Count} mods");
            });

            // Unsubscribe from mods that are no longer public
            yield return null; // Wait a frame so that any removed mods are removed

            // Same callback-then-wait pattern as RefreshModDirectories; on a web error the list
            // stays empty and nothing is uninstalled.
            bool isDoneModProfiles = false;
            List<ModIO.ModProfile> installedModProfiles = new List<ModIO.ModProfile>();
            ModIO.ModManager.GetModProfiles(modIdsToUpdate,
                                            modProfiles =>
                                            {
                                                installedModProfiles.AddRange(modProfiles);
                                                isDoneModProfiles = true;
                                            },
                                            (webRequestError) =>
                                            {
                                                Debug.LogError(webRequestError.errorMessage);
                                                isDoneModProfiles = true;
                                            });
            yield return new WaitWhile(() => isDoneModProfiles == false);

            foreach (ModIO.ModProfile modProfile in installedModProfiles)
            {
                if (modProfile == null)
                {
                    Debug.LogError("Unable to update mod profile as it's null", this);
                    continue;
                }

                // Any visibility other than Public triggers removal; each removal is awaited
                // before the next one starts.
                if (modProfile.visibility != ModIO.ModVisibility.Public)
                {
                    Debug.LogWarning($"Unsubscribing and uninstalling '{modProfile.name}' as it's no longer public", this);
                    yield return UninstallAndUnsubscribeFromMod(modProfile);
                }
            }
        }

        /// <summary>
        /// Uninstalls one mod and, if that succeeds, drops it from the local subscribed and enabled
        /// lists and saves them; the coroutine ends only when the uninstall callback has run.
        /// </summary>
        private IEnumerator UninstallAndUnsubscribeFromMod(ModIO.ModProfile modProfile)
        {
            bool isDone = false;
            Debug.LogWarning($"Uninstalling and unsubscribing from '{modProfile.name}' ({modProfile.currentBuild.version}) as its not available");
            ModIO.ModManager.UninstallMod(modProfile.id,
                                          (result) =>
                                          {
                                              if (result)
                                              {
                                                  // The server-side unsubscribe is queued only while
                                                  // the user holds a valid token; the local lists are
                                                  // updated either way.
                                                  if (ModIO.LocalUser.AuthenticationState == ModIO.AuthenticationState.ValidToken)
                                                  {
                                                      ModIO.LocalUser.QueuedUnsubscribes.Add(modProfile.id);
                                                  }

                                                  ModIO.LocalUser.SubscribedModIds.Remove(modProfile.id);
                                                  ModIO.LocalUser.EnabledModIds.Remove(modProfile.id);
                                                  ModIO.LocalUser.Save();

                                                  Debug.LogWarning($"Successfully uninstalled and unsubscribed from '{modProfile.name}' ({modProfile.currentBuild.version})");
                                              }
                                              else
                                              {
                                                  Debug.LogError($"Unable to uninstall '{modProfile.name}' ({modProfile.currentBuild.version}) for unknown reasons");
                                              }

                                              isDone = true;
                                          });
            yield return new WaitWhile(() => isDone == false);
        }

        /// <summary>
        /// Turns a path or file URI into an absolute path without a trailing separator, for example
        /// "C:/Mods/12/" becomes "C:\Mods\12" on Windows. new Uri needs an absolute path, so a
        /// relative path throws here.
        /// </summary>
        private string NormalizePath(string path)
        {
            return Path.GetFullPath(new Uri(path).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Unloads other map mods before setting the new map, then fills CurrentMapDefinition
        /// according to whichever source mapData has; only the first non-null of BuildIn, LocalMod
        /// and ModIoMod is used.
        /// </summary>
        public IEnumerator LoadAndSetCurrentMapDefitionAndMapData(MapData mapData)
        {
            TryUnloadOtherMapMods(mapData);
            CurrentMapData = mapData;

            // Built-in maps need no loading, so the definition is assigned immediately.
            if (mapData.BuildIn != null)
            {
                CurrentMapDefinition = mapData.BuildIn.MapDefinition;
            }
            else if (mapData.LocalMod != null)
            {
                // For a mod map the definition is set inside the load coroutine; if that load
                // fails, CurrentMapDefinition keeps its earlier value.
                yield return LoadAndSetCurrentMapDefinition(mapData.LocalMod.ModInfo, mapData.LocalMod.ModPath);
            }
            else if (mapData.ModIoMod != null)
            {
                yield return LoadAndSetCurrentMapDefinition(mapData.ModIoMod.ModInfo, mapData.ModIoMod.ModPath);
            }
        }

        /// <summary>
        /// Unloads every loaded host whose FriendlyIdentifier belongs to a map in MapDataItems,
        /// except the chosen map's own mod. Non-map mods are never touched here.
        /// </summary>
        private void TryUnloadOtherMapMods(MapData currentMapData)
        {
            // Only MapDataItems with mod info take part, so map mods not listed in MapDataItems
            // are not seen as map mods.
            HashSet<string> mapModFriendlyIdentifiers = MapDataItems.Where(x => x.GetModInfo() != null)
                                                                    .Select(x => x.GetModInfo().GetModUniqueIdentifier().FriendlyIdentifier)
                                                                    .ToHashSet();
            ModHost[] allLoadedModHosts = ModHost.AllLoadedModHosts;
            // When the chosen map has no mod info, such as a built-in map, currentModInfo is null
            // and every loaded map mod is unloaded.
            IModInfo currentModInfo = currentMapData.GetModInfo();

            for (var index = 0; index < allLoadedModHosts.Length; index++)
            {
                ModHost modHost = allLoadedModHosts[index];

                bool isMapMod = mapModFriendlyIdentifiers.Contains(modHost.CurrentMod.GetModUniqueIdentifier().FriendlyIdentifier);
                if (!isMapMod)
                {
                    continue;
                }

                bool isCurrentMapMod = currentModInfo != null && currentModInfo.GetModUniqueIdentifier().FriendlyIdentifier == modHost.CurrentMod.GetModUniqueIdentifier().FriendlyIdentifier;
                if (isCurrentMapMod)
                {
                    continue;
                }

                Debug.Log($"Unloading map mod '{modHost.CurrentMod.NameInfo.ModName}'");
                modHost.UnloadMod(true);
            }
        }

        /// <summary>
        /// Returns persistentDataPath plus "/Mods", creating the folder first, so callers can watch
        /// or scan it without checking.
        /// </summary>
        private string GetLocalModDirectory()
        {
            string localModDirectory = Application.persistentDataPath + "/Mods";
            if (!Directory.Exists(localModDirectory))
            {
                Directory.CreateDirectory(localModDirectory);
            }

            return localModDirectory;
        }
        
        /// <summary>
        /// Spawns each collected startup prefab in ascending SortOrder, broadcasting progress
        /// before each one, then empties the set so the next load starts clean.
        /// </summary>
        public IEnumerator InstansiateModStartupPrefabs()
        {
            // Materialized so the prefabs can be indexed; ties in SortOrder have no defined order
            // because the source is a HashSet.
            var orderedListOfStartupPrefabs = _startupPrefabDefinitionItemsToInstansiate.OrderBy(x => x.Definition.SortOrder).ToArray();
            int totaltCount = orderedListOfStartupPrefabs.Count();

            for (int i = 0; i < totaltCount; i++)
            {
                // Progress counts from 1, so with 4 prefabs it reports 0.25, 0.5, 0.75 and 1.0; an
                // empty set never enters the loop.
                float progressValue = (i + 1) / (float)totaltCount;
                var startUpPrefabDefItem = orderedListOfStartupPrefabs[i];

                string loadingScreenLocalizedString = _instantiatingStartUpPrefabLocalizedString.GetLocalizedString(new Dictionary<string, object>
                {
                    { "prefab-name", startUpPrefabDefItem.Definition.PrefabGameObject.name },
                    { "mod-name", startUpPrefabDefItem.OwnerModInfo.NameInfo.ModName },
                    { "current-index", i + 1 },
                    {"max-index", totaltCount },
                });
                Messenger.Broadcast(new MessengerEventLoadSceneProgress(loadingScreenLocalizedString, progressValue));

                // Gives the loading screen a frame to show the text before the instantiation work.
                yield return null;

                // Prefabs without a NetworkObject are local objects and are created on every peer.
                if (startUpPrefabDefItem.Definition.PrefabGameObject.GetComponent<NetworkObject>() == null)
                {
                    Debug.Log($"Instantiating '{startUpPrefabDefItem.Definition.PrefabGameObject.name}' on client from mod '{startUpPrefabDefItem.OwnerModInfo.NameInfo.ModName}' with SortOrder = {startUpPrefabDefItem.Definition.SortOrder}");
                    Instantiate(startUpPrefabDefItem.Definition.PrefabGameObject);
                }
                else
                {
                    // Networked prefabs are created and spawned only on the server; clients
                    // receive them through Netcode, which needs them registered first by
                    // PopulateNetworkPrefabsWithStartupPrefabs.
                    if (NetworkManager.Singleton.IsServer)
                    {
                        Debug.Log($"Instantiating '{startUpPrefabDefItem.Definition.PrefabGameObject.name}' on host from mod '{startUpPrefabDefItem.OwnerModInfo.NameInfo.ModName}' with SortOrder = {startUpPrefabDefItem.Definition.SortOrder}");
                        Instantiate(startUpPrefabDefItem.Definition.PrefabGameObject).GetComponent<NetworkObject>()?.Spawn();
                    }
                }

                yield return null;
            }

            // Cleared only after the loop, so PopulateNetworkPrefabsWithStartupPrefabs must read
            // the set before this method runs.
            _startupPrefabDefinitionItemsToInstansiate.Clear();
        }

        /// <summary>
        /// Pairs a startup prefab definition with the mod that supplied it; value equality lets the
        /// HashSet drop repeats when the same mod is scanned again.
        /// </summary>
        private struct StartupPrefabDefinitionItem
        {
            public StartupPrefabDefinition Definition { get; set; }
            public IModInfo OwnerModInfo { get; set; }

            public override bool Equals(object obj)
            {
                return obj is StartupPrefabDefinitionItem item && Equals(item);
            }

            /// <summary>
            /// Two items are equal when both the definition and the owning mod info are equal,
            /// using their own Equals overrides.
            /// </summary>
            public bool Equals(StartupPrefabDefinitionItem other)
            {
                return Equals(Definition, other.Definition) && Equals(OwnerModInfo, other.OwnerModInfo);
            }

            /// <summary>
            /// Hash built from both fields with the usual 17/23 scheme; unchecked lets the
            /// multiplication wrap instead of throwing on overflow, and a null field contributes 0.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    return (17 * 23 + (Definition != null ? Definition.GetHashCode() : 0)) * 23 + (OwnerModInfo != null ? OwnerModInfo.GetHashCode() : 0);
                }
            }
        }

        /// <summary>
        /// Rebuilds MapDataItems as built-in maps, then mod.io map mods sorted by profile name,
        /// then local map mods sorted by mod name. Mod maps are searched only after the mod terms
        /// of use are accepted; otherwise a popup asks for acceptance and only built-in maps
        /// remain.
        /// </summary>
        public IEnumerator RefreshMapModDataItems()
        {
            bool isDoneLoadingModIoModProfiles;
            List<MapData> buildinMapModDataItems = new List<MapData>();
            List<MapData> modIoMapModDataItems = new List<MapData>();
            List<MapData> localMapModDataItems = new List<MapData>();

            // Progress steps are 0.2 (built-in), 0.5 (mod.io), 0.8 (local) and 1.0 (total), each
            // followed by one frame so the text can render.
            Messenger.Broadcast(new MessengerEventModLoadingProgress(_findingBuildInMapsLocalizedString.GetLocalizedString(), 0.2f));
            yield return null;
            foreach (MapDefinition mapDefinition in _buildInMapDefinitions)
            {
                buildinMapModDataItems.Add(new MapData(new BuildInMapData(mapDefinition)));
            }

            if (SettingsManager.Instance.ModTermsOfUseAccepted)
            {
                Messenger.Broadcast(new MessengerEventModLoadingProgress(_findingWorkshopModMapsLocalizedString.GetLocalizedString(), 0.5f));
                yield return null;
                // Refreshes enabled directories and unloads mods whose files changed, so later
                // loads pick up the current files.
                yield return RefreshModDirectories();
                yield return UnloadModsMarkedAsDirty();

                isDoneLoadingModIoModProfiles = false;
                // Uses subscribed ids, not only enabled ones, so every subscribed map mod is
                // listed whether enabled or not.
                ModIO.ModManager.GetModProfiles(ModIO.LocalUser.SubscribedModIds,
                                                modProfiles =>
                                                {
                                                    foreach (ModIO.ModProfile modProfile in modProfiles)
                                                    {
                                                        if (modProfile == null)
                                                        {
                                                            Debug.LogError("Unable to refresh mod profile as it's null", this);
                                                            continue;
                                                        }

                                                        // Only profiles the ModIO data marks as maps are
                                                        // scanned, and only if their install folder exists.
                                                        if (modProfile.IsMapMod())
                                                        {
                                                            string modInstallDirectory = ModIO.ModManager.GetModInstallDirectory(modProfile.id, modProfile.currentBuild.id);
                                                            if (Directory.Exists(modInstallDirectory))
                                                            {
                                                                List<ModLoadingData> modLoadingData = FindModLoadingData(modInstallDirectory, ModLoadingDataType.OnlyMapMods);
                                                                // A mod.io map entry needs exactly one map .mod file
                                                                // in its folder; none or several give the same
                                                                // warning and no entry.
                                                                if (modLoadingData.Any() && modLoadingData.Count == 1)
                                                                {
                                                                    ModLoadingData modLoadingDataItem = modLoadingData.Single();
                                                                    Uri modPath = modLoadingDataItem.ModDirectory.GetModPath(modLoadingDataItem.ModInfo.GetModUniqueIdentifier());
                                                                    modIoMapModDataItems.Add(new MapData(new ModIoModMapData(modProfile, modLoadingDataItem.ModInfo, modPath)));
                                                                }
                                                                else
                                                                {
                                                                    Debug.LogWarning($"Unable to load workshop mod '{modProfile.name}' as it is marked as a 'Map' and contains multiple .mod files. Only a single .mod file is allowed.");
                                                                }
                                                            }
                                                        }
                                                    }

                                                    isDoneLoadingModIoModProfiles = true;
                                                },
                                                (webRequestError) =>
                                                {
                                                    Debug.LogError(webRequestError);
                                                    isDoneLoadingModIoModProfiles = true;
                                                });
                // Waits for either callback; on a web error the mod.io list simply stays empty.
                yield return new WaitUntil(() => isDoneLoadingModIoModProfiles);
                modIoMapModDataItems = modIoMapModDataItems.OrderBy(x => x.ModIoMod.ModProfile.name).ToList();

                Messenger.Broadcast(new MessengerEventModLoadingProgress(_findingLocalModMapsLocalizedString.GetLocalizedString(), 0.8f));
                yield return null;
                // Local map mods come from the local Mods folder only, with no single-file rule.
                foreach (ModLoadingData modLoadingData in FindModLoadingData(GetLocalModDirectory(), ModLoadingDataType.OnlyMapMods))
                {
                    Uri modPath = modLoadingData.ModDirectory.GetModPath(modLoadingData.ModInfo.GetModUniqueIdentifier());
                    localMapModDataItems.Add(new MapData(new LocalModMapData(modLoadingData.ModInfo, modPath)));
                }
                localMapModDataItems = localMapModDataItems.OrderBy(x => x.LocalMod.ModInfo.NameInfo.ModName).ToList();
            }
            else
            {
                UINotificationManager.Instance.ShowAcceptModIoTermsPopup();
            }

            // Final order is built-in, mod.io, local; TryGetMapData returns the first match, so
            // this order also settles identifier clashes.
            List<MapData> foundMapModDataItems = new List<MapData>();
            foundMapModDataItems.AddRange(buildinMapModDataItems);
            foundMapModDataItems.AddRange(modIoMapModDataItems);
            foundMapModDataItems.AddRange(localMapModDataItems);

            Messenger.Broadcast(new MessengerEventModLoadingProgress(_foundTotalMapsCountLocalizedString.GetLocalizedString(new Dictionary<string, int>
            {
                {"total-maps-count", foundMapModDataItems.Count }
            }), 1.0f));
            yield return null;

            // Assigned only after all lists are complete, so readers never see a half-built list.
            MapDataItems = foundMapModDataItems;

            // An empty message at 0.0 resets the progress display once the search is done.
            Messenger.Broadcast(new MessengerEventModLoadingProgress(string.Empty, 0.0f));
        }
        
        /// <summary>
        /// Loads one map mod, patches it, collects its definitions and takes the first
        /// MapDefinition among its .asset files as the current map. Failures are only logged.
        /// </summary>
        private IEnumerator LoadAndSetCurrentMapDefinition(IModInfo modInfo, Uri modPath)
        {
            string loadingScreenLocalizedString = _loadingMapModLocalizedString.GetLocalizedString(new Dictionary<string, object>
            {
                {"mod-name", modInfo.NameInfo.ModName},
                {"mod-version", modInfo.NameInfo.ModVersion },
            });

            Messenger.Broadcast(new MessengerEventLoadSceneProgress(loadingScreenLocalizedString, 0.2f));
            yield return null;

            // UMod loads asynchronously; yielding the operation waits until it finishes.
            ModAsyncOperation<ModHost> operation = Mod.LoadAsync(modPath);
            yield return operation;

            if (operation.IsSuccessful)
            {
                ModHost modHost = operation.Result;
                // A successful operation can still return a host that did not load, which is
                // handled in the else branch below.
                if (modHost.IsModLoaded)
                {
                    Messenger.Broadcast(new MessengerEventLoadSceneProgress(loadingScreenLocalizedString, 0.5f));
                    HandleModLoaded(modHost);
                    // The map mod goes through the same patching and definition scan as normal
                    // mods, so its entities, characters and startup prefabs are picked up too.
                    yield return InitializeModsForMap(new ModHost[] { modHost });

                    foreach (IModAsset modAsset in modHost.Assets.FindAllWithExtension(".asset"))
                    {
                        // Only the first MapDefinition found is used; any others in the mod are
                        // ignored.
                        if (modAsset.AssetObject is MapDefinition mapDefinition)
                        {
                            CurrentMapDefinition = mapDefinition;
                            break;
                        }
                    }

                    Messenger.Broadcast(new MessengerEventLoadSceneProgress(loadingScreenLocalizedString, 1.0f));

                    Debug.Log($"Loaded map mod '{modHost.CurrentMod.NameInfo.ModName}' (Author: '{modHost.CurrentMod.ModAuthor}', ModToolVersion: '{modHost.CurrentMod.ModToolsVersion}', ModVersion: '{modHost.CurrentMod.NameInfo.ModVersion}', UMod Version: '{modHost.CurrentMod.ModCoreVersion}', ModUnityVersion: '{modHost.CurrentMod.ModUnityVersion}')");
                }
                else
                {
                    Debug.LogError($"Oops, map mod is not loaded for some reason '{modInfo.NameInfo.ModName}' (Author: '{modInfo.ModAuthor}', ModToolVersion: '{modInfo.ModToolsVersion}', ModVersion: '{modInfo.NameInfo.ModVersion}', UMod Version: '{modInfo.ModCoreVersion}', ModUnityVersion: '{modInfo.ModUnityVersion}'). Error information: '{modHost?.LoadResult?.Error.ToString()}'");
                }
            }
            else
            {
                Debug.LogError($"Oops, something went wrong while loading mod '{modInfo.NameInfo.ModName}' (Author: '{modInfo.ModAuthor}', ModToolVersion: '{modInfo.ModToolsVersion}', ModVersion: '{modInfo.NameInfo.ModVersion}', UMod Version: '{modInfo.ModCoreVersion}', ModUnityVersion: '{modInfo.ModUnityVersion}').");
            }
        }

        /// <summary>
        /// Unloads each loaded host whose .mod file changed on disk, then removes the path from
        /// _modPathsToReload whether or not a host matched.
        /// </summary>
        public IEnumerator UnloadModsMarkedAsDirty()
        {
            // Hosts are keyed by their mod URI; hosts without a path cannot match and are left
            // out. Two hosts with the same path would make ToDictionary throw.
            Dictionary<Uri, ModHost> modHostDictionary = ModHost.AllModHosts
                                                                .Where(x => x.CurrentModPath != null)
                                                                .ToDictionary(x => x.CurrentModPath, x => x);
            
            // A copy is iterated because the loop removes entries from the live set.
            List<string> modPathsToReload = _modPathsToReload.ToList();
            foreach (string modFilePath in modPathsToReload)
            {
                if (string.IsNullOrEmpty(modFilePath))
                {
                    continue;
                }

                // The recorded file path is turned into a URI to match the key form; a file with
                // no loaded host is just dropped from the set.
                if (modHostDictionary.TryGetValue(new Uri(modFilePath), out ModHost modHost))
                {
                    Debug.Log($"Unloading mod '{modHost.CurrentMod.NameInfo.ModName}' due to detected changes ('{modFilePath}')");
                    modHost.UnloadMod(true);
                    // One frame per unload spreads the work across frames.
                    yield return null;
                }

                if (_modPathsToReload.Contains(modFilePath))
                {
                    _modPathsToReload.Remove(modFilePath);
                }
            }
        }
        
        /// <summary>
        /// Unloads each loaded host whose .mod file is not directly inside one of _modDirectories,
        /// which drops mods no longer enabled after RefreshModDirectories.
        /// </summary>
        public IEnumerator UnloadModsMarkedAsDisabled()
        {
            var allModHosts = ModHost.AllModHosts.Where(x => x.CurrentModPath != null);
            // Each directory is expanded to its full name so it compares equal with the directory
            // part of the host's mod path.
            var normalizedEnabledDirctories = _modDirectories.Select(x => new DirectoryInfo(x).FullName).ToHashSet();
            foreach (ModHost modHost in allModHosts)
            {
                // Path.GetDirectoryName gives the folder holding the .mod file; only an exact
                // match with an enabled directory keeps the mod.
                string fileDirectoryName = Path.GetDirectoryName(modHost.CurrentModPath.OriginalString);
                if (normalizedEnabledDirctories.Contains(fileDirectoryName))
                {
                    continue;
                }

                Debug.Log($"Unloading mod '{modHost.CurrentMod.NameInfo.ModName}' as it is marked as Disabled ('{modHost.CurrentModPath.AbsolutePath}')");
                modHost.UnloadMod(true);
            }

            yield return null;
        }

        /// <summary>
        /// Try load mods for a given map with Normal ModContentMask. The loaded mods will not be loaded if they have ModContentMask mask for only MapContent (4)
        /// </summary>
        public IEnumerator LoadModsForMap()
        {
            // Both lists are emptied first, so after this call they hold only what the current set
            // of loaded hosts provides.
            _modCharacterDefinitions.Clear();
            _modEntityDefinitions.Clear();

            // With no directories, for example before RefreshModDirectories has run, nothing is
            // loaded and the lists stay empty.
            if (!_modDirectories.Any())
            {
                yield break;
            }

            // Any mod with the MapContent bit set is left out here; map mods load only through
            // LoadAndSetCurrentMapDefinition.
            var foundModLoadingDataList = FindModLoadingData(_modDirectories, ModLoadingDataType.OnlyNormalMods);
            yield return InternalLoadMods(foundModLoadingDataList, modHost =>
            {
                HandleModLoaded(modHost);
            });

            // Scans every loaded host, including a map mod loaded earlier, so its definitions are
            // gathered again after the clear above.
            yield return InitializeModsForMap(ModHost.AllLoadedModHosts);

            DisableUModDebugUILoggers();
        }
        
        /// <summary>
        /// Turns off the MonoBehaviour that implements IModDebugReceiver on each loaded host, if it
        /// has one.
        /// </summary>
        private void DisableUModDebugUILoggers()
        {
            ModHost[] allModHosts = ModHost.AllLoadedModHosts;
            foreach (ModHost modHost in allModHosts)
            {
                MonoBehaviour modDebugBehaviour = modHost.GetComponent<IModDebugReceiver>() as MonoBehaviour;
                if (modDebugBehaviour != null)
                {
                    modDebugBehaviour.enabled = false;
                }
            }
        }

        /// <summary>
        /// Loads mods in two passes: first it resolves paths, skips duplicate names and reports
        /// preparation progress, then it batch-loads the remaining URIs and hands each loaded host
        /// to OnModHostLoaded. Notifications are shown at the counts coded below.
        /// </summary>
        private IEnumerator InternalLoadMods(List<ModLoadingData> foundModLoadingDataList, Action<ModHost> OnModHostLoaded = null)
        {
            int foundTotalModCount = foundModLoadingDataList.Count();
            List<ModLoadingProgressData> modLoadingProgressList = new List<ModLoadingProgressData>();
            
            // From 250 found mods, a notification warns that loading may take a while.
            if (foundTotalModCount >= 250)
            {
                UINotificationManager.Instance.ShowNotification(_thisMightTakeAwhileNotificationHeaderLocalizedString.GetLocalizedString(), _thisMightTakeAwhileNotificationMessageLocalizedString.GetLocalizedString());
            }

            // First pass: i counts every found mod, skipped ones included, so progress jumps past
            // skipped entries.
            for (int i = 0; i < foundTotalModCount; i++)
            {
                var modLoadingInfo = foundModLoadingDataList[i];

                var modPath = modLoadingInfo.ModDirectory.GetModPath(modLoadingInfo.ModInfo.GetModUniqueIdentifier());
                // A mod whose path cannot be resolved is logged and skipped.
                if (modPath == null)
                {
                    Debug.LogError($"Failed to load mod '{modLoadingInfo.ModInfo}': Could not resolve the mod path via ModDirectory");
                }
                else if (modLoadingProgressList.Any(x => x.ModLoadingData.ModInfo.NameInfo.ModName == modLoadingInfo.ModInfo.NameInfo.ModName))
                {
                    Debug.LogWarning($"Skipped loading mod '{modLoadingInfo.ModInfo.NameInfo.ModName}' (Author: '{modLoadingInfo.ModInfo.ModAuthor}', ModToolVersion: '{modLoadingInfo.ModInfo.ModToolsVersion}', ModVersion: '{modLoadingInfo.ModInfo.NameInfo.ModVersion}', UMod Version: '{modLoadingInfo.ModInfo.ModCoreVersion}', ModUnityVersion: '{modLoadingInfo.ModInfo.ModUnityVersion}', ModPath: '{modPath.AbsolutePath}')");
                }
                else
                {
                    // Only the first mod with a given name is queued; later ones with the same
                    // name are skipped with a warning, and the order of _modDirectories decides
                    // which one comes first.
                    modLoadingProgressList.Add(new ModLoadingProgressData
                    {
                        ModLoadingData = modLoadingInfo,
                        ModUri = modPath
                    });

                    // With 4 found mods the preparation progress reads 0.25, 0.5, 0.75 and 1.0.
                    float progressValue = (i + 1) / (float)foundTotalModCount;

                    string loadingScreenLocalizedString = _preparingModLocalizedString.GetLocalizedString(new Dictionary<string, object>
                    {
                        { "mod-name", modLoadingInfo.ModInfo.NameInfo.ModName },
                        { "mod-version", modLoadingInfo.ModInfo.NameInfo.ModVersion },
                        { "current-index", i + 1 },
                        { "total-count", foundTotalModCount },
                    });

                    Messenger.Broadcast(new MessengerEventLoadSceneProgress(loadingScreenLocalizedString, progressValue));
                    Messenger.Broadcast(new MessengerEventModLoadingProgress(loadingScreenLocalizedString, progressValue));

                    yield return null;
                }
            }
            
            // Counts queued mods before the filter below, and is used only as the total shown in
            // the setup text.
            int totalLoadOperationCount = modLoadingProgressList.Count;
            // Mods UMod already reports as loaded under the same name and version are not loaded
            // again, so a repeat call mostly loads nothing new.
            var modUrisToLoad = modLoadingProgressList.Where(x =>
            {
                var assumedLoadedMod = Mod.GetLoadedMod(x.ModLoadingData.ModInfo.NameInfo.ModName, x.ModLoadingData.ModInfo.NameInfo.ModVersion);
                return assumedLoadedMod == null || assumedLoadedMod.IsModLoaded == false;
            }).Select(x => x.ModUri).ToArray();
            var modAsyncOperation = Mod.LoadBatchAsync(modUrisToLoad);

            // Progress is broadcast every frame until the batch operation reports done.
            while (modAsyncOperation.IsDone == false)
            {
                Messenger.Broadcast(new MessengerEventLoadSceneProgress(_loadingModsLocalizedString.GetLocalizedString(), modAsyncOperation.Progress));
                Messenger.Broadcast(new MessengerEventModLoadingProgress(_loadingModsLocalizedString.GetLocalizedString(), modAsyncOperation.Progress));
                yield return null;
            }
            yield return null;

            // Result holds the hosts from this batch only, so mods loaded by an earlier call are
            // not in it.
            var allLoadedHosts = modAsyncOperation.Result;
            int totalLoadedModsCount = allLoadedHosts.Count();
            // With at least 250 found but at most 25 loaded in this batch, most mods were already
            // loaded, and a notification says later loads are faster.
            if (foundTotalModCount >= 250 && totalLoadedModsCount <= 25)
            {
                UINotificationManager.Instance.ShowNotification(_loadingFasterSecondTimeHeaderLocalizedString.GetLocalizedString(), _loadingFasterSecondTimeMessageLocalizedString.GetLocalizedString());
            }

            // From 200 hosts in this batch, a notification shows the count.
            if (totalLoadedModsCount >= 200)
            {
                UINotificationManager.Instance.ShowNotification(_loadingManyModsTakesTimeHeaderLocalizedString.GetLocalizedString(new Dictionary<string, object>
                {
                    {"total-mod-count", totalLoadedModsCount},
                }), _loadingManyModsTakesTimeMessageLocalizedString.GetLocalizedString(new Dictionary<string, object>
                {
                    { "total-mod-count", totalLoadedModsCount },
                }));
            }

            // Second pass: hosts that did not load are passed over silently, without progress text
            // or callback.
            for (int i = 0; i < totalLoadedModsCount; i++)
            {
                float progressValue = (i + 1) / (float)totalLoadedModsCount;
                var modHost = allLoadedHosts[i];

                if (modHost.IsModLoaded)
                {
                    string loadingScreenLocalizedString = _setupModLocalizedString.GetLocalizedString(new Dictionary<string, object>
                    {
                        { "mod-name", modHost.CurrentMod.NameInfo.ModName },
                        { "mod-version", modHost.CurrentMod.NameInfo.ModVersion },
                        { "current-index", i + 1 },
                        { "total-count", totalLoadOperationCount },
                    });

                    Messenger.Broadcast(new MessengerEventLoadSceneProgress(loadingScreenLocalizedString, progressValue));
                    Messenger.Broadcast(new MessengerEventModLoadingProgress(loadingScreenLocalizedString, progressValue));

                    yield return null;

                    // Called one frame after the progress text, so the screen updates before the
                    // patching work starts.
                    OnModHostLoaded?.Invoke(modHost);
                }

                // For 250 or more hosts, two milestone notifications appear; with 300 hosts they
                // fire at i = 150 and i = 270.
                if (totalLoadedModsCount >= 250)
                {
                    if (i == Mathf.RoundToInt(totalLoadedModsCount * 0.5f))
                    {
                        UINotificationManager.Instance.ShowNotification(_halfWayThereNotificationHeaderLocalizedString.GetLocalizedString(), _halfWayThereNotificationMessageLocalizedString.GetLocalizedString());
                    }
                    else if (i == Mathf.RoundToInt(totalLoadedModsCount * 0.9f))
                    {
                        UINotificationManager.Instance.ShowNotification(_almostThereNotificationHeaderLocalizedString.GetLocalizedString(), _almostThereNotificationMessageLocalizedString.GetLocalizedString());
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a queued mod with its resolved URI between the two passes of InternalLoadMods.
        /// </summary>
        private struct ModLoadingProgressData
        {
            public ModLoadingData ModLoadingData { get; set; }
            public Uri ModUri { get; set; }
        }

        /// <summary>
        /// A mod's info together with the ModDirectory that found it; the directory is needed later
        /// to resolve the mod path.
        /// </summary>
        private struct ModLoadingData
        {
            public ModLoadingData(ModDirectory modDirectory, IModInfo modInfo)
            {
                this.ModDirectory = modDirectory;
                this.ModInfo = modInfo;
            }

            public ModDirectory ModDirectory { get; }

            public IModInfo ModInfo { get; }
        }

        /// <summary>
        /// Single-directory convenience overload that forwards to the list version.
        /// </summary>
        private List<ModLoadingData> FindModLoadingData(string modDirectory, ModLoadingDataType type)
        {
            List<string> modDirectories = new List<string>();
            modDirectories.Add(modDirectory);
            return FindModLoadingData(modDirectories, type);
        }

        /// <summary>
        /// Lists mods in each existing directory, filtered by type: All keeps everything,
        /// OnlyMapMods keeps mods with the MapContent bit, OnlyNormalMods keeps the rest. The
        /// result follows the order of the directories.
        /// </summary>
        private List<ModLoadingData> FindModLoadingData(IList<string> modDirectories, ModLoadingDataType type)
        {
            List<ModLoadingData> items = new List<ModLoadingData>();
            foreach (string modDirectory in modDirectories)
            {
                // Missing directories are skipped silently, so a stale entry in the list does no
                // harm.
                if (!Directory.Exists(modDirectory))
                {
                    continue;
                }

                // One ModDirectory is shared by all mods found in that folder.
                ModDirectory commonModDirectory = new ModDirectory(modDirectory, false, false);

                foreach (var modInfo in commonModDirectory.GetMods())
                {
                    if (type == ModLoadingDataType.All)
                    {
                        items.Add(new ModLoadingData(commonModDirectory, modInfo));
                        continue;
                    }

                    // A mod counts as a map mod if its content mask has the MapContent bit at all,
                    // even alongside other content.
                    bool isMapMod = (modInfo.GetModContentMask() & ModContentMask.MapContent) != ModContentMask.None;
                    if ((type == ModLoadingDataType.OnlyMapMods && isMapMod) || (type == ModLoadingDataType.OnlyNormalMods && isMapMod == false))
                    {
                        items.Add(new ModLoadingData(commonModDirectory, modInfo));
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Scans every asset of each host and records inventory entities, character definitions and
        /// startup prefabs in the shared collections, with progress before each host.
        /// </summary>
        private IEnumerator InitializeModsForMap(ModHost[] modHosts)
        {
            int totalCount = modHosts.Count();
            for (int i = 0; i < totalCount; i++)
            {
                float progressValue = (i + 1) / (float)totalCount;
                var modHost = modHosts[i];

                string loadingScreenLocalizedString = _initializingModLocalizedString.GetLocalizedString(new Dictionary<string, object>
                {
                    { "mod-version", modHost.CurrentIdentity.ModVersion },
                    { "mod-name", modHost.CurrentIdentity.ModName },
                    { "current-index", i + 1 },
                    { "max-index", totalCount },
                });

                Messenger.Broadcast(new MessengerEventLoadSceneProgress(loadingScreenLocalizedString, progressValue));
                yield return null;

                // An exception in one mod's assets is logged and the loop goes on to the next
                // host; items already added from that mod stay.
                try
                {
                    foreach (var modAsset in modHost.Assets.FindAll())
                    {
                        if (modAsset.AssetObject is BaseInventoryEntityDefinition inventoryItem)
                        {
                            _modEntityDefinitions.Add(inventoryItem);
                        }

                        // Character Ids must be unique across mods: the first one added wins and
                        // the rest are logged.
                        if (modAsset.AssetObject is CharacterDefinition characterDefinition)
                        {
                            if (!_modCharacterDefinitions.TryAdd(characterDefinition.Id, characterDefinition))
                            {
                                Debug.LogWarning($"Unable to add Mod CharacterDefinition '{characterDefinition.Id}' to ModCharacterDefinition list as id already exists");
                            }
                        }

                        // Startup prefabs without a PrefabGameObject are logged and left out, so
                        // InstansiateModStartupPrefabs never sees a null prefab.
                        if (modAsset.AssetObject is StartupPrefabDefinition startupPrefabDefinition)
                        {
                            if (startupPrefabDefinition.PrefabGameObject != null)
                            {
                                _startupPrefabDefinitionItemsToInstansiate.Add(new StartupPrefabDefinitionItem() { Definition = startupPrefabDefinition, OwnerModInfo = modHost.CurrentMod });
                            }
                            else
                            {
                                Debug.LogWarning($"PrefabGameObject on StartupPrefabDefinition was null on '{startupPrefabDefinition.name}' in mod '{modHost?.CurrentMod?.NameInfo.ModName}' so nothing will be instansiated");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Failed initializing mod '{modHost.CurrentIdentity.ModName}': {ex}", modHost);
                }

                // A second yield per host spreads the work; each host costs at least two frames.
                yield return null;
            }
        }

        /// <summary>
        /// Registers the current map's NetworkObject prefabs with the NetworkManager so Netcode
        /// knows them before they are spawned. Null entries, prefabs without a NetworkObject and
        /// prefabs already registered are skipped; the token cancels the single yield.
        /// </summary>
        public async UniTask PopulateNetworkPrefabsWithCurrentMapDefinitionDefinedNetworkPrefabs(CancellationToken token)
        {
            if (Instance.CurrentMapDefinition != null && Instance.CurrentMapDefinition.NetworkObjectPrefabs.Any())
            {
                Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Populating {Instance.CurrentMapDefinition.NetworkObjectPrefabs.Count} map network prefabs...", 0.5f));
                await UniTask.Yield(token);

                foreach (GameObject networkObjectPrefab in Instance.CurrentMapDefinition.NetworkObjectPrefabs)
                {
                    if (networkObjectPrefab == null)
                    {
                        continue;
                    }

                    NetworkObject networkObject = networkObjectPrefab.GetComponent<NetworkObject>();
                    if (networkObject != null)
                    {
                        if (NetworkManager.Singleton.NetworkConfig.Prefabs.Contains(networkObject.gameObject) == false)
                        {
                            NetworkManager.Singleton.AddNetworkPrefab(networkObject.gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers startup prefabs that carry a NetworkObject with the NetworkManager; must run
        /// before InstansiateModStartupPrefabs empties the set. Already registered prefabs are
        /// skipped, so calling it again is harmless.
        /// </summary>
        public async UniTask PopulateNetworkPrefabsWithStartupPrefabs(CancellationToken token)
        {
            if (_startupPrefabDefinitionItemsToInstansiate != null)
            {
                if (_startupPrefabDefinitionItemsToInstansiate.Any())
                {
                    Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Populating {_startupPrefabDefinitionItemsToInstansiate.Count} StartupPrefab network prefabs...", 0.3f));
                    await UniTask.Yield(token);

                    foreach (StartupPrefabDefinitionItem startupPrefabDefinitionItem in _startupPrefabDefinitionItemsToInstansiate)
                    {
                        // OrNull treats a destroyed Unity object as null, so prefabs from unloaded
                        // bundles are skipped.
                        if (startupPrefabDefinitionItem.Definition != null && startupPrefabDefinitionItem.Definition.PrefabGameObject.OrNull() != null)
                        {
                            NetworkObject networkObject = startupPrefabDefinitionItem.Definition.PrefabGameObject.GetComponent<NetworkObject>();
                            if (networkObject != null)
                            {
                                if (NetworkManager.Singleton.NetworkConfig.Prefabs.Contains(networkObject.gameObject) == false)
                                {
                                    NetworkManager.Singleton.AddNetworkPrefab(networkObject.gameObject);
                                    Debug.Log($"Added StartupPrefab '{networkObject.gameObject.name}' ({networkObject.PrefabIdHash}) to NetworkManager prefabs");
                                }
                            }
                        }
                    }

                    // The closing update at 0.9 with a yield lets the loading screen render before
                    // the caller continues.
                    Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Populating {_startupPrefabDefinitionItemsToInstansiate.Count} StartupPrefab network prefabs...", 0.9f));
                    await UniTask.Yield(token);
                }
            }
        }

        private void HandleModLoaded(ModHost modHost)
        {
            HandleModLoadedClientAndHost(modHost);
        }

        /// <summary>
        /// Patches one freshly loaded mod on every peer: network setup, particle tweaks, mixer
        /// routing, material replacement, sound groups and the mod's static initializers. A
        /// temporary sound-group creator collects the mod's sounds and is destroyed at the end,
        /// even when an exception stops the work.
        /// </summary>
        private void HandleModLoadedClientAndHost(ModHost modHost)
        {
            DynamicSoundGroupCreator dsgCreator = Object.Instantiate(_dynamicSoundGroupCreatorReferenceForInstancing, gameObject.transform);
            dsgCreator.gameObject.name = $"DynamicSoundGroupCreator - {modHost.name}";
            // Groups are not created on Awake, so they are built only by the explicit CreateItems
            // call once every sound definition has been added.
            dsgCreator.createOnAwake = false;
            dsgCreator.removeGroupsOnSceneChange = false;
            dsgCreator.groupBuses = MasterAudio.GroupBuses;

            try
            {
                foreach (IModAsset modAsset in modHost.Assets.FindAll())
                {
                    // Prefabs that are null or destroyed are skipped before any network or
                    // particle changes.
                    if (modAsset.AssetObject is BaseInventoryEntityDefinition inventoryItem && inventoryItem.PrefabGameObject.OrNull() != null)
                    {
                        TrySetupNetworkObjectOnPrefabs(modHost, inventoryItem);
                        EnableExternalForcesModuleOnAllParticleSystems(inventoryItem.PrefabGameObject);
                    }

                    // Every GameObject asset, not only entity prefabs, gets mixer routing and
                    // material handling.
                    if (modAsset.AssetObject is GameObject assetGameObject)
                    {
                        AssignAllAudioSourcesToAudioMixer(assetGameObject);
                        TryEnableGPUInstancingAndReplaceMaterials(assetGameObject);
                    }

                    if (modAsset.AssetObject is GameSoundDefinition soundDefinition)
                    {
                        MasterAudioManager.Instance.TrySetupDynamicSoundGroup(soundDefinition, dsgCreator);
                    }
                }

                // Static methods in the mod's assemblies marked with RuntimeInitializeOnLoadMethod
                // are run here by reflection, each time the mod is handled.
                foreach (var assembly in modHost.ScriptDomain.Assemblies)
                {
                    InvokeAllRuntimeInitializeOnLoadMethods(assembly.RawAssembly);
                }

                // Existing sounds held by this creator are removed first so CreateItems does not
                // add duplicates.
                MasterAudioManager.Instance.TryDeleteExistingSounds(dsgCreator);
                dsgCreator.CreateItems();
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed handling mod '{modHost.CurrentIdentity.ModName}': {ex}", modHost);
            }
            finally
            {
                // The creator is always destroyed; the sound groups it created are not removed,
                // because removeGroupsOnSceneChange is false.
                Object.Destroy(dsgCreator.gameObject);
            }
        }

        /// <summary>
        /// Gives old entity prefabs network components if they lack them, then sets the prefab's
        /// NetworkObject hash from the item Id so all peers that load the same item agree on it.
        /// </summary>
        private void TrySetupNetworkObjectOnPrefabs(ModHost modHost, BaseInventoryEntityDefinition inventoryItem)
        {
            if (inventoryItem.PrefabGameObject.GetComponent<NetworkObject>() == null)
            {
                // Compares the mod tools version with 2023.1.6 as a Version when it parses, so
                // "2023.1.10" counts as newer; otherwise it falls back to ordinal string order,
                // where "2023.1.6-beta" counts as newer and a null version as older.
                if (Version.TryParse(modHost.CurrentMod.ModToolsVersion, out Version modToolsVersion) ? modToolsVersion <= new Version(2023, 1, 6) : string.CompareOrdinal(modHost.CurrentMod.ModToolsVersion, "2023.1.6") <= 0)
                {
                    // Scale is not synced; position and rotation go through the
                    // client-authoritative transform, with a NetworkRigidbody for physics.
                    var nt = inventoryItem.PrefabGameObject.AddComponent<ClientNetworkTransform>();
                    nt.SyncScaleX = false;
                    nt.SyncScaleY = false;
                    nt.SyncScaleZ = false;
                    inventoryItem.PrefabGameObject.AddComponent<NetworkRigidbody>();
                    inventoryItem.PrefabGameObject.AddComponent<NetworkObject>();
                }
            }

            // Applies to every prefab that has a NetworkObject, added above or built in.
            NetworkObject objNet = inventoryItem.PrefabGameObject.GetComponent<NetworkObject>();
            if (objNet != null)
            {
                // GlobalObjectIdHash is private, so it is written through reflection; if the field
                // is not found the prefab keeps its own hash.
                FieldInfo globalObjectIdHash_Field = typeof(NetworkObject).GetField("GlobalObjectIdHash", BindingFlags.Instance | BindingFlags.NonPublic);
                if (globalObjectIdHash_Field != null)
                {
                    globalObjectIdHash_Field.SetValue(objNet, GenerateHash(inventoryItem.Id));
                }
            }
        }

        /// <summary>
        /// Turns a string into a uint from the first four bytes of its MD5 digest, read in the
        /// machine's byte order. The same input always gives the same value on machines with the
        /// same byte order.
        /// </summary>
        private uint GenerateHash(string input)
        {
            using MD5 md5 = MD5.Create();
            byte[] hashBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashResult = md5.ComputeHash(hashBytes);
            return BitConverter.ToUInt32(hashResult, 0);
        }

        /// <summary>
        /// Turns on external forces for every particle system in the prefab, inactive ones
        /// included, and turns off particle shadows.
        /// </summary>
        private void EnableExternalForcesModuleOnAllParticleSystems(GameObject assetGameObject)
        {
            foreach (ParticleSystem particleSystem in assetGameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Particle system modules are views onto the native system, so setting their
                // properties takes effect without assigning the struct back.
                var externalForces = particleSystem.externalForces;
                externalForces.enabled = true;
                // Random float between 0.5 and 1 inclusive, chosen once per particle system each
                // time a mod is handled.
                externalForces.multiplier = UnityEngine.Random.Range(0.5f, 1f);
                externalForces.influenceMask = LayerMask.GetMask("Default");

                var main = particleSystem.main;
                // Automatic culling lets Unity decide whether off-screen systems keep simulating.
                main.cullingMode = ParticleSystemCullingMode.Automatic;
            }

            foreach (ParticleSystemRenderer particleSystemRenderer in assetGameObject.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                particleSystemRenderer.receiveShadows = false;
                particleSystemRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        /// <summary>
        /// Swaps mod materials for project materials of the same name and turns on GPU instancing
        /// for every material on every renderer, inactive ones included.
        /// </summary>
        private void TryEnableGPUInstancingAndReplaceMaterials(GameObject assetGameObject)
        {
            foreach (Renderer renderer in assetGameObject.GetComponentsInChildren<Renderer>(true))
            {
                // A new array is built and assigned at the end, since sharedMaterials hands back a
                // copy and editing it alone would not change the renderer.
                List<Material> updatedSharedMaterials = new List<Material>();
                for (int sharedMaterialIndex = 0; sharedMaterialIndex < renderer.sharedMaterials.Length; sharedMaterialIndex++)
                {
                    Material assetBundleMaterial = renderer.sharedMaterials[sharedMaterialIndex];
                    // Empty slots stay null so each material stays at the index of its submesh.
                    if (assetBundleMaterial == null)
                    {
                        updatedSharedMaterials.Add(null);
                        continue;
                    }

                    // Matching is by material name only, so any mod material named like a
                    // replacement is swapped.
                    if (_modToolMaterialsToReplaceAsDictionary.TryGetValue(assetBundleMaterial.name, out Material updatedMaterial))
                    {
                        assetBundleMaterial = updatedMaterial;
                    }

                    // Instancing is turned on even for replacement materials, which changes the
                    // shared project asset.
                    if (assetBundleMaterial?.enableInstancing == false)
                    {
                        assetBundleMaterial.enableInstancing = true;
                    }

                    updatedSharedMaterials.Add(assetBundleMaterial);
                }

                renderer.sharedMaterials = updatedSharedMaterials.ToArray();
            }
        }

        /// <summary>
        /// Calls each static method, public or not, that has RuntimeInitializeOnLoadMethodAttribute
        /// and no parameters; methods with parameters are skipped. An exception in one method is
        /// logged and the rest still run.
        /// </summary>
        private void InvokeAllRuntimeInitializeOnLoadMethods(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null
                        && method.GetParameters().Length == 0)
                    {
                        try
                        {
                            method.Invoke(null, null);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Failed to invoke {type.FullName}.{method.Name}: {e}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroyed or null GameObjects are ignored; otherwise every AudioSource in the hierarchy,
        /// inactive ones included, is passed on.
        /// </summary>
        private void AssignAllAudioSourcesToAudioMixer(GameObject assetGameObject)
        {
            if (assetGameObject.OrNull() == null)
            {
                return;
            }

            AssignAllAudioSourcesToAudioMixer(assetGameObject.GetComponentsInChildren<AudioSource>(true));
        }

        /// <summary>
        /// Scene-wide version covering every loaded AudioSource, including inactive ones, in no
        /// particular order.
        /// </summary>
        public void FindAndAssignAllAudioSourcesInHierarchyToAudioMixer()
        {
            AssignAllAudioSourcesToAudioMixer(FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None));
        }

        /// <summary>
        /// Only sources with no output group are routed to _fireworksAudioMixerGroup; sources
        /// already assigned keep their group.
        /// </summary>
        private void AssignAllAudioSourcesToAudioMixer(AudioSource[] audioSources)
        {
            foreach (AudioSource audioSource in audioSources)
            {
                if (audioSource.outputAudioMixerGroup == null)
                {
                    audioSource.outputAudioMixerGroup = _fireworksAudioMixerGroup;
                }
            }
        }

        /// <summary>
        /// Returns the first map whose identifier matches, or null if none does; the order of
        /// MapDataItems decides which entry wins on a clash.
        /// </summary>
        public MapData TryGetMapData(string mapIdentifier)
        {
            return MapDataItems.FirstOrDefault(x => x.GetMapIdentifier() == mapIdentifier);
        }

        /// <summary>
        /// Filter used by FindModLoadingData to choose map mods, normal mods or both.
        /// </summary>
        private enum ModLoadingDataType
        {
            All = 0,
            OnlyMapMods = 1,
            OnlyNormalMods = 2,
        }
    }
}
