using System;
using UnityEngine;

namespace UMod.Shared.AssetSharing
{
    /// <summary>
    /// A reference from a mod to an asset the game shares with mods, by the asset's GUID. The game
    /// answers resolve and release requests through the two static hooks.
    /// </summary>
    [Serializable]
    public sealed class GameAssetReference
    {
        /// <summary>
        /// Asked to load the referenced asset and hand it to the callback.
        /// </summary>
        public static Action<GameAssetReference, Action<UnityEngine.Object>> onResolveReference;

        /// <summary>
        /// Told that a resolved asset is no longer used.
        /// </summary>
        public static Action<GameAssetReference> onReleaseReference;

        [SerializeField]
        private string assetGUID;

        public string AssetGUID { get { return assetGUID; } }

        public GameAssetReference(string assetGUID)
        {
            this.assetGUID = assetGUID;
        }
    }

    /// <summary>
    /// Sits on a mod object that uses a game asset, and releases the asset when the object goes.
    /// </summary>
    public sealed class GameAssetLink : MonoBehaviour
    {
        [SerializeField]
        private string assetGUID;

        public void ReleaseAssetRequest()
        {
            if (string.IsNullOrEmpty(assetGUID))
                return;

            GameAssetReference.onReleaseReference?.Invoke(new GameAssetReference(assetGUID));
            assetGUID = null;
        }
    }

    /// <summary>
    /// A game asset shared with mods.
    /// </summary>
    public interface IGameAsset : IModAssetInfo
    {
        GameAssetReference AssetReference { get; }

        string AssetGUID { get; }

        UnityEngine.Object GetLoadedAsset();

        T GetLoadedAsset<T>() where T : UnityEngine.Object;

        UnityEngine.Object Instantiate();

        UnityEngine.Object Instantiate(Vector3 position, Quaternion rotation);

        T Instantiate<T>() where T : UnityEngine.Object;

        T Instantiate<T>(Vector3 position, Quaternion rotation) where T : UnityEngine.Object;
    }

    /// <summary>
    /// The game assets shared with mods.
    /// </summary>
    public interface IGameAssets : IModAssetsIndex<IGameAsset>
    {
    }
}
