/*
 * Describes one game asset shared with mods. It stores the asset reference, names taken from the
 * path, and an ID. It gets the real object through a ModGameAssetLoadRequest, which asks
 * ModGameAssets.AssetResources to get or load the asset. The public load and instantiate calls use
 * a request that takes no keep-alive hold and is disposed at once. The internal overload hands a
 * holding request to the caller. Each request pairs one KeepGameAssetAlive with one
 * AllowGameAssetToDie in Dispose.
 */
namespace UMod.AssetSharing
{
    using System;
    using System.IO;
    using UMod.Bridge;
    using UMod.Shared;
    using UMod.Shared.AssetSharing;
    using UnityEngine;

    using Object = UnityEngine.Object;

    /// <inheritdoc cref="IGameAsset"/>
    [Serializable]
    internal partial class ModGameAssetInfo : IGameAsset, IModAssetInfo
    {
        /// <inheritdoc cref="IGameAsset.AssetReference"/>
        public GameAssetReference AssetReference => assetReference;

        /// <inheritdoc cref="IGameAsset.AssetGUID"/>
        public string AssetGUID => assetReference.AssetGUID;

        /// <inheritdoc cref="IModAssetInfo.AssetID"/>
        public int AssetID => assetID;

        /// <inheritdoc cref="IModAssetInfo.AssetIndexValue"/>
        /// Try to get the array index value from the asset if it was extracted from an array of assets
        public int AssetIndexValue => assetIndexValue;

        /// <inheritdoc cref="IModAssetInfo.FullName"/>
        public string FullName => assetRelativeName;

        /// <inheritdoc cref="IModAssetInfo.RelativeName"/>
        public string RelativeName => assetRelativeName;

        /// <inheritdoc cref="IModAssetInfo.Name"/>
        public string Name => assetName;

        /// <inheritdoc cref="IModAssetInfo.Extension"/>
        public string Extension => assetExtension;

        [SerializeField, HideInInspector] private GameAssetReference assetReference = null;

        [SerializeField, HideInInspector] private int assetID = -1;

        [SerializeField, HideInInspector] private int assetIndexValue = -1;

        [SerializeField, HideInInspector] private string assetRelativeName = null;

        [SerializeField, HideInInspector] private string assetName = null;

        [SerializeField, HideInInspector] private string assetExtension = null;

        /// <summary>
        /// The path is split once here: "Props/Crate.prefab" gives the name "Crate" and the
        /// extension ".prefab". The whole path is kept for both FullName and RelativeName.
        /// </summary>
        public ModGameAssetInfo(GameAssetReference assetReference, string assetRelativePath, int assetID)
        {
            this.assetReference = assetReference;
            this.assetID = assetID;
            assetRelativeName = assetRelativePath;
            assetName = Path.GetFileNameWithoutExtension(assetRelativePath);
            assetExtension = Path.GetExtension(assetRelativePath);
            // The index is parsed from the name without its extension, so the extension plays no
            // part in it.
            assetIndexValue = ModAsset.ParseArrayIndexing(assetName);
        }

        /// <summary>
        /// Returns the asset and keeps it alive. The request passed out has already called
        /// KeepGameAssetAlive. The caller owns it and must Dispose it so that AllowGameAssetToDie
        /// runs. The hold stays even when the result is null.
        /// </summary>
        internal Object GetLoadedAsset(out ModGameAssetLoadRequest loadRequest)
        {
            loadRequest = new ModGameAssetLoadRequest(assetReference);
            ModGameAsset gameAsset = loadRequest.RequestAssetLoad();
            if (gameAsset != null)
                return gameAsset.GameAsset;
            return null;
        }

        /// <inheritdoc cref="IGameAsset.GetLoadedAsset()"/>
        public Object GetLoadedAsset()
        {
            // keepAlive is false here, so no hold is taken and Dispose at the end of the using
            // block makes no call; the asset is only fetched or loaded.
            using (ModGameAssetLoadRequest request = new ModGameAssetLoadRequest(assetReference, false))
            {
                ModGameAsset gameAsset = request.RequestAssetLoad();
                if (gameAsset != null)
                    return gameAsset.GameAsset;
                return null;
            }
        }

        /// <inheritdoc cref="IGameAsset.Instantiate()"/>
        public Object Instantiate()
        {
            // Clones whatever GetLoadedAsset returns and yields null when nothing was loaded,
            // instead of passing null to Object.Instantiate.
            Object asset = GetLoadedAsset();
            if (asset != null)
                return Object.Instantiate(asset);
            return null;
        }

        /// <inheritdoc cref="IGameAsset.Instantiate()"/>
        public T Instantiate<T>() where T : Object
        {
            // The typed load goes through the generic GetLoadedAsset<T> extension; a null result
            // gives a null instance.
            T asset = this.GetLoadedAsset<T>();
            if (asset != null)
                return Object.Instantiate(asset);
            return null;
        }

        public Object Instantiate(Vector3 position, Quaternion rotation)
        {
            Object asset = GetLoadedAsset();
            if (asset != null)
                return Object.Instantiate(asset, position, rotation);
            return null;
        }

        public T Instantiate<T>(Vector3 position, Quaternion rotation) where T : Object
        {
            T asset = this.GetLoadedAsset<T>();
            if (asset != null)
                return Object.Instantiate(asset, position, rotation);
            return null;
        }
    }

    /// <summary>
    /// A struct that holds at most one keep-alive claim on a game asset. Because it is a value
    /// type, each copy tracks hasKeptAlive and the reference on its own. Dispose must therefore be
    /// called on the same variable that made the request.
    /// </summary>
    public struct ModGameAssetLoadRequest : IDisposable
    {
        private GameAssetReference gameAssetReference;
        private bool keepAlive;
        private bool hasKeptAlive;

        public ModGameAssetLoadRequest(GameAssetReference gameAssetReference, bool keepAlive = true)
        {
            this.gameAssetReference = gameAssetReference;
            this.keepAlive = keepAlive;
            this.hasKeptAlive = false;
        }

        public ModGameAsset RequestAssetLoad()
        {
            // The hold is taken at most once per request value, so repeated loads do not stack
            // KeepGameAssetAlive calls.
            if (keepAlive && !hasKeptAlive)
            {
                ModGameAssets.AssetResources.KeepGameAssetAlive(gameAssetReference);
                hasKeptAlive = true;
            }
            return ModGameAssets.AssetResources.GetOrLoadGameAsset(gameAssetReference);
        }

        public ModAsyncOperation<ModGameAsset> RequestAssetLoadAsync()
        {
            if (keepAlive && !hasKeptAlive)
            {
                ModGameAssets.AssetResources.KeepGameAssetAlive(gameAssetReference);
                hasKeptAlive = true;
            }
            return ModGameAssets.AssetResources.GetOrLoadGameAssetAsync(gameAssetReference);
        }

        public void Dispose()
        {
            // Clearing the reference makes a second Dispose on the same value do nothing, so the
            // release is issued only once.
            if (keepAlive && gameAssetReference != null)
            {
                ModGameAssets.AssetResources.AllowGameAssetToDie(gameAssetReference);
                gameAssetReference = null;
            }
        }
    }
}
