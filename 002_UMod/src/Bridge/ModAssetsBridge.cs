using UnityEngine;
using System.IO;

namespace UMod.Bridge
{
    /// <summary>
    /// This abstract class implements the IModAssets interface. Only the asset source
    /// must be provided by derived classes; lookups are performed on those assets.
    /// 
    /// This class acts an intermediate between the internal assets of a mod, and the destination
    /// within the game like static references and prefab factories.
    /// </summary>
    internal abstract class ModAssetsBridge : IModAssets, IModAssetsIndex<IModAsset>, System.IDisposable
    {
        public const bool ignoreCase = true;                // True if asset names should ignore case.
        protected abstract IModAsset[] AssetSources { get; }// Source of all in-bundle assets.

        /// <summary>
        /// Returns true if we can load assets.
        /// </summary>
        public bool CanLoadAssets { get { return true; } }

        /// <summary>
        /// Total assets the mod has.
        /// </summary>
        public int AssetCount { get { return AssetSources.Length; } }

        // Used to perform quick lookups of structured or non-structured name-to-assets.
        private ModAssetsLookup<IModAsset> assetLookup = null;

        /// <summary>
        /// Converts the given path or filename of the asset into its internal asset id. If the asset
        /// does not have an asset id (-1) will be returned. Otherwise a positive number representing
        /// the asset id will be returned.
        /// </summary>
        public int AssetNameToID(string nameOrPath)
        {
            InitializeLookup();
            return assetLookup.AssetNameToID(nameOrPath);
        }

        /// <summary>
        /// Returns true if an asset with the given name or path exists.
        /// </summary>
        public bool Exists(string nameOrPath)
        {
            InitializeLookup();
            return assetLookup.Exists(nameOrPath);
        }

        /// <summary>
        /// Returns true if this object contains an asset that was indexed with an array indexed operator [n].
        /// </summary>
        public bool ExistsIndexed(string nameOrPath)
        {
            InitializeLookup();
            return assetLookup.ExistsIndexed(nameOrPath);
        }

        /// <summary>
        /// Returns true if an asset with the given id exists.
        /// </summary>
        public bool Exists(int assetID)
        {
            InitializeLookup();
            return assetLookup.Exists(assetID);
        }

        /// <summary>
        /// Gets all asset names (file only, no directory) from the mod.
        /// The true name of the asset is represented by the following: "FullPath/Name.extension".
        /// </summary>
        public string[] FindAllNames()
        {
            InitializeLookup();
            return assetLookup.FindAllNames();
        }

        /// <summary>
        /// Gets all asset names with a relative path from the mod.
        /// The true name of the asset is represented by the following: "FullPath/Name.extension".
        /// </summary>
        public string[] FindAllRelativeNames()
        {
            InitializeLookup();
            return assetLookup.FindAllRelativeNames();
        }

        /// <summary>
        /// Returns all assets currently contained in this instance.
        /// </summary>
        public IModAsset[] FindAll()
        {
            InitializeLookup();
            return assetLookup.FindAll();
        }

        /// <summary>
        /// Returns all assets from all folders with the given name (without extension).
        /// </summary>
        public IModAsset[] FindAllWithName(string name)
        {
            InitializeLookup();
            return assetLookup.FindAllWithName(name);
        }

        /// <summary>
        /// Returns all assets from all folders with the given extension.
        /// </summary>
        public IModAsset[] FindAllWithExtension(string extension)
        {
            InitializeLookup();
            return assetLookup.FindAllWithExtension(extension);
        }

        /// <summary>
        /// Returns all assets with the path contained within path.
        /// For example: FindAllInFolder("abc/xyz") would return all
        /// files with abc/xyz/file.xyz
        /// </summary>
        public IModAsset[] FindAllInFolder(string path)
        {
            InitializeLookup();
            return assetLookup.FindAllInFolder(path);
        }

        /// <summary>
        /// Returns all assets with the path contained within path and with the given file extension.
        /// For example: FindAllInFolder("abc/xyz", ".txt") would return all
        /// files with abc/xyz/file.txt
        /// </summary>
        /// <returns>The in folder with extension.</returns>
        /// <param name="path">Path.</param>
        /// <param name="extension">Extension.</param>
        public IModAsset[] FindAllInFolderWithExtension(string path, string extension)
        {
            InitializeLookup();
            return assetLookup.FindAllInFolderWithExtension(path, extension);
        }

        /// <summary>
        /// Find an asset with a given name or path.
        /// You can also add a leading slash: FindAsset("GameMenu/High.ogg") = FindAsset("/GameMenu/High.ogg")
        /// </summary>
        public IModAsset Find(string nameOrPath)
        {
            InitializeLookup();
            return assetLookup.Find(nameOrPath);
        }

        /// <summary>
        /// Find asset(s) with a given name or path. Asset names are required here, they have form:
        /// myasset[0], myasset[1] or myasset[2] would be example names. Asset names must be the
        /// the full name or nothing is returned.
        /// </summary>
        public IModAsset[] FindIndexed(string nameOrPath)
        {
            InitializeLookup();
            return assetLookup.FindIndexed(nameOrPath);
        }

        /// <summary>
        /// Finds an asset with the matching id.
        /// </summary>
        public IModAsset Find(int assetID)
        {
            InitializeLookup();
            return assetLookup.Find(assetID);
        }

        /// <summary>
        /// Loads and returns an asset (with type object). This can be null if the asset was not found.
        /// </summary>
        public UnityEngine.Object Load(string nameOrPath)
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return null;
            return asset.Load();
        }

        /// <summary>
        /// Loads and returns an asset (with type object). This can be null if the asset was not found.
        /// </summary>
        public UnityEngine.Object Load(int assetID)
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return null;
            return asset.Load();
        }

        /// <summary>
        /// Loads and returns an asset. This can be null if the asset was not found. If the asset
        /// cannot be casted into the given type an exception will be thrown.
        /// </summary>
        public T Load<T>(string nameOrPath) where T : UnityEngine.Object
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return null;
            return asset.Load<T>();
        }

        /// <summary>
        /// Loads and returns an asset. This can be null if the asset was not found. If the asset
        /// cannot be casted into the given type an exception will be thrown.
        /// </summary>
        public T Load<T>(int assetID) where T : UnityEngine.Object
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return null;
            return asset.Load<T>();
        }

        /// <summary>
        /// Loads and returns an asset. This can be null if the asset was not found. If the asset
        /// cannot be casted into the given type an exception will be thrown.
        /// </summary>
        public UnityEngine.Object[] LoadWithSubAssets(string nameOrPath)
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return null;
            return asset.LoadWithSubAssets();
        }

        /// <summary>
        /// Loads and returns an asset. This can be null if the asset was not found. If the asset
        /// cannot be casted into the given type an exception will be thrown.
        /// </summary>
        public UnityEngine.Object[] LoadWithSubAssets(int assetID)
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return null;
            return asset.LoadWithSubAssets();
        }

        /// <summary>
        /// Loads and returns an asset. This can be null if the asset was not found. If the asset
        /// cannot be casted into the given type an exception will be thrown.
        /// </summary>
        public T[] LoadWithSubAssets<T>(string nameOrPath) where T : UnityEngine.Object
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return null;
            return asset.LoadWithSubAssets<T>();
        }

        /// <summary>
        /// Loads and returns an asset. This can be null if the asset was not found. If the asset
        /// cannot be casted into the given type an exception will be thrown.
        /// </summary>
        public T[] LoadWithSubAssets<T>(int assetID) where T : UnityEngine.Object
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return null;
            return asset.LoadWithSubAssets<T>();
        }

        /// <summary>
        /// Loads an asset asynchronously.
        /// </summary>
        public ModAsyncOperation LoadAsync(string nameOrPath)
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return ModAsyncOperation.Error("Asset not found");
            return asset.LoadAsync();
        }

        /// <summary>
        /// Loads an asset asynchronously.
        /// </summary>
        public ModAsyncOperation LoadAsync(int assetID)
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return ModAsyncOperation.Error("Asset not found");
            return asset.LoadAsync();
        }

        /// <summary>
        /// Loads an asset asynchronously.
        /// </summary>
        public ModAsyncOperation<T> LoadAsync<T>(string nameOrPath) where T : UnityEngine.Object
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return ModAsyncOperation<T>.Error("Asset not found");
            return asset.LoadAsync<T>();
        }

        /// <summary>
        /// Loads an asset asynchronously.
        /// </summary>
        public ModAsyncOperation<T> LoadAsync<T>(int assetID) where T : UnityEngine.Object
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return ModAsyncOperation<T>.Error("Asset not found");
            return asset.LoadAsync<T>();
        }

        /// <summary>
        /// Loads an asset asynchronously.
        /// </summary>
        public ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(string nameOrPath)
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return ModAsyncOperation<UnityEngine.Object[]>.Error("Asset not found");
            return asset.LoadWithSubAssetsAsync();
        }

        /// <summary>
        /// Loads an asset asynchronously.
        /// </summary>
        public ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(int assetID)
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return ModAsyncOperation<UnityEngine.Object[]>.Error("Asset not found");
            return asset.LoadWithSubAssetsAsync();
        }

        /// <summary>
        /// Loads an asset asynchronously.
        /// </summary>
        public ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(string nameOrPath) where T : UnityEngine.Object
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return ModAsyncOperation<T[]>.Error("Asset not found");
            return asset.LoadWithSubAssetsAsync<T>();
        }

        /// <summary>
        /// Loads an asset asynchronously.
        /// </summary>
        public ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(int assetID) where T : UnityEngine.Object
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return ModAsyncOperation<T[]>.Error("Asset not found");
            return asset.LoadWithSubAssetsAsync<T>();
        }

        /// <summary>
        /// Instantiate an asset at the root scene node.
        /// </summary>
        public UnityEngine.Object Instantiate(string nameOrPath)
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return null;
            return asset.Instantiate();
        }

        /// <summary>
        /// Instantiate an asset at an arbitrary position and rotation.
        /// </summary>
        public UnityEngine.Object Instantiate(string nameOrPath, Vector3 position, Quaternion rotation)
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return null;
            return asset.Instantiate(position, rotation);
        }

        /// <summary>
        /// Instantiate an asset at the root scene node.
        /// </summary>
        public UnityEngine.Object Instantiate(int assetID)
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return null;
            return asset.Instantiate();
        }

        /// <summary>
        /// Instantiate an asset at an arbitrary position and rotation.
        /// </summary>
        public UnityEngine.Object Instantiate(int assetID, Vector3 position, Quaternion rotation)
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return null;
            return asset.Instantiate(position, rotation);
        }

        /// <summary>
        /// Instantiate an asset at the root scene node (typed version).
        /// </summary>
        public T Instantiate<T>(string nameOrPath) where T : UnityEngine.Object
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return null;
            return asset.Instantiate<T>();
        }

        /// <summary>
        /// Instantiate an asset at an arbitrary position and rotation.
        /// </summary>
        public T Instantiate<T>(string nameOrPath, Vector3 position, Quaternion rotation) where T : UnityEngine.Object
        {
            IModAsset asset = Find(nameOrPath);
            if (asset == null) return null;
            return asset.Instantiate<T>(position, rotation);
        }

        /// <summary>
        /// Instantiate an asset at the root scene node (typed version).
        /// </summary>
        public T Instantiate<T>(int assetID) where T : UnityEngine.Object
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return null;
            return asset.Instantiate<T>();
        }

        /// <summary>
        /// Instantiate an asset at an arbitrary position and rotation.
        /// </summary>
        public T Instantiate<T>(int assetID, Vector3 position, Quaternion rotation) where T : UnityEngine.Object
        {
            IModAsset asset = Find(assetID);
            if (asset == null) return null;
            return asset.Instantiate<T>(position, rotation);
        }

        /// <summary>
        /// Disposes the assets, freeing the memory and references held from these assets.
        /// You will need to reload any assets you freed (which will likely result in costly I/O).
        /// </summary>
        /// <remarks>
        /// This wont instantly free the asset from memory as there are a lot of generic dependencies
        /// during the GC's collect stage of UnityEngine. Also note that IL2CPP currently holds a ref to meta data
        /// that it never frees, as a result, when you unload a mod, new type instantiation calls will be allocated, not
        /// reused.
        /// </remarks>
        public void Dispose()
        {
            foreach(ModAsset asset in AssetSources)
                asset.Dispose();
        }

        /// <summary>
        /// Lazily initialize our asset lookup class.
        /// </summary>
        private void InitializeLookup()
        {
            if (assetLookup == null)
            {
                assetLookup = new ModAssetsLookup<IModAsset>(AssetSources, ignoreCase);
            }
        }
    }
}
