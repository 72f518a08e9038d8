/*
 * Looks up assets by name across mod hosts. Each load is handed to the first activated host, in
 * ModHost.AllModHosts order, whose asset store reports that name.
 */
using UMod.Shared;
using UnityEngine;

namespace UMod
{
    public static class ModAssets
    {
        public static bool HasAsset(string name)
        {
            return GetBestFittingHost(name) != null;
        }
        /// <summary>
        /// Returns null when no activated host has the asset, while the async variants return an
        /// error operation instead.
        /// </summary>
        public static Object Load(string name)
        {
            ModHost host = GetBestFittingHost(name);
            if (host != null)
                return host.Assets.Load(name);
            return null;
        }
        public static T Load<T>(string name) where T : Object
        {
            ModHost host = GetBestFittingHost(name);
            if (host != null)
                return host.Assets.Load<T>(name);
            return null;
        }
        public static ModAsyncOperation LoadAsync(string nameOrPath)
        {
            ModHost host = GetBestFittingHost(nameOrPath);
            if (host == null)
                return ModAsyncOperation.Error("Asset not found");
            return host.Assets.LoadAsync(nameOrPath);
        }
        public static ModAsyncOperation<T> LoadAsync<T>(string nameOrPath) where T : Object
        {
            ModHost host = GetBestFittingHost(nameOrPath);
            if (host == null)
                return ModAsyncOperation<T>.Error("Asset not found");
            return host.Assets.LoadAsync<T>(nameOrPath);
        }

        /// <summary>
        /// Checks IsModActivated rather than IsModLoaded, so assets of loaded but inactive mods are
        /// never found; when several hosts hold the name, the earliest one wins.
        /// </summary>
        private static ModHost GetBestFittingHost(string name)
        {
            foreach (ModHost host in ModHost.AllModHosts)
            {
                if (host.IsModActivated && host.Assets.Exists(name))
                    return host;
            }
            return null;
        }
    }
}
