using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using UnityEngine;
using UnityEngine.SceneManagement;

using UMod.Building;
using UMod.AssetSharing;
using UMod.Debugging;
using UMod.Scripting;
using UMod.Settings;
using UMod.Shared;
using UMod.Shared.AssetSharing;
using UMod.Shared.Resources;
using UMod.Streaming;
using UMod.Utility;

namespace UMod
{

	public sealed class ModHost : MonoBehaviour, IModHost, IModAsyncHandler
	{
		// Singleton container gameobject
		private static readonly string defaultHostName = "ModHost";
		private static readonly List<ModHost> allHosts = new List<ModHost>();

		/// Inspector variables ///
		[SerializeField, HideInInspector]
		internal bool editorInfoExpanded = false;

		// Called when the mod is about to be unloaded
		public event Action OnModWillUnload;

		// Called when the mod has been unloaded
		public event Action OnModUnloaded;

		// We cache mod hosts that were loaded as references because they cannot be activated
		internal bool isLoadedAsReferenceHost = false;

		/// Service variables ///
		private List<ModHost> hostDependencies = new List<ModHost>();
		private ScriptDomain scriptDomain = null;
		private ModContext context = null;

		private bool canBeReclaimed = true;
		private bool isLoaded = false;
		private bool isLoading = false;
		private bool isActivated = false;
		private bool isDestroying = false;
		private bool isDownloading = false;

		/// Load Process Variables ///
		private ModLoadResult loadResult = ModLoadResult.defaultError;
		private ModArchive loadedArchive = null; // Calls dispose when the load process has completed

		// Mod resources                        
		private ModInfoResource infoResource = null;
		private ModBundleResource sharedAssetsResource = null;
		private ModBundleResource sceneAssetsResource = null;
		private ModAssemblyInfoResource assemblyInfoResource = null;
		private ModGameAssetReferenceResource gameAssetReferenceResource = null;
		private HashSet<ModGameAssetLoadRequest> aliveGameAssets = null;

		private Stopwatch loadTimer = new Stopwatch();
		private DownloadSpeed downloadSpeed = DownloadSpeed.zero;

		/// <summary>
		/// Has the loaded mod been activated
		/// </summary>
		public bool IsModActivated { get { return isActivated; } }

		/// <summary>
		/// Can this host be reused for another mod once it is free
		/// </summary>
		public bool CanBeReclaimed
		{
			get { return canBeReclaimed; }
			set { canBeReclaimed = value; }
		}

		public bool HasScenes { get { return CurrentMod.GetModContentMask().HasFlag(ModContentMask.Scenes); } }

		public bool HasAssets { get { return CurrentMod.GetModContentMask().HasFlag(ModContentMask.Assets); } }

		public bool HasScripts { get { return CurrentMod.GetModContentMask().HasFlag(ModContentMask.Scripts); } }

		public bool HasDependencies { get { return CurrentMod.ReferenceInfo.Length != 0; } }

		/// <summary>
		/// The path of the loaded mod, or null if no mod is loaded
		/// </summary>
		public Uri CurrentModPath
		{
			get
			{
				if (!isLoaded)
					return null;

				return context.Path;
			}
		}

		public IModInfo CurrentMod
		{
			get
			{
				if (!isLoaded)
					throw new ModNotLoadedException();

				return infoResource;
			}
		}

		public IModInfo[] ReferencedMods
		{
			get
			{
				IModInfo[] mods = new IModInfo[hostDependencies.Count];

				for (int i = 0; i < hostDependencies.Count; i++)
					mods[i] = hostDependencies[i].CurrentMod;

				return mods;
			}
		}

		public ModHost[] HostDependencies { get { return hostDependencies.ToArray(); } }

		public ModIdentity CurrentIdentity
		{
			get
			{
				if (!isLoaded)
					throw new ModNotLoadedException();

				return context.Identity;
			}
		}

		public IModAssets Assets
		{
			get
			{
				if (!isLoaded)
					throw new ModNotLoadedException();
				if (!isActivated)
					throw new ModNotActivatedException();

				return context.Assets;
			}
		}

		public IModAssets SharedAssets
		{
			get
			{
				if (!isLoaded)
					throw new ModNotLoadedException();
				if (!isActivated)
					throw new ModNotActivatedException();

				return context.SharedAssets;
			}
		}

		public IModScenes Scenes
		{
			get
			{
				if (!isLoaded)
					throw new ModNotLoadedException();
				if (!isActivated)
					throw new ModNotActivatedException();

				return context.Scenes;
			}
		}

		public IModScenes SharedScenes
		{
			get
			{
				if (!isLoaded)
					throw new ModNotLoadedException();
				if (!isActivated)
					throw new ModNotActivatedException();

				return context.SharedScenes;
			}
		}

		public ModDebugHandler DebugHandler
		{
			get
			{
				if (!isLoaded)
					throw new ModNotLoadedException();
				if (!isActivated)
					throw new ModNotActivatedException();

				return context.Debug;
			}
		}

		public ScriptDomain ScriptDomain
		{
			get
			{
				if (!isLoaded)
					throw new ModNotLoadedException();
				if (!isActivated)
					throw new ModNotActivatedException();

				return scriptDomain;
			}
		}

		internal ModContext Context { get { return context; } }

		public static ModHost[] AllModHosts { get { return allHosts.ToArray(); } }

		public static ModHost[] AllLoadedModHosts
		{
			get
			{
				List<ModHost> loadedHosts = new List<ModHost>(allHosts.Count);

				foreach (ModHost host in allHosts)
					if (host.isLoaded)
						loadedHosts.Add(host);

				return loadedHosts.ToArray();
			}
		}

		// Registers this host and keeps it alive across scene loads
		void Awake()
		{
			DontDestroyOnLoad(gameObject);
			allHosts.Add(this);
		}

		// Called when the game object is about to destroy itself
		void OnDestroy()
		{
			isDestroying = true;
			UnloadMod(false);

			if (allHosts.Contains(this))
				allHosts.Remove(this);
		}

		void OnApplicationQuit()
		{
			Mod.logger.Dispose();
		}

		/// <summary>
		/// Destroys all game objects in the running mod
		/// This function will destroy game objects marked as 'ModObjectIdentity'
		/// </summary>
		public void DestroyModObjects()
		{
			if (!IsModLoaded)
				return;

			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				DestroyModObjectsInScene(scene, context.Identity);
			}
		}

		internal static void DestroyModObjectsInScene(Scene scene, ModIdentity identity = null)
		{
			if (!ModScriptableAsset<UModSettings>.Active.CleanupModObjects)
				return;

			GameObject[] roots = scene.GetRootGameObjects();

			foreach (GameObject currentRoot in roots)
			{

				foreach (ModObjectIdentity childIdentity in currentRoot.GetComponentsInChildren<ModObjectIdentity>(true))
				{

					if (identity != null)
					{

						// Child isn't from the expected mod
						if (childIdentity.ModIdentity != identity)
							continue;
					}

					// Release any game asset links
					var allGameAssetLinks = childIdentity.GetComponents<UMod.Shared.AssetSharing.GameAssetLink>();
					foreach (var link in allGameAssetLinks)
						link.ReleaseAssetRequest();

					Destroy(childIdentity.gameObject);
				}

			}

		}

		/// <summary>
		/// Unloads the active mod assets
		/// This is a destructive operation!
		/// </summary>
		public void UnloadMod()
		{
			UnloadMod(true);
		}
		public void UnloadMod(bool destroyHost)
		{
			if (!IsModLoaded && !IsModLoading)
				return;

			// Issue mod unload event
			ModEvent.Invoke(OnModWillUnload);

			// Save persistent data
			string persistentPath = Path.Combine(Mod.PersistentDataDirectory.FullName, ModFiles.GetPersistentDataFileForMod(infoResource.NameInfo.ModName));
			context.PersistentData.SerializeFile(persistentPath);

			// Cleanup mod objects before actually unloading
			if (ModScriptableAsset<UModSettings>.Active.CleanupModObjects)
				DestroyModObjects();

			// Cleanup script domain
			ScriptMasterDomain.DestroyDomain(context.Identity);

			// Cleanup asset resources
			if (sharedAssetsResource != null)
				sharedAssetsResource.Dispose();

			if (sceneAssetsResource != null)
				sceneAssetsResource.Dispose();

			foreach (var d in hostDependencies)
				d.OnModWillUnload -= OnModDependencyWillUnload;

			// Reset instance data
			if (!destroyHost)
			{
				if (!isDestroying)
				{
					// Destroy any game objects we are hosting (Script Views, or leftovers)
					foreach (Transform child in gameObject.transform)
						Destroy(child.gameObject);
				}

				context.Dispose();
				// Reset the game object state of this host so it can be reclaimed later
				ResetHost();
				gameObject.name = defaultHostName;
			}
			else
			{

				// Destroy this host and all its child objects
				if (!isDestroying)
				{
					context.Dispose();
					Destroy(gameObject);
				}


			}

			if (aliveGameAssets != null)
			{
				foreach (var gameAssetLoadRequest in aliveGameAssets)
				{
					gameAssetLoadRequest.Dispose();
				}
				aliveGameAssets.Clear();
			}

			isLoaded = false;
			isActivated = false;

			ModBehaviour.InvokeModUnloadEvent(this);
			ModEvent.Invoke(OnModUnloaded);
		}

		public void Activate()
		{

			if (isActivated)
			{
				Log.Warning(this, "The mod has already been activated");
				return;
			}

			GameMasterDomain.Initialize();
			var debugger = gameObject.AddComponent<ModDebugUILogger>();

			context.CreateDebugHandler(infoResource.NameInfo);

			// Mod is now loaded
			context.Debug.AddReceiver(Mod.logger);
			context.Debug.LogMessage("Mod loaded. Starting activation process");

			context.Debug.AddReceiver(debugger);

			context.InitializeAssets(hostDependencies, sharedAssetsResource);
			context.InitializeScenes(hostDependencies, sceneAssetsResource);

			// Handle Scene Loading
			if (HasScenes)
			{

				if (!isLoadedAsReferenceHost)
				{
					if (ModScriptableAsset<UModSettings>.Active.AutoLoadModScenes)
					{

						if (context.Scenes.DefaultScene != null)
							context.Scenes.DefaultScene.Load();
					}
				}
			}

			// Load persistent data for this mod
			string persistenPath = Path.Combine(Mod.PersistentDataDirectory.FullName, ModFiles.GetPersistentDataFileForMod(infoResource.NameInfo.ModName));

			if (File.Exists(persistenPath))
				context.PersistentData.DeserializeFile(persistenPath);

			// Initialize Scripting
			InitializeScripting();

			ModBehaviour.InvokeModLoadEvent(this);

			isActivated = true;
		}


		/// <summary>
		/// Creates a new script domain and loads all mod assemblies
		/// </summary>
		private void InitializeScripting()
		{

			scriptDomain = ScriptMasterDomain.CreateDomain(context);

			// If the mod does not have scripts just skip this step entirely
			if (!HasScripts)
			{
				Log.Message(this, "Skipping script domain initialization, The mod does not contain any script content");
				return;
			}

			Log.Message(this, "Initiaizing script domain for mod");

			if (assemblyInfoResource == null)
			{
				Log.Error(this, "The mod data references one or more assemblies that could not be found in the assembly table. Some mod scripts may be unavailable!");
				return;
			}

			foreach (ModAssemblyEntry entry in assemblyInfoResource.Assemblies)
			{

				Log.Message(this, "Loading mod assembly '", entry.AssemblyName, "'");

				if (entry.AssemblyImage == null)
				{
					Log.Error(this, "The mod references managed assembly '", entry.AssemblyName, "' which does not exist within the context of the mod");
					continue;
				}

				ScriptAssembly assembly;
				bool status = false;

				if (!entry.HasDebugSymbols)
				{
					status = scriptDomain.TryLoadAndActivateAssembly(entry.AssemblyImage, out assembly);

				}
				else
				{
					status = scriptDomain.TryLoadAndActivateAssemblyWithSymbols(entry.AssemblyImage, entry.AssemblySymbolsImage, out assembly);
				}

				if (!status)
				{
					Log.Error(this, "Failed to load and activate mod assembly '", entry.AssemblyName, "'");
					continue;
				}

			}
		}

		/// <summary>
		/// Called when one or more of this hosts dependencies are unloaded
		/// </summary>
		private void OnModDependencyWillUnload()
		{
			Log.Warning(this, "Mod '", CurrentMod.NameInfo.ModName, "' will be unloaded because one or more of its dependencies are about to be destroyed");
			UnloadMod(false);
		}

		Coroutine IModAsyncHandler.RunAsync(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}


		/// <summary>
		/// Gets a ModHost and resets it if one is available, 
		/// otherwise it allocates a new object
		/// </summary>
		/// <returns>A new or reclaimed ModHost</returns>
		public static ModHost CreateNewHost()
		{
			// Grab an eligible mod host
			foreach (var modHost in allHosts)
			{
				// Ignore mods that are in use
				if (modHost.IsModLoaded || modHost.IsModLoading)
					continue;

				// Host not available for reclaim
				if (!modHost.CanBeReclaimed)
					continue;

				return modHost;
			}

			// Create an new mod host
			GameObject hostObject = new GameObject(defaultHostName);
			return hostObject.AddComponent<ModHost>();
		}

		/// <summary>
		/// Checks if the mod at the given path is already loaded by a mod host
		/// </summary>
		/// <param name="path">A Uri pointing to a valid mod file</param>
		/// <returns></returns>
		public static bool IsModInUse(Uri path)
		{
			if (path == null)
				return false;

			foreach (var loadedHost in allHosts)
			{

				// Ignore hosts without a mod
				if (!loadedHost.IsModLoaded)
					continue;

				if (path.Equals(loadedHost.CurrentModPath))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Resets the host to its default state, which allows it to be reclaimed later
		/// </summary>
		private void ResetHost()
		{
			hostDependencies.Clear();

			loadResult = ModLoadResult.defaultError;
			loadTimer = new Stopwatch();
			downloadSpeed = DownloadSpeed.zero;

			scriptDomain = null;

			context = null;

			sharedAssetsResource?.Dispose();
			sceneAssetsResource?.Dispose();
			sharedAssetsResource = null;
			sceneAssetsResource = null;

			isLoaded = false;
			isLoading = false;
			isActivated = false;
		}

		public ModLoadResult LoadResult { get { return loadResult; } }

		public DownloadSpeed DownloadSpeed { get { return downloadSpeed; } }

		/// <summary>
		/// Has a mod been loaded into this mod host
		/// This only means that the binary contents has been loaded and nothing else
		/// </summary>
		public bool IsModLoaded { get { return isLoaded; } }

		/// <summary>
		/// Is a mod currently loading
		/// </summary>
		public bool IsModLoading { get { return isLoading; } }

		/// <summary>
		/// Is the mod currently downloading
		/// </summary>
		public bool IsModDownloading { get { return isDownloading; } }


		/// <summary>
		/// Attempts to load a mod file
		/// </summary>
		/// <param name="path">The path to the mod file</param>
		/// <param name="activate">Should the mod be immediately activated</param>
		internal void Load(Uri path, bool activate)
		{
			loadTimer.Reset();
			loadTimer.Start();
			loadResult = ModLoadResult.defaultError;

			ModLoadError error = LoadCommon(path);

			if (error != ModLoadError.NoError)
			{
				UnityEngine.Debug.LogError(error);
				return;
			}

			context = new ModContext(this, path);

			// Start mod load
			StreamingClient client = new StreamingClient(path);
			Stream archiveStream = client.OpenRead();

			if (archiveStream == null)
			{
				error = client.IsRemoteStream ?
					ModLoadError.RemoteStreamingFailed : ModLoadError.ModNotFound;

				Log.Error(this, "Failed to open mod archive for reading");
			}
			else
			{
				loadedArchive = new ModArchive(archiveStream);
			}

			using (loadedArchive)
			{
				ModBundleResource.bundleMemoryBudget = ModScriptableAsset<UModSettings>.Active.MemoryBudgetBytes;

				// Load the required mod info resource
				if (error == ModLoadError.NoError)
				{
					infoResource = loadedArchive.GetArchiveResource<ModInfoResource>(ModArchive.ModArchiveEntry.ModInfo);

					// Info section missing, this should never happen
					if (infoResource == null)
					{
						Log.Error(this, "The target mod is invalid and cannot be loaded");
						error = ModLoadError.InvalidMod;
					}
					else
					{
						if (infoResource.LoadException != null && ModArchive.IsArchiveException(infoResource.LoadException))
						{
							Log.Error(this, "The mod at '", path, "' is corrupted and cannot be loaded");
							error = ModLoadError.InvalidMod;

						}
						else if (infoResource.LoadException != null)
						{

							Log.Error(this, "The mod at '", path, "' triggered a load exception: ", infoResource.LoadException);
							error = ModLoadError.UnknownError;

						}
						else
						{

							// Determine if the mod is allowed to load if its built against an older version of uMod
							if (!ModVersion.Parse(infoResource.ModCoreVersion).IsSameVersionOrLower(new UModVersion()))
							{
								Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' was created with a newer mod tools version and cannot be loaded");
								error = ModLoadError.UModVersionIncompatibility;
							}


							// Determine if the mod can be loaded against this version of the game's unity version
							if (!ModScriptableAsset<UModSettings>.Active.AllowModsCreatedByOlderUnityVersions)
							{
								if (Application.unityVersion != infoResource.ModUnityVersion)
								{
									Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' cannot be loaded because it was built with a different Unity version");
									error = ModLoadError.UnityVersionIncompatibility;
								}

							}
							else
							{

								try
								{

									UnityVersion gameVersion = UnityVersion.Parse(Application.unityVersion);
									UnityVersion modVersion = UnityVersion.Parse(infoResource.ModUnityVersion);
									// Check if game version is newer than the mod's unity version
									if (!modVersion.IsSameVersionOrLower(gameVersion))
									{
										Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' cannot be loaded because it was build with a newer Unity version. Consider rebuilding the mod with Unity version '", Application.unityVersion, "' or older");
										error = ModLoadError.UnityVersionIncompatibility;
									}


								}
								catch
								{
									// Unity version could not be determined, mod may fail loading
									Log.Warning(this, "'Allow Mods Created By Older Unity Versions' is enabled however the unity versions cannot be determined at this time. uMod will allow the mod to load however its possible that the mod was created with a newer Unity version that may cause errors upon loading");
								}
							}

						}



					}
				}

				// Check if the mod can be loaded against the current game's uMod lock file
				if (error == ModLoadError.NoError)
				{
					if (infoResource.LockInfo != null && !UModDev.skipGameLockingChecks)
					{
						ModLockAsset lockAsset = ModScriptableAsset<ModLockAsset>.LoadResources();
						if (lockAsset == null)
						{
							// This mod is game locked but there is no lock asset in the game
							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is game locked but this game does not have a mod lock asset");
							error = ModLoadError.UModGameIncompatibility;
						}
						else if (!infoResource.LockInfo.IsLockedTo(lockAsset.LockInfo))
						{
							// The mod lock on this game prevents the input mod from loading
							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is not loadable by this game");
							error = ModLoadError.UModGameIncompatibility;
						}
					}
				}

				// Load dependencies
				if (error == ModLoadError.NoError)
				{
					ModHost[] deps = LoadDependencies(infoResource);
					if (deps.Length != infoResource.ReferenceInfo.Length)
						error = ModLoadError.MissingReferences;

					for (int i = 0; i < deps.Length; i++)
					{

						if (!deps[i].IsModLoaded)
						{
							error = ModLoadError.MissingReferences;
							Log.Error(this, "Failed to load dependency: ", infoResource.ReferenceInfo[i].ModName, " (", infoResource.ReferenceInfo[i].ModVersion, ")");
						}

						hostDependencies.Add(deps[i]);
						// Hook into the unload so we can receive a callback when the mod is going to be unloaded
						deps[i].OnModWillUnload += OnModDependencyWillUnload;
					}


				}


				// Assets are missing, this should never happen
				if (error == ModLoadError.NoError && infoResource.GetModContentMask().HasFlag(ModContentMask.Assets))
				{
					sharedAssetsResource = loadedArchive.GetArchiveResource<ModBundleResource>(ModArchive.ModArchiveEntry.SharedAssets);
					if (sharedAssetsResource == null)
					{
						Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is missing required resources and cannot be loaded");
						error = ModLoadError.MissingResources;

					}
					else
					{
						if (sharedAssetsResource.LoadException != null && ModArchive.IsArchiveException(sharedAssetsResource.LoadException))
						{
							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is corrupted and cannot be loaded");
							error = ModLoadError.InvalidMod;

						}
						else if (sharedAssetsResource.LoadException != null)
						{

							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' triggered a load exception: ", sharedAssetsResource.LoadException);
							error = ModLoadError.UnknownError;

						}
						else
						{
							sharedAssetsResource.Meta = loadedArchive.GetArchiveResource<ModBundleMetaResource>(ModArchive.ModArchiveEntry.SharedAssetsMeta);
						}


					}
				}

				// Scenes are missing, this should never happen
				if (error == ModLoadError.NoError && infoResource.GetModContentMask().HasFlag(ModContentMask.Scenes))
				{
					sceneAssetsResource = loadedArchive.GetArchiveResource<ModBundleResource>(ModArchive.ModArchiveEntry.SceneAssets);
					if (sceneAssetsResource == null)
					{


						Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is missing required resources and cannot be loaded");
						error = ModLoadError.MissingResources;

					}
					else
					{



						if (sceneAssetsResource.LoadException != null && ModArchive.IsArchiveException(sceneAssetsResource.LoadException))
						{
							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is corrupted and cannot be loaded");
							error = ModLoadError.InvalidMod;

						}
						else if (sceneAssetsResource.LoadException != null)
						{

							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' triggered a load exception: ", sceneAssetsResource.LoadException);
							error = ModLoadError.UnknownError;

						}
						else
						{
							sceneAssetsResource.Meta = loadedArchive.GetArchiveResource<ModBundleMetaResource>(ModArchive.ModArchiveEntry.SceneAssetsMeta);

						}


					}
				}


				// Script assemblies are missing, this should never happen
				if (error == ModLoadError.NoError && infoResource.GetModContentMask().HasFlag(ModContentMask.Scripts))
				{
					assemblyInfoResource = loadedArchive.GetArchiveResource<ModAssemblyInfoResource>(ModArchive.ModArchiveEntry.AssemblyInfo);
					if (assemblyInfoResource == null)
					{
						error = ModLoadError.MissingResources;

						Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is missing required resources and cannot be loaded");

					}

				}

				if (error == ModLoadError.NoError && ModScriptableAsset<UModSettings>.Active.PreloadSharedGameAssets)
				{
					gameAssetReferenceResource = loadedArchive.GetArchiveResource<ModGameAssetReferenceResource>(ModArchive.ModArchiveEntry.GameAssetReferences);

					if (gameAssetReferenceResource != null)
					{
						if (aliveGameAssets == null)
							aliveGameAssets = new HashSet<ModGameAssetLoadRequest>();
						else
							aliveGameAssets.Clear();

						foreach (var assetGUID in gameAssetReferenceResource.ReferencedGameAssetGUIDS)
						{
							ModGameAssetLoadRequest request = new ModGameAssetLoadRequest(new GameAssetReference(assetGUID));
							request.RequestAssetLoad();
							aliveGameAssets.Add(request);
						}
					}
				}

			}

			// Mod is loaded
			isLoaded = error == ModLoadError.NoError;

			if (error == ModLoadError.NoError)
			{

				context.Identity = new ModIdentity(infoResource.NameInfo.ModName, infoResource.NameInfo.ModVersion, infoResource.GetModUniqueIdentifier());

				gameObject.name += string.Format("<{0}>", CurrentMod.NameInfo.ModName);

				// Call activation method to finalize the hosting process
				if (activate)
					Activate();

			}
			else
			{
				Log.Error(this, ModStatus.GetMessageForStatus(error));

				if (error == ModLoadError.UModVersionIncompatibility)
					Log.Error(this, "uMod version '", infoResource.ModCoreVersion, "' or newer is required to load this mod!");
				if (error == ModLoadError.UnityVersionIncompatibility)
					Log.Error(this, "Unity version '", infoResource.ModUnityVersion, "' is required to load this mod");

				ResetHost();
			}

			// Stop the load timer
			loadTimer.Stop();

			if (error == ModLoadError.NoError)
				Log.Message(this, "Mod loaded in '", loadTimer.Elapsed.TimeSpanToShortString(), "'");

			loadResult = new ModLoadResult(error, loadTimer.Elapsed);


			if (loadResult.Success)
			{
				// Invoke an event
				Mod.InvokeLoadComplete(this);
			}

			isLoading = false;
		}

		internal ModAsyncOperation<ModHost> LoadAsync(Uri path, bool activate)
		{
			loadTimer.Reset();
			loadTimer.Start();
			loadResult = ModLoadResult.defaultError;

			ModAsyncOperation<ModHost> async = new ModAsyncOperation<ModHost>();
			async.Result = this; // Setting result early so error results can be able to find the active host

			StartCoroutine(WaitForMoadLoad(path, activate, async));

			return async;
		}

		private IEnumerator WaitForMoadLoad(Uri path, bool activate, ModAsyncOperation async)
		{

			ModLoadError error = LoadCommon(path);

			if (error != ModLoadError.NoError)
			{
				async.MarkAsCompleted(false);
				yield break;
			}

			context = new ModContext(this, path);

			// Start mod load
			StreamingClient client = new StreamingClient(path);
			Stream archiveStream = client.OpenRead();

			if (archiveStream == null)
			{
				error = client.IsRemoteStream ?
					ModLoadError.RemoteStreamingFailed : ModLoadError.ModNotFound;

				Log.Error(this, "Failed to open mod archive for reading");
			}
			else
			{
				loadedArchive = new ModArchive(archiveStream);
			}

			using (loadedArchive)
			{
				ModBundleResource.bundleMemoryBudget = ModScriptableAsset<UModSettings>.Active.MemoryBudgetBytes;

				// Load the required mod info resource
				if (error == ModLoadError.NoError)
				{
					infoResource = new ModInfoResource();
					async.Status = "Loading Mod Info";
					yield return loadedArchive.GetArchiveResourceAsync(ModArchive.ModArchiveEntry.ModInfo, ref infoResource, this, (progress) =>
					{
						async.Progress = Mathf.Lerp(0.2f, 0.4f, progress);
					});

					// Info section missing, this should never happen
					if (infoResource == null)
					{
						Log.Error(this, "The target mod is invalid and cannot be loaded");
						error = ModLoadError.InvalidMod;
					}
					else
					{
						if (infoResource.LoadException != null && ModArchive.IsArchiveException(infoResource.LoadException))
						{
							Log.Error(this, "The mod at '", path, "' is corrupted and cannot be loaded");
							error = ModLoadError.InvalidMod;
						}
						else if (infoResource.LoadException != null)
						{
							Log.Error(this, "The mod at '", path, "' triggered a load exception: ", infoResource.LoadException);
							error = ModLoadError.UnknownError;
						}
						else
						{
							// Determine if the mod is allowed to load if its built against an older version of uMod
							if (!ModVersion.Parse(infoResource.ModCoreVersion).IsSameVersionOrLower(new UModVersion()))
							{
								Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' was created with a newer mod tools version and cannot be loaded");
								error = ModLoadError.UModVersionIncompatibility;
							}


							// Determine if the mod can be loaded against this version of the game's unity version
							if (!ModScriptableAsset<UModSettings>.Active.AllowModsCreatedByOlderUnityVersions)
							{
								if (Application.unityVersion != infoResource.ModUnityVersion)
								{
									Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' cannot be loaded because it was built with a different Unity version");
									error = ModLoadError.UnityVersionIncompatibility;
								}

							}
							else
							{

								try
								{

									UnityVersion gameVersion = UnityVersion.Parse(Application.unityVersion);
									UnityVersion modVersion = UnityVersion.Parse(infoResource.ModUnityVersion);
									// Check if game version is newer than the mod's unity version
									if (!modVersion.IsSameVersionOrLower(gameVersion))
									{
										Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' cannot be loaded because it was build with a newer Unity version. Consider rebuilding the mod with Unity version '", Application.unityVersion, "' or older");
										error = ModLoadError.UnityVersionIncompatibility;
									}


								}
								catch
								{
									// Unity version could not be determined, mod may fail loading
									Log.Warning(this, "'Allow Mods Created By Older Unity Versions' is enabled however the unity versions cannot be determined at this time. uMod will allow the mod to load however its possible that the mod was created with a newer Unity version that may cause errors upon loading");
								}
							}

						}

					}
				}

				// Check if the mod can be loaded against the current game's uMod lock file
				if (error == ModLoadError.NoError)
				{
					if (infoResource.LockInfo != null && !UModDev.skipGameLockingChecks)
					{
						ModLockAsset lockAsset = ModScriptableAsset<ModLockAsset>.LoadResources();
						if (lockAsset == null)
						{
							// This mod is game locked but there is no lock asset in the game
							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is game locked but this game does not have a mod lock asset");
							error = ModLoadError.UModGameIncompatibility;
						}
						else if (!infoResource.LockInfo.IsLockedTo(lockAsset.LockInfo))
						{
							// The mod lock on this game prevents the input mod from loading
							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is not loadable by this game");
							error = ModLoadError.UModGameIncompatibility;
						}
					}
				}

				// Load dependencies
				if (error == ModLoadError.NoError)
				{
					ModAsyncOperation<ModHost[]> dependencyResult = LoadDependenciesAsync(infoResource);

					while (!dependencyResult.IsDone)
					{
						async.Status = dependencyResult.Status;
						async.Progress = Mathf.Lerp(0.4f, 0.6f, dependencyResult.Progress);
						yield return null;
					}

					if (dependencyResult.Result.Length != infoResource.ReferenceInfo.Length)
						error = ModLoadError.MissingReferences;

					for (int i = 0; i < dependencyResult.Result.Length; i++)
					{

						if (!dependencyResult.Result[i].IsModLoaded)
						{
							error = ModLoadError.MissingReferences;
							Log.Error(this, "Failed to load dependency: ", infoResource.ReferenceInfo[i].ModName, " (", infoResource.ReferenceInfo[i].ModVersion, ")");
						}

						hostDependencies.Add(dependencyResult.Result[i]);
						// Hook into the unload so we can receive a callback when the mod is going to be unloaded
						dependencyResult.Result[i].OnModWillUnload += OnModDependencyWillUnload;

					}


				}


				// Assets are missing, this should never happen
				if (error == ModLoadError.NoError && infoResource.GetModContentMask().HasFlag(ModContentMask.Assets))
				{
					sharedAssetsResource = new ModBundleResource();
					async.Status = "Loading Shared Resources";
					yield return loadedArchive.GetArchiveResourceAsync(ModArchive.ModArchiveEntry.SharedAssets, ref sharedAssetsResource, this, (progress) =>
					{
						async.Progress = Mathf.Lerp(0.6f, 0.7f, progress);
					});

					if (sharedAssetsResource == null)
					{
						Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is missing required resources and cannot be loaded");
						error = ModLoadError.MissingResources;

					}
					else
					{

						if (sharedAssetsResource.LoadException != null && ModArchive.IsArchiveException(sharedAssetsResource.LoadException))
						{
							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is corrupted and cannot be loaded");
							error = ModLoadError.InvalidMod;

						}
						else if (sharedAssetsResource.LoadException != null)
						{

							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' triggered a load exception: ", sharedAssetsResource.LoadException);
							error = ModLoadError.UnknownError;

						}
						else
						{
							ModBundleMetaResource sharedAssetsMetaResource = new ModBundleMetaResource();
							async.Status = "Loading Shared Resources Meta Data";
							yield return loadedArchive.GetArchiveResourceAsync(ModArchive.ModArchiveEntry.SharedAssetsMeta, ref sharedAssetsMetaResource, this, (progress) =>
							{
								async.Progress = Mathf.Lerp(0.7f, 0.75f, progress);
							});
							if (sharedAssetsMetaResource != null) sharedAssetsResource.Meta = sharedAssetsMetaResource;
						}


					}
				}

				// Scenes are missing, this should never happen
				if (error == ModLoadError.NoError && infoResource.GetModContentMask().HasFlag(ModContentMask.Scenes))
				{
					sceneAssetsResource = new ModBundleResource();
					async.Status = "Loading Scene Resources";
					yield return loadedArchive.GetArchiveResourceAsync(ModArchive.ModArchiveEntry.SceneAssets, ref sceneAssetsResource, this, (progress) =>
					{
						async.Progress = Mathf.Lerp(0.75f, 0.85f, progress);
					});

					if (sceneAssetsResource == null)
					{
						Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is missing required resources and cannot be loaded");
						error = ModLoadError.MissingResources;

					}
					else
					{

						if (sceneAssetsResource.LoadException != null && ModArchive.IsArchiveException(sceneAssetsResource.LoadException))
						{
							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' is corrupted and cannot be loaded");
							error = ModLoadError.InvalidMod;

						}
						else if (sceneAssetsResource.LoadException != null)
						{

							Log.Error(this, "The mod '", infoResource.NameInfo.ModName, "' triggered a load exception: ", sceneAssetsResource.LoadException);
							error = ModLoadError.UnknownError;

						}
						else
						{
							ModBundleMetaResource sceneAssetsMetaResource = new ModBundleMetaResource();
							async.Status = "Loading Scene Resources Meta Data";
							yield return loadedArchive.GetArchiveResourceAsync(ModArchive.ModArchiveEntry.SceneAssetsMeta, ref sceneAssetsMetaResource, this, (progress) =>
							{
								async.Progress = Mathf.Lerp(0.85f, 0.9f, progress);
							});
							if (sceneAssetsMetaResource != null) sceneAssetsResource.Meta = sceneAssetsMetaResource;
						}


					}
				}


				// Script assemblies are missing, this should never happen
				if (error == ModLoadError.NoError && infoResource.GetModContentMask().HasFlag(ModContentMask.Scripts))
				{
					assemblyInfoResource = new ModAssemblyInfoResource();
					async.Status = "Loading Assembly Resources";
					yield return loadedArchive.GetArchiveResourceAsync(ModArchive.ModArchiveEntry.AssemblyInfo, ref assemblyInfoResource, this, (progress) =>
					{
						async.Progress = Mathf.Lerp(0.9f, 1f, progress);
					});

				}

				if (error == ModLoadError.NoError && ModScriptableAsset<UModSettings>.Active.PreloadSharedGameAssets)
				{
					gameAssetReferenceResource = new ModGameAssetReferenceResource();
					async.Status = "Loading Shared Game Assets";
					yield return loadedArchive.GetArchiveResourceAsync(ModArchive.ModArchiveEntry.GameAssetReferences, ref gameAssetReferenceResource, this, (progress) =>
					{
					});

					if (gameAssetReferenceResource != null)
					{
						if (aliveGameAssets == null)
							aliveGameAssets = new HashSet<ModGameAssetLoadRequest>();
						else
							aliveGameAssets.Clear();

						foreach (var assetGUID in gameAssetReferenceResource.ReferencedGameAssetGUIDS)
						{
							ModGameAssetLoadRequest request = new ModGameAssetLoadRequest(new GameAssetReference(assetGUID));
							yield return request.RequestAssetLoadAsync();
							aliveGameAssets.Add(request);
						}
					}
				}


			}

			// Mod is loaded
			isLoaded = error == ModLoadError.NoError;

			if (error == ModLoadError.NoError)
			{

				context.Identity = new ModIdentity(infoResource.NameInfo.ModName, infoResource.NameInfo.ModVersion, infoResource.GetModUniqueIdentifier());

				gameObject.name += string.Format("<{0}>", CurrentMod.NameInfo.ModName);

				// Call activation method to finalize the hosting process
				if (activate)
					Activate();


			}
			else
			{
				Log.Error(this, ModStatus.GetMessageForStatus(error));

				if (error == ModLoadError.UModVersionIncompatibility)
					Log.Error(this, "uMod version '", infoResource.ModCoreVersion, "' or newer is required to load this mod!");
				if (error == ModLoadError.UnityVersionIncompatibility)
					Log.Error(this, "Unity version '", infoResource.ModUnityVersion, "' is required to load this mod");

				async.Status = error.ToString();
				ResetHost();
			}

			// Stop the load timer
			loadTimer.Stop();

			if (error == ModLoadError.NoError)
				Log.Message(this, "Mod loaded in '", loadTimer.Elapsed.TimeSpanToShortString(), "'");

			loadResult = new ModLoadResult(error, loadTimer.Elapsed);

			if (loadResult.Success)
			{
				// Invoke an event
				Mod.InvokeLoadComplete(this);
			}

			isLoading = false;
			async.MarkAsCompleted(error == ModLoadError.NoError);
		}

		private ModHost[] LoadDependencies(ModInfoResource info)
		{
			Uri[] referenceUris = Mod.ResolveReferences(info.ReferenceInfo);

			foreach (var uri in referenceUris)
			{

				// Reference could not be satisfied
				if (uri == null)
				{
					return new ModHost[0];
				}

			}
			// Lock references against the current thread to prevent circular dependency issues
			using (new ModDependencyLock())
				return Mod.LoadBatch(referenceUris, true);
		}

		private ModAsyncOperation<ModHost[]> LoadDependenciesAsync(ModInfoResource info)
		{
			Uri[] referenceUris = Mod.ResolveReferences(info.ReferenceInfo);

			foreach (var uri in referenceUris)
			{

				// Reference could not be satisfied
				if (uri == null)
				{
					var erroredAsync = ModAsyncOperation<ModHost[]>.Error("Reference not found", ModLoadError.MissingReferences);
					erroredAsync.Result = new ModHost[0];
					return erroredAsync;
				}

			}
			// Lock references against the current thread to prevent circular dependency issues
			using (new ModDependencyLock())
				return Mod.LoadBatchAsync(referenceUris, true);

		}

		/// <summary>
		/// Checks for common load issues and is not specific to sync or async loading
		/// If the return type is mod not loaded then the host state is invalid
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private ModLoadError LoadCommon(Uri path)
		{
			if (!Mod.IsPlatformSupported)
				throw new ModNotSupportedException("The current platform is not supported");

			if (path == null)
				throw new ArgumentNullException("path");

			Log.SetLogMode(ModScriptableAsset<UModSettings>.Active.LogLevel);

			if (IsModInUse(path))
			{
				throw new ModNotSupportedException("The specified mod is currently loaded by another mod host and its shared data could not be accessed");
			}

			if (IsModLoaded)
				UnloadMod(false);

			isLoading = true;

			// Check if the mod path is valid
			if (string.IsNullOrEmpty(path.LocalPath))
			{
				Log.Error(this, "Invalid mod path");
				return ModLoadError.InvalidPath;
			}

			Log.Message(this, "Load mod: ", ModDirectory.GetModNameFromPath(path));

			return ModLoadError.NoError;

		}
	}


}
