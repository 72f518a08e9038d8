/*
 * Static entry point for loading, finding and unloading mods, where each mod lives in a ModHost
 * and nearly every query walks ModHost.AllModHosts and filters on IsModLoaded. Load reuses a host
 * that already holds the same mod identity, or creates a new host. Batch, directory and
 * command-line loads all pass each path to Load or LoadAsync. Async batches run as a coroutine on
 * a lazily created hidden MonoBehaviour, which polls each per-path operation every frame and
 * reports combined progress. Reference resolution checks the default mod directory before asking
 * the OnResolveReference event.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UMod.Shared;
using UMod.AssetSharing;
using UMod.Scripting;
using UMod.Settings;
using UMod.Debugging;

namespace UMod
{
	public static class Mod
	{

        public static event Action<ModHost> OnLoadComplete;
        /// <summary>
        /// ResolveReferences raises this only when the default directory has no installed mod with
        /// exactly the requested version.
        /// </summary>
        public static event Func<IModNameInfo, Uri> OnResolveReference;

        /// <summary>
        /// Single shared instance that caches its parse result, so later Parse calls only re-raise
        /// its OnModCommandLine event.
        /// </summary>
        private static ModCommandLine commandLine = new ModCommandLine();
        /// <summary>
        /// Both directory fields stay null until first read, and the property getters then fill
        /// them.
        /// </summary>
        private static ModDirectory defaultDirectory = null;
        private static DirectoryInfo persistentDataDirectory = null;
        internal static ModDebugFileLogger logger = new ModDebugFileLogger();

        public static ModCommandLine CommandLine { get { return commandLine; } }
        public static ModDirectory DefaultDirectory
        {
            get
            {
                // Created on first read as a Mods folder under Unity's persistentDataPath; the
                // folder is created on disk before the ModDirectory is built, so it exists when
                // wrapped.
                if (defaultDirectory == null)
                {
                    string directoryPath = Path.Combine(UnityEngine.Application.persistentDataPath, "Mods");
                    System.IO.Directory.CreateDirectory(directoryPath);
                    defaultDirectory = new ModDirectory(directoryPath);
                }
                return defaultDirectory;
            }
            set
            {
                // Null is ignored rather than stored, so the getter never returns null.
                if (value == null)
                {
                    return;
                }
                defaultDirectory = value;
            }
        }
        public static DirectoryInfo PersistentDataDirectory
        {
            get
            {
                if (persistentDataDirectory == null)
                {
                    // Unlike DefaultDirectory, only the DirectoryInfo object is built here and
                    // nothing is created on disk.
                    persistentDataDirectory = new DirectoryInfo(Path.Combine(UnityEngine.Application.persistentDataPath, "Data/UMod"));
                }
                return persistentDataDirectory;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                persistentDataDirectory = value;
            }
        }
        public static IModDebugReceiver Logger { get { return logger; } }
        public static bool IsTrialVersion { get { return false; } }
        public static bool IsPlatformSupported { get { return ModPlatform.CurrentPlatformSupported(); } }
        /// <summary>
        /// Stops at the first loaded host, while RunningModCount walks the same list and counts
        /// every loaded host.
        /// </summary>
        public static bool IsRunningMods
        {
            get
            {
                foreach (ModHost host in ModHost.AllModHosts)
                {
                    if (host.IsModLoaded)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public static int RunningModCount
        {
            get
            {
                int count = 0;
                foreach (ModHost host in ModHost.AllModHosts)
                {
                    if (host.IsModLoaded)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Parse reads the process arguments the first time; after that it only re-raises
        /// OnModCommandLine for the cached paths. Found mods go through LoadBatch with activation
        /// on, so mods that fail to load are left out of the result.
        /// </summary>
        public static ModHost[] ParseAndLoadCommandLine()
        {
            commandLine.Parse();
            if (commandLine.HasMods)
            {
                List<Uri> paths = new List<Uri>(commandLine.AllMods);
                return LoadBatch(paths.ToArray(), true);
            }
            else
            {
                return new ModHost[0];
            }
        }
        public static ModAsyncOperation<ModHost[]> ParseAndLoadCommandLineAsync()
        {
            commandLine.Parse();
            if (commandLine.HasMods)
            {
                List<Uri> paths = new List<Uri>(commandLine.AllMods);
                return LoadBatchAsync(paths.ToArray(), true);
            }
            else
            {
                // With no mods, an already completed operation holding an empty array is returned,
                // so callers handle both branches the same way.
                ModAsyncOperation<ModHost[]> async = new ModAsyncOperation<ModHost[]>();
                async.Result = new ModHost[0];
                async.MarkAsCompleted(false);
                return async;
            }
        }

        /// <summary>
        /// If a loaded host already holds a mod with the same identity (see IsModIdentityLoaded),
        /// that host is returned as is and autoActivate is not applied to it; otherwise a fresh
        /// host loads the path.
        /// </summary>
        public static ModHost Load(Uri path, bool autoActivate = true)
        {
            if(IsModIdentityLoaded(path))
            {
                return GetLoadedModIdentity(path);
            }
            else
            {
                ModHost host = ModHost.CreateNewHost();
                // Hosts created while ModDependencyLock is set are flagged as reference hosts.
                if (ModDependencyLock.IsDependencyLocked)
                {
                    host.isLoadedAsReferenceHost = true;
                }
                host.Load(path, autoActivate);
                return host;
            }
        }
        /// <summary>
        /// Paths are loaded one after another in order, and only hosts whose mod ended up loaded
        /// are returned, so the result can be shorter than paths.
        /// </summary>
        public static ModHost[] LoadBatch(Uri[] paths, bool autoActivate = true)
        {
            List<ModHost> hosts = new List<ModHost>();
            for (int i = 0; i < paths.Length; ++i)
            {
                ModHost host = Load(paths[i], autoActivate);
                if (host.IsModLoaded)
                {
                    hosts.Add(host);
                    continue;
                }
            }
            return hosts.ToArray();
        }
        /// <summary>
        /// A null directory falls back to DefaultDirectory; an empty directory yields an empty
        /// array here.
        /// </summary>
        public static ModHost[] LoadAll(bool autoActivate = true, ModDirectory modDirectory = null)
        {
            ModDirectory directory = modDirectory;
            if (directory == null)
                directory = DefaultDirectory;

            Uri[] paths = directory.GetModPaths();
            return LoadBatch(paths, autoActivate);
        }
        public static ModAsyncOperation<ModHost> LoadAsync(Uri path, bool autoActivate = true)
        {
            if (IsModIdentityLoaded(path))
            {
                // The already-loaded case hands back an operation that is completed successfully
                // with progress 1, so awaiting code needs no special case.
                ModAsyncOperation<ModHost> async = new ModAsyncOperation<ModHost>();
                async.Result = GetLoadedModIdentity(path);
                async.Progress = 1f;
                async.MarkAsCompleted(true);
                return async;
            }
            else
            {
                ModHost host = ModHost.CreateNewHost();
                if (ModDependencyLock.IsDependencyLocked)
                {
                    host.isLoadedAsReferenceHost = true;
                }
                return host.LoadAsync(path, autoActivate);
            }
        }
        /// <summary>
        /// Returns at once; the shared handler's coroutine fills Result and completes the returned
        /// operation when every per-path load has finished.
        /// </summary>
        public static ModAsyncOperation<ModHost[]> LoadBatchAsync(Uri[] paths, bool autoActivate = true)
        {
            ModAsyncOperation<ModHost[]> modHostsAsync = new ModAsyncOperation<ModHost[]>();
            BatchAsyncHandler.SharedHandler.RunAsync(WaitForAsyncBatchLoad(paths, autoActivate, modHostsAsync));
            return modHostsAsync;
        }
        public static ModAsyncOperation<ModHost[]> LoadAllAsync(bool autoActivate = true, ModDirectory modDirectory = null)
        {
            ModDirectory directory = modDirectory;
            if (directory == null)
                directory = DefaultDirectory;

            Uri[] paths = directory.GetModPaths();
            // Unlike LoadAll, an empty directory is reported as an error operation instead of an
            // empty result.
            if(paths.Length == 0)
            {
                return ModAsyncOperation<ModHost[]>.Error("No mods in specified mod directory");
            }
            return LoadBatchAsync(paths, autoActivate);
        }
        /// <summary>
        /// Calls UnloadMod on every host, loaded or not, passing destroyHosts through.
        /// </summary>
        public static void UnloadAllMods(bool destroyHosts = true)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                host.UnloadMod(destroyHosts);
            }
        }
        /// <summary>
        /// Game assets are released first. Next, the GameObjects of hosts that are neither loaded
        /// nor loading are destroyed. Last, the cached settings and game-asset scriptable objects
        /// are unloaded.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
            ModGameAssets.UnloadUnusedGameAssets();

            foreach (ModHost host in ModHost.AllModHosts)
            {
                if(!host.IsModLoaded && !host.IsModLoading)
                {
                    UnityEngine.Object.Destroy(host.gameObject);
                }
            }

            ModScriptableAsset<UModSettings>.UnloadAsset();
            ModScriptableAsset<UModSharedSettings>.UnloadAsset();
            ModScriptableAsset<ModGameAssets>.UnloadAsset();
        }

        /// <summary>
        /// For file URIs the mod file is opened and only its mod name is compared with each loaded
        /// host's mod, so another path or version of the same mod still counts. For other URIs the
        /// host's CurrentModPath must equal modPath. The file is read again for each loaded host,
        /// and any exception while reading counts as no match for that host.
        /// </summary>
        public static bool IsModIdentityLoaded(Uri modPath)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModLoaded)
                {
                    if (modPath.IsFile)
                    {
                        try
                        {
                            IModInfo info = ModDirectory.GetMod(new FileInfo(modPath.LocalPath));
                            if (host.CurrentMod.NameInfo.ModName == info.NameInfo.ModName)
                                return true;
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        if (host.CurrentModPath == modPath)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Compares URIs directly without reading the mod file, unlike IsModIdentityLoaded.
        /// </summary>
        public static bool IsModLoaded(Uri modPath)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModLoaded)
                {
                    if (host.CurrentModPath == modPath)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        public static bool IsModLoaded(string modName)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModLoaded)
                {
                    if (host.CurrentMod.NameInfo.ModName == modName)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Both name and version must match exactly as strings.
        /// </summary>
        public static bool IsModLoaded(string modName, string modVersion)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModLoaded)
                {
                    if (host.CurrentMod.NameInfo.ModName == modName && host.CurrentMod.NameInfo.ModVersion == modVersion)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Uses the same matching rules as IsModIdentityLoaded but returns the first matching host,
        /// or null; Load and LoadAsync use the pair to reuse hosts.
        /// </summary>
        public static ModHost GetLoadedModIdentity(Uri modPath)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModLoaded)
                {
                    if (modPath.IsFile)
                    {
                        try
                        {
                            IModInfo info = ModDirectory.GetMod(new FileInfo(modPath.LocalPath));
                            if (host.CurrentMod.NameInfo.ModName == info.NameInfo.ModName)
                                return host;
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        if (host.CurrentModPath == modPath)
                        {
                            return host;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Matches on path equality only, and the first loaded host in AllModHosts order wins.
        /// </summary>
        public static ModHost GetLoadedMod(Uri modPath)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModLoaded)
                {
                    if (host.CurrentModPath == modPath)
                    {
                        return host;
                    }
                }
            }

            return null;
        }
        public static ModHost GetLoadedMod(string modName)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModLoaded)
                {
                    if (host.CurrentMod.NameInfo.ModName == modName)
                    {
                        return host;
                    }
                }
            }

            return null;
        }
        public static ModHost GetLoadedMod(string modName, string modVersion)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModLoaded)
                {
                    if (host.CurrentMod.NameInfo.ModName == modName && host.CurrentMod.NameInfo.ModVersion == modVersion)
                    {
                        return host;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sent to every host's script domain without checking IsModLoaded.
        /// </summary>
        public static void BroadcastMessage(string methodName)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                ScriptDomain domain = host.ScriptDomain;
                domain.ExecutionContext.BroadcastMessage(methodName);
            }
        }
        public static void BroadcastMessage(string methodName, object arg)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                ScriptDomain domain = host.ScriptDomain;
                domain.ExecutionContext.BroadcastMessage(methodName, arg);
            }
        }
        public static void BroadcastMessage(string methodName, params object[] args)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                ScriptDomain domain = host.ScriptDomain;
                domain.ExecutionContext.BroadcastMessage(methodName, args);
            }
        }

        /// <summary>
        /// Exposes the same hidden MonoBehaviour that runs batch loads, creating it on first use.
        /// </summary>
        public static IModAsyncHandler GetSharedAsyncHandler()
        {
            return BatchAsyncHandler.SharedHandler;
        }

        /// <summary>
        /// Builds one URI per reference name, in the same order. The installed copy in the default
        /// directory is used only when its version string equals the requested one exactly.
        /// Otherwise, or when nothing is installed under that name, the OnResolveReference event is
        /// asked and its result is stored.
        /// </summary>
        internal static Uri[] ResolveReferences(IModNameInfo[] referenceNames)
        {
            Uri[] paths = new Uri[referenceNames.Length];
            for (int i = 0; i < referenceNames.Length; i++)
            {
                IModNameInfo nameInfo = referenceNames[i];
                Uri path = null;

                //
                //Try to find mod in default directory
                //
                IModInfo installedInfo = DefaultDirectory.GetMod(nameInfo.ModName);
                if (installedInfo != null)
                {
                    if (installedInfo.NameInfo.ModVersion == nameInfo.ModVersion)
                    {
                        path = DefaultDirectory.GetModPath(nameInfo.ModName);
                    }
                }

                //
                //Try to invoke the OnReferenceResolve event
                //
                if (path == null)
                {
                    path = InvokeReferenceResolve(nameInfo);
                }

                paths[i] = path;
            }

            return paths;
        }

        internal static void VirtualMessage(ModInherit inheritClass, string methodName)
        {
        }
        internal static void VirtualMessage(ModInherit inheritClass, string methodName, object arg)
        {
        }
        internal static void VirtualMessage(ModInherit inheritClass, string methodName, params object[] args)
        {
        }

        internal static Uri InvokeReferenceResolve(IModNameInfo info)
        {
            return ModEvent.Invoke<Uri, IModNameInfo>(OnResolveReference, info);
        }
        internal static void InvokeLoadComplete(ModHost host)
        {
            ModEvent.Invoke<ModHost>(OnLoadComplete, host);
        }

        /// <summary>
        /// Starts every per-path LoadAsync at once, then polls them each frame until as many have
        /// finished as there were paths. A failed operation logs its load message and marks the
        /// batch unsuccessful, but its host is still added to the result. Progress sums only the
        /// operations still running, divided by the path count: with four paths, two done and two
        /// at 0.5, it reports 1.0 / 4 = 0.25.
        /// </summary>
        private static IEnumerator WaitForAsyncBatchLoad(Uri[] paths, bool autoActivate, ModAsyncOperation<ModHost[]> async)
        {
            int expectedCount = paths.Length;

            List<ModAsyncOperation<ModHost>> subOperations = new List<ModAsyncOperation<ModHost>>();
            foreach (var path in paths)
                subOperations.Add(Mod.LoadAsync(path, autoActivate));

            List<ModHost> hosts = new List<ModHost>();
            bool success = true;
            // With no paths the loop never runs, so the operation completes successfully with an
            // empty array on the coroutine's first step.
            while (hosts.Count < expectedCount)
            {
                float progressAccumulator = 0f;
                for (int i = 0; i < subOperations.Count; ++i)
                {
                    ModAsyncOperation<ModHost> sub = subOperations[i];
                    if (sub.IsDone)
                    {
                        hosts.Add(sub.Result);
                        if(!sub.IsSuccessful)
                        {
                            Log.Error("unexpected error", sub.Result.LoadResult.Message);
                            success = false;
                        }
                        // Decrementing i after RemoveAt keeps the loop from skipping the element
                        // that shifts into this slot.
                        subOperations.RemoveAt(i--);
                        continue;
                    }
                    else
                        progressAccumulator += sub.Progress;
                }
                async.Progress = progressAccumulator / expectedCount;
                yield return null;
            }

            async.Result = hosts.ToArray();

            async.MarkAsCompleted(success);
        }

        /// <summary>
        /// A MonoBehaviour is needed so that static batch loading code can run as a Unity
        /// coroutine.
        /// </summary>
        private class BatchAsyncHandler : UnityEngine.MonoBehaviour, IModAsyncHandler
        {
            private static BatchAsyncHandler sharedHandler;
            public static BatchAsyncHandler SharedHandler
            {
                get
                {
                    // Unity's overloaded null check is also true after the GameObject has been
                    // destroyed, so a destroyed handler is replaced by a new one.
                    if (sharedHandler == null)
                    {
                        UnityEngine.GameObject newObj = new UnityEngine.GameObject("Mod Batch Handler");
                        sharedHandler = newObj.AddComponent<BatchAsyncHandler>();
                    }
                    return sharedHandler;
                }
            }

            public UnityEngine.Coroutine RunAsync(IEnumerator routine)
            {
                return StartCoroutine(routine);
            }
        }
    }
}
