using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Core.Utilities
{
    public static class UnityObjectExtensions
    {
        /// <summary>
        /// Turns a destroyed Unity object into a real null, so ?. and ?? see it as missing.
        /// </summary>
        public static T OrNull<T>(this T obj) where T : UnityEngine.Object
        {
            return obj ? obj : null;
        }

        public static void CheckNotNull<T>(this T reference, UnityEngine.Object context)
        {
            Preconditions.CheckNotNull(reference, $"{typeof(T).Name} reference cannot be null", context);
        }

        public static void CheckNotNull<T>(this T reference, string message, UnityEngine.Object context)
        {
            Preconditions.CheckNotNull(reference, message, context);
        }

        /// <summary>
        /// A spawned network object is despawned (and destroyed) by the server, which removes it
        /// on every peer; a client leaves it to the server. Anything else is destroyed locally.
        /// </summary>
        public static void DestroyOrDespawn(this GameObject gameObject)
        {
            var networkObject = gameObject.GetComponent<NetworkObject>();
            if (networkObject != null && networkObject.IsSpawned)
            {
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
                {
                    networkObject.Despawn(true);
                }

                return;
            }

            Object.Destroy(gameObject);
        }

        public static void SetLayersRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetLayersRecursively(layer);
            }
        }
    }
}
