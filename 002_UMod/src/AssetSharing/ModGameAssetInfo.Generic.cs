using UnityEngine;

namespace UMod.AssetSharing
{
    /// <summary>
    /// The typed members of <see cref="ModGameAssetInfo"/>.
    /// </summary>
    internal partial class ModGameAssetInfo
    {
        /// <summary>
        /// The game asset as T, or null when it is missing or not a T.
        /// </summary>
        public T GetLoadedAsset<T>() where T : Object
        {
            return GetLoadedAsset() as T;
        }
    }
}
