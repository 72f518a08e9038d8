using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UMod.Shared;
using UMod.Shared.Linker;

namespace UMod.Bridge
{
    /// <summary>
    /// This class implements the interface <see cref="IModAsset"/>, there these
    /// methods are documented, showing the behaviors present.
    /// 
    /// This class represents an asset that belongs to a mod at runtime. When it
    /// is loaded the actual asset is preloaded, sub-assets are created, and relinking
    /// is applied so you can just plug and play. You can also instantantiate
    /// the asset and expect the same relinking behavior as on if it was loaded.
    /// </summary>
    internal sealed partial class ModAsset : IModAsset, IModAssetInfo, IDisposable
    {
        /// <summary>
        /// Id of the mod's asset.
        /// </summary>
        private int assetID = -1;

        /// <summary>
        /// If the asset has an array index [n] this value will contain a value greater than -1.
        /// </summary>
        private int assetIndexValue = -1;

        /// <summary>
        /// Full name of of the mod's asset.
        /// </summary>
        private string fullName = string.Empty;

        /// <summary>
        /// Mod's asset virtual name
        /// </summary>
        private string relativeName = string.Empty;

        /// <summary>
        /// Name of the mod's asset
        /// </summary>
        private string name = string.Empty;

        /// <summary>
        /// File extension of the mod's asset.
        /// </summary>
        private string extension = string.Empty;

        /// <summary>
        /// An asynchronous handler of the bundle that this
        /// asset belongs to. This can be null.
        /// </summary>
        private IModAsyncHandler asyncHandler = null;
        /// <summary>
        /// The mod asset bundle that this asset belongs to.
        /// This provides and asset or assets accessible through
        /// Loadxxx methods.
        /// </summary>
        private AssetBundle assets = null;
        /// <summary>
        /// The object on that provides access to this asset.
        /// </summary>
        private UnityEngine.Object assetObject = null;
        /// <summary>
        /// The sub-assets of the main asset. If there are no sub-assets,
        /// then this should be null to reduce object overhead.
        /// </summary>
        private UnityEngine.Object[] subAssetObjects = null;

        /// <summary>
        /// The type of the asset.
        /// </summary>
        private Type assetType = null;

        #region Properties

        /// <summary>
        /// Gets the id of this asset or will return -1 if none was provided.
        /// </summary>
        public int AssetID { get { return assetID; } }

        /// <summary>
        /// Gets the index of the asset. If the asset does not have an array
        /// index attached, this will be -1.
        /// </summary>
        public int AssetIndexValue { get { return assetIndexValue; } }

        /// <summary>
        /// Gets the full name of this asset.
        /// </summary>
        public string FullName { get { return fullName; } }

        /// <summary>
        /// Gets the relative name of this asset, name all lowercase.
        /// </summary>
        public string RelativeName { get { return relativeName; } }

        /// <summary>
        /// Gets the name of this asset.
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// Gets the extension of this asset.
        /// </summary>
        public string Extension { get { return extension; } }

        /// <summary>
        /// Gets whether or not this asset has been loaded yet.
        /// </summary>
        public bool IsLoaded { get { return assetObject != null; } }

        /// <summary>
        /// Gets whether or not this asset is actually alive. If this             
        /// returns false, then it means the parent mod that created this
        /// is no longer loaded.
        /// </summary>
        public bool IsAlive { get { return assets != null; } }

        /// <summary>
        /// Gets the loaded asset object from this ModAsset, loading it if needed.
        /// </summary>
        public UnityEngine.Object AssetObject { get { return Load(); } }

        /// <summary>
        /// Gets the Type of the asset.
        /// </summary>
        public Type AssetType { get { return assetType; } }
        #endregion

        #region Constructors
        internal ModAsset(IModAsyncHandler asyncHandler, AssetBundle bundle, int assetID, string fullName, string relativeName)
        {
            this.asyncHandler = asyncHandler;
            this.assets = bundle;
            this.assetID = assetID;
            this.relativeName = relativeName;
            this.fullName = fullName;
            this.name = Path.GetFileNameWithoutExtension(fullName);
            this.extension = Path.GetExtension(fullName);
            this.assetIndexValue = ParseArrayIndexing(this.name);
        }
        #endregion Constructors
        
        public override string ToString()
        {
            return string.Format("{0}({1})", GetType().Name, relativeName);
        }

        /// <summary>
        /// Loads the asset synchronously. If the asset has already been loaded, it is returned
        /// to the caller.
        /// </summary>
        /// <remarks>
        /// Note that will will attempt to easy the pain of relinking assets, this will occur for
        /// this method and also <see cref="LoadWithSubAssets"/>.
        /// </remarks>
        public UnityEngine.Object Load(bool allowCaching = true)
        {
            if (!IsAlive)
                throw new ModNotLoadedException(string.Format("The mod owning the asset '{0}' has been unloaded", this.relativeName));

            if (allowCaching)
                if (assetObject != null)
                    return assetObject;

            // Usually used just to acquire anything (textures, materials, etc.) from
            // the mod. This should be preferably used as well instead of LoadWithSubAssets()
            // just to trim a little fat if it's not going to be used.
            assetObject = assets.LoadAsset(fullName);

            // Lets make sure we force relinking on this so triggers actually work for non-instantitated assets.
            if (assetObject != null && assetObject is GameObject)
            {
                // This is a hack to force the linker and relinker areas to occur.
                ModLinker.PreRelinkModObject(assetObject as GameObject, true);
                ModLinker.RelinkModObject(assetObject as GameObject, false, true);
                ModLinkerV2.PreRelinkModObject(assetObject as GameObject, true);
                ModLinkerV2.RelinkModObject(assetObject as GameObject, false, true);
            }


            return assetObject;
        }

        /// <summary>
        /// Loads the asset with its sub-assets synchronously. This will cause an
        /// instance of the asset spawned in the scene, so you SHOULD manually
        /// destroy it once it's not needed.
        /// 
        /// Note that if the asset did not have any child sub-objects, this call
        /// will return an zero-length array, not null.
        /// 
        /// This is typically a more expensive operation, so try and use this method
        /// sparingly. This is used when you need access to everything.
        /// </summary>
        /// <remarks>
        /// Note that will will attempt to ease the pain of relinking assets, this will occur for
        /// this method and also <see cref="Load"/>, both methods will.
        /// </remarks>
        public UnityEngine.Object[] LoadWithSubAssets(bool allowCaching = true)
        {
            if (!IsAlive)
                throw new ModNotLoadedException(string.Format("The mod owning the asset '{0}' has been unloaded", this.relativeName));

            if (allowCaching)
                if (subAssetObjects != null)
                    return subAssetObjects;

            subAssetObjects = assets.LoadAssetWithSubAssets(fullName);
            assetObject = assets.LoadAsset(fullName);

            // Lets make sure we force relinking on this so triggers actually work for non-instantitated assets.
            if (assetObject != null && assetObject is GameObject)
            {
                // This is a hack to force the linker and relinker areas to occur.
                ModLinker.PreRelinkModObject(assetObject as GameObject, true);
                ModLinker.RelinkModObject(assetObject as GameObject, false, true);
                ModLinkerV2.PreRelinkModObject(assetObject as GameObject, true);
                ModLinkerV2.RelinkModObject(assetObject as GameObject, false, true);
            }


            return subAssetObjects;
        }

        /// <summary>
        /// Loads the asset with its sub-assets synchronously (Typed version). This will cause an
        /// instance of the asset spawned in the scene, so you SHOULD manually
        /// destroy it once it's not needed.
        /// 
        /// Note that if the asset did not have any child sub-objects of this type,
        /// this call will return an zero-length array, not null.
        /// 
        /// This is typically a more expensive operation, so try and use this method
        /// sparingly. This is used when you need access to everything.
        /// </summary>
        public T[] LoadWithSubAssets<T>(bool allowCaching = true) where T : UnityEngine.Object
        {
            if (!IsAlive)
                throw new ModNotLoadedException(string.Format("The mod owning the asset '{0}' has been unloaded", this.relativeName));

            if (allowCaching)
                if (subAssetObjects != null)
                    return GetCachedSubAssetsOfType<T>();

            subAssetObjects = assets.LoadAssetWithSubAssets(fullName);
            assetObject = assets.LoadAsset(fullName);

            // Lets make sure we force relinking on this so triggers actually work for non-instantitated assets.
            if (assetObject != null && assetObject is GameObject)
            {
                // This is a hack to force the linker and relinker areas to occur.
                ModLinker.PreRelinkModObject(assetObject as GameObject, true);
                ModLinker.RelinkModObject(assetObject as GameObject, false, true);
                ModLinkerV2.PreRelinkModObject(assetObject as GameObject, true);
                ModLinkerV2.RelinkModObject(assetObject as GameObject, false, true);
            }

            return GetCachedSubAssetsOfType<T>();
        }

        /// <summary>
        /// Loads the asset from the asset bundle asynchronously. If the asset has
        /// already been loaded, an already completed <see cref="ModAsyncOperation"/>
        /// will be returned letting asynchronous code still work as expected.
        /// </summary>
        public ModAsyncOperation<UnityEngine.Object> LoadAsync(bool allowCaching = true)
        {
            if (!IsAlive)
                throw new ModNotLoadedException(string.Format("The mod owning the asset '{0}' has been unloaded", this.relativeName));

            var async = new ModAsyncOperation<UnityEngine.Object>();
            if (allowCaching)
            {
                if (assetObject != null)
                {
                    async.Result = assetObject;
                    async.MarkAsCompleted();
                    return async;
                }
            }

            asyncHandler.RunAsync(WaitForAsyncAssetLoad<UnityEngine.Object>(fullName, async));
            return async;
        }

        /// <summary>
        /// Loads the asset from the asset and all its children asynchronously. If the asset has
        /// already been loaded, an already completed <see cref="ModAsyncOperation"/>
        /// will be returned letting asynchronous code still work as expected. 
        /// </summary>
        /// <remarks>
        /// Note that will will attempt to ease the pain of relinking assets, this will occur for
        /// this method and also <see cref="LoadWithSubAssetsAsync"/>.
        /// </remarks>
        public ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(bool allowCaching = true)
        {
            if (!IsAlive)
                throw new ModNotLoadedException(string.Format("The mod owning the asset '{0}' has been unloaded", this.relativeName));

            var async = new ModAsyncOperation<UnityEngine.Object[]>();
            if (allowCaching)
            {
                if (subAssetObjects != null)
                {
                    async.Result = subAssetObjects;
                    async.MarkAsCompleted();
                    return async;
                }
            }

            asyncHandler.RunAsync(WaitForAsyncAssetWithSubAssetsLoad<UnityEngine.Object>(fullName, async));
            return async;
        }

        /// <summary>
        /// Loads the asset from the asset and all its children asynchronously. If the asset has
        /// already been loaded, an already completed <see cref="ModAsyncOperation"/>
        /// will be returned letting asynchronous code still work as expected.
        /// </summary>
        /// <remarks>
        /// Note that will will attempt to easy the pain of relinking assets, this will occur for
        /// this method and also <see cref="LoadWithSubAssetsAsync"/>.
        /// </remarks>
        public ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(bool allowCaching = true) where T : UnityEngine.Object
        {
            if (!IsAlive)
                throw new ModNotLoadedException(string.Format("The mod owning the asset '{0}' has been unloaded", this.relativeName));

            var async = new ModAsyncOperation<T[]>();
            if (allowCaching)
            {
                if (subAssetObjects != null)
                {
                    async.Result = GetCachedSubAssetsOfType<T>();
                    async.MarkAsCompleted();
                    return async;
                }
            }

            asyncHandler.RunAsync(WaitForAsyncAssetWithSubAssetsLoad<T>(fullName, async));
            return async;
        }
        #region "Instantiation"
        /// <summary>
        /// Instantiates the asset (at position 0, 0, 0 with rotation of 0, 0, 0)
        /// </summary>
        public UnityEngine.Object Instantiate()
        {
            return UnityEngine.Object.Instantiate(AssetObject);
        }

        /// <summary>
        /// Instantiates the asset at the specified position and rotation.
        /// </summary>
        public UnityEngine.Object Instantiate(Vector3 position, Quaternion rotation)
        {
            return UnityEngine.Object.Instantiate(AssetObject, position, rotation);
        }
        #endregion "Instantiation"

        /// <summary>
        /// Disposes the asset, freeing the memory and references held from this object.
        /// You will need to reload the asset (which will likely result in costly I/O).
        /// </summary>
        /// <remarks>
        /// This wont instantly free the asset from memory as there are a lot of generic dependencies
        /// during the GC's collect stage of UnityEngine. Also note that IL2CPP currently holds a ref to meta data
        /// that it never frees, as a result, when you unload a mod, new type instantiation calls will be allocated, not
        /// reused.
        /// </remarks>
        public void Dispose()
        {
            assetObject = null;
            assets = null;
        }

        /// <summary>
        /// Waits for asset load asynchronously. This method is called from a new coroutine
        /// spawned in <see cref="LoadAsync(bool)"/>
        /// </summary>
        private IEnumerator WaitForAsyncAssetLoad<T>(string name, ModAsyncOperation async) where T : UnityEngine.Object
        {
            var request = assets.LoadAssetAsync<T>(name);
            async.Status = "Loading " + name;
            while (!request.isDone)
            {
                async.Progress = request.progress;
                yield return null;
            }

            assetObject = request.asset;
            async.Result = request.asset;
            async.MarkAsCompleted(request.asset != null);
        }

        /// <summary>
        /// Waits for asset load asynchronously. This method is called from a new coroutine
        /// spawned in <see cref="LoadWithSubAssetsAsync{T}(bool)"/>
        /// </summary>
        private IEnumerator WaitForAsyncAssetWithSubAssetsLoad<T>(string name, ModAsyncOperation<T[]> async) where T : UnityEngine.Object
        {
            var request = assets.LoadAssetWithSubAssetsAsync<T>(name);
            async.Status = "Loading " + name;
            while (!request.isDone)
            {
                async.Progress = request.progress;
                yield return null;
            }

            subAssetObjects = request.allAssets;
            assetObject = assets.LoadAsset(name);
            
            // Lets make sure we force relinking on this so triggers actually work for non-instantitated assets.
            if (assetObject != null && assetObject is GameObject)
            {
                // This is used to force relinking if the relinker / linker has never been ran before.
                ModLinker.PreRelinkModObject(assetObject as GameObject, true);
                ModLinker.RelinkModObject(assetObject as GameObject, false, true);
                ModLinkerV2.PreRelinkModObject(assetObject as GameObject, true);
                ModLinkerV2.RelinkModObject(assetObject as GameObject, false, true);
            }
            async.Result = GetCachedSubAssetsOfType<T>();
            async.MarkAsCompleted(subAssetObjects != null);
        }

        /// <summary>
        /// Calculates if the asset is indexed using an array [n] notation in its name.
        /// If no notation was found a value of -1 will be returned. This only works
        /// when there is no leading space between the end of the asset name and the
        /// start of bracket [. Example: "Stone_island_tile[0].prefab"
        /// </summary>
        /// <remarks>
        /// This is used primarily to return assets sorted by index.
        /// </remarks>
        internal static int ParseArrayIndexing(string assetName)
        {
            int arrayIndex = -1;
            try 
            {
                // Pattern: name[n].ext
                int idxBegin = assetName.IndexOf("[");
                int idxEnd = assetName.IndexOf("]");
                if (idxBegin >= 0 && idxEnd >= 0 && idxEnd > idxBegin)
                {
                    var subAssetName = assetName.Substring(idxBegin, idxEnd - idxBegin + 1);
                    var indexText = subAssetName.Trim(new char[] { '[', ']' });
                    if (!int.TryParse(indexText, out arrayIndex))
                        arrayIndex = -1;
                }
            }
            catch
            {
            }

            return arrayIndex;
        }
    }
}
