using System.Linq;
using UnityEngine;

namespace UMod.Bridge
{
    /// <summary>
    /// The typed members of <see cref="ModAsset"/>.
    /// </summary>
    internal sealed partial class ModAsset
    {
        /// <summary>
        /// Loads the asset as T; throws InvalidCastException when it is not a T.
        /// </summary>
        public T Load<T>() where T : UnityEngine.Object
        {
            return (T)Load();
        }

        /// <inheritdoc cref="LoadAsync(bool)"/>
        public ModAsyncOperation<T> LoadAsync<T>() where T : UnityEngine.Object
        {
            if (!IsAlive)
                throw new ModNotLoadedException(string.Format("The mod owning the asset '{0}' has been unloaded", this.relativeName));

            var async = new ModAsyncOperation<T>();
            if (assetObject != null)
            {
                async.Result = (T)assetObject;
                async.MarkAsCompleted();
                return async;
            }

            asyncHandler.RunAsync(WaitForAsyncAssetLoad<T>(fullName, async));
            return async;
        }

        public T Instantiate<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.Instantiate(Load<T>());
        }

        public T Instantiate<T>(Vector3 position, Quaternion rotation) where T : UnityEngine.Object
        {
            return UnityEngine.Object.Instantiate(Load<T>(), position, rotation);
        }

        /// <summary>
        /// The loaded sub-assets that are a T; empty when none are loaded.
        /// </summary>
        private T[] GetCachedSubAssetsOfType<T>() where T : UnityEngine.Object
        {
            return subAssetObjects == null ? new T[0] : subAssetObjects.OfType<T>().ToArray();
        }
    }
}
