/*
 * Connects serialized game-asset references to game assets shared through the active ModGameAssets
 * set. Initialize subscribes to GameAssetReference's resolve and release events. A resolve looks
 * up the reference's GUID, gets the loaded asset and its load request, pushes that request onto a
 * per-GUID stack and hands the asset to the callback. A release pops and disposes one request for
 * that GUID, so resolves and releases pair up per GUID.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using UMod.AssetSharing;
using UMod.Shared;
using UMod.Shared.AssetSharing;

namespace UMod.Scripting
{
    internal static class GameMasterDomain
    {
        /// <summary>
        /// Guards Initialize so the handlers are subscribed once; subscribing twice would push two
        /// requests for each resolve.
        /// </summary>
        private static bool isInitialized = false;
        private static ModGameAssets sharedAssets = null;
        /// <summary>
        /// Holds one pushed request for each successful resolve of a GUID; the entry is removed
        /// once its stack empties.
        /// </summary>
        private static Dictionary<string, Stack<ModGameAssetLoadRequest>> aliveLoadRequests = new Dictionary<string, Stack<ModGameAssetLoadRequest>>();

        public static void Initialize()
        {
            if (isInitialized)
                return;
            sharedAssets = ModGameAssets.Active;
            GameAssetReference.onResolveReference += OnResolveGameAssetReference;
            GameAssetReference.onReleaseReference += OnReleaseGameAssetReference;
            isInitialized = true;
        }

        public static IEnumerable<MonoBehaviour> FindAllScriptInstances()
        {
            return GameObject.FindObjectsOfType<MonoBehaviour>();
        }

        private static void OnResolveGameAssetReference(GameAssetReference reference, Action<UnityEngine.Object> callback)
        {
            ModGameAssetInfo assetInfo;
            if (sharedAssets.GUIDGameAssetLookup.TryGetValue(reference.AssetGUID, out assetInfo))
            {
                // A null callback skips loading, so a known GUID with no callback still logs the
                // warning below.
                if (callback != null) {
                    ModGameAssetLoadRequest loadRequest;
                    var asset = assetInfo.GetLoadedAsset(out loadRequest);
                    if (!aliveLoadRequests.ContainsKey(assetInfo.AssetGUID)) {
                        aliveLoadRequests.Add(assetInfo.AssetGUID, new Stack<ModGameAssetLoadRequest>());
                    }
                    aliveLoadRequests[assetInfo.AssetGUID].Push(loadRequest);

                    callback.Invoke(asset);
                    return;
                }
            }

            Log.Warning(typeof(GameMasterDomain), "Failed to relink game asset with guid '", reference.AssetGUID, "'. Does the game asset exist?");
        }
        private static void OnReleaseGameAssetReference(GameAssetReference reference)
        {
            Stack<ModGameAssetLoadRequest> loadRequests;
            if(aliveLoadRequests.TryGetValue(reference.AssetGUID, out loadRequests))
            {
                // A release for a GUID with no live requests does nothing.
                if(loadRequests.Count > 0)
                    loadRequests.Pop().Dispose();
                if (loadRequests.Count == 0)
                {
                    aliveLoadRequests.Remove(reference.AssetGUID);
                }
            }
        }

    }
}
