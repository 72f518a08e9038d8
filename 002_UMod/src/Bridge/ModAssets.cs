namespace UMod.Bridge
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UMod.Shared;
    using UnityEngine;

    /// <inheritdoc cref="IModAssets"/>
    internal sealed class ModAssets : ModAssetsBridge
    {
        protected override IModAsset[] AssetSources => modAssets;

        private ModAsset[] modAssets = new ModAsset[0];

        public ModAssets(IModAsyncHandler async, AssetBundle bundle, string modFolderRelative, string[] assetPaths)
        {
            if (bundle == null)
            {
                // With no bundle, AssetCount is 0, so this mod contributes nothing to any shared
                // asset set built from it.
                modAssets = new ModAsset[0];
                return; // no assets to load
            }

            // attempt to load shared assets resource
            UModBundleAsset bundleAsset = bundle.LoadAsset<UModBundleAsset>("umod-generated-asset.asset");

            // check if we should get all asset paths in scene or used cached paths
            string[] assetNames = assetPaths == null ? bundle.GetAllAssetNames() : assetPaths;
            modAssets = new ModAsset[assetNames.Length];

            for (int a = 0; a < modAssets.Length; a++)
            {// load assets
                string asset = assetNames[a];

                // strip off the mods relative folder name (if any) if it exists.
                string relativeName = asset;
                try
                {
                    // Removes the folder plus its separator: folder "Assets/MyMod" and
                    // "Assets/MyMod/Props/Crate.prefab" give "Props/Crate". A path outside the
                    // folder keeps its full path with its extension.
                    if (asset.StartsWith(modFolderRelative + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        relativeName = asset.Remove(0, modFolderRelative.Length + 1);
                        relativeName = Path.ChangeExtension(relativeName, null);
                    }
                }
                catch { /* Don't care */ }

                // create asset
                int assetID = CreateAssetID();
                modAssets[a] = new ModAsset(async, bundle, assetID, asset, relativeName);
            }
        }

        /// <summary>
        /// Creates a new unique ID for an asset
        /// </summary>
        private static int CreateAssetID()
        {
            // Draws from 0 to int.MaxValue - 1 until an unused value appears. -1 is only the
            // loop's starting sentinel.
            int assetID = -1;
            while (assetID == -1 || cachedAssetIds.Contains(assetID))
            {
                assetID = UnityEngine.Random.Range(0, int.MaxValue);
            }
            cachedAssetIds.Add(assetID);
            return assetID;
        }

        /// <summary>
        /// Static and shared by every ModAssets instance, separately from scene IDs. Nothing here
        /// removes entries.
        /// </summary>
        private static HashSet<int> cachedAssetIds = new HashSet<int>();
    }
}
