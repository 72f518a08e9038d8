/*
 * Caches ModGameAsset objects loaded from Unity's Resources under the path resourcesFolder + GUID,
 * keyed by GUID, and keeps a separate per-GUID reference count. GetOrLoadGameAsset loads at once,
 * and GetOrLoadGameAssetAsync loads in a coroutine run on the shared async handler. Either way the
 * result, null included, is stored in loadedResources. KeepGameAssetAlive and AllowGameAssetToDie
 * raise and lower the count, and UnloadUnusedGameAssets drops every GUID whose count is zero and
 * unloads its asset. Assets that were loaded but never counted are left alone by unloading.
 */
using UnityEngine;
using UMod.Shared.AssetSharing;
using System.Collections;
using System.Collections.Generic;

namespace UMod.AssetSharing
{
  internal class ModGameAssetResources
  {        
    internal Dictionary<string, ModGameAsset> LoadedResources { get { return loadedResources; } }
    internal Dictionary<string, int> ReferencesToResources { get { return referencesToResources; } }
    
    private Dictionary<string, ModGameAsset> loadedResources = new Dictionary<string, ModGameAsset>();
    private Dictionary<string, int> referencesToResources = new Dictionary<string, int>();
    private string resourcesFolder = null;

    internal ModGameAssetResources(string resourcesFolder)
    {
      this.resourcesFolder = resourcesFolder;
    }

    /// <summary>
    /// Counts start at 1 for a new GUID, so two calls leave the count at 2.
    /// </summary>
    public void KeepGameAssetAlive(GameAssetReference gameAssetReference)
    {
      if (referencesToResources.ContainsKey(gameAssetReference.AssetGUID))
      {
        referencesToResources[gameAssetReference.AssetGUID]++;
      }
      else
      {
        referencesToResources.Add(gameAssetReference.AssetGUID, 1);
      }
    }

    /// <summary>
    /// Lowers the count but never below zero, and ignores a GUID that was never kept alive. A zero
    /// entry stays until UnloadUnusedGameAssets runs, so a KeepGameAssetAlive before then revives
    /// it.
    /// </summary>
    public void AllowGameAssetToDie(GameAssetReference gameAssetReference)
    {
      if (referencesToResources.ContainsKey(gameAssetReference.AssetGUID))
      {
        if (referencesToResources[gameAssetReference.AssetGUID] > 0)
          referencesToResources[gameAssetReference.AssetGUID]--;
      }
    }

    public ModGameAsset GetLoadedGameAsset(GameAssetReference gameAssetReference)
    {
      ModGameAsset loadedGameAsset;
      loadedResources.TryGetValue(gameAssetReference.AssetGUID, out loadedGameAsset);
      return loadedGameAsset;
    }

    public ModGameAsset GetOrLoadGameAsset(GameAssetReference gameAssetReference)
    {
      ModGameAsset gameAsset;
      if (!loadedResources.TryGetValue(gameAssetReference.AssetGUID, out gameAsset))
      {
        // A missing resource, or one of another type, yields null. That null is cached, so later
        // calls return null without loading again.
        gameAsset = Resources.Load<ModGameAsset>(resourcesFolder + gameAssetReference.AssetGUID);
        if (loadedResources.ContainsKey(gameAssetReference.AssetGUID))
        {
          loadedResources[gameAssetReference.AssetGUID] = gameAsset;
        }
        else
        {
          loadedResources.Add(gameAssetReference.AssetGUID, gameAsset);
        }
      }
      return gameAsset;
    }

    public ModAsyncOperation<ModGameAsset> GetOrLoadGameAssetAsync(GameAssetReference gameAssetReference)
    {
      ModAsyncOperation<ModGameAsset> asyncOp = new ModAsyncOperation<ModGameAsset>();
      ModGameAsset gameAsset;
      // A cached entry completes the operation at once, passing whether the asset is non-null.
      // Otherwise the caller must wait for the coroutine to complete it.
      if (loadedResources.TryGetValue(gameAssetReference.AssetGUID, out gameAsset))
      {
        asyncOp.Result = gameAsset;
        asyncOp.MarkAsCompleted(gameAsset != null);
      }
      else
      {
        Mod.GetSharedAsyncHandler().RunAsync(
          LoadGameAssetAsyncRoutine(asyncOp, gameAssetReference.AssetGUID)
        );
      }
      return asyncOp;
    }

    public void UnloadUnusedGameAssets()
    {
      // GUIDs are gathered first because a Dictionary cannot be changed while it is enumerated.
      // Example: counts {a:0, b:2} remove only a from both maps and unload its loaded asset.
      Stack<string> removeQueue = new Stack<string>();
      foreach (var pair in referencesToResources)
      {
        if (pair.Value <= 0)
        {
          removeQueue.Push(pair.Key);
        }
      }
      foreach (var guid in removeQueue)
      {
        referencesToResources.Remove(guid);
      }
      while (removeQueue.Count > 0)
      {
        string guid = removeQueue.Pop();
        ModGameAsset gameAsset = loadedResources[guid];
        loadedResources.Remove(guid);
        if (gameAsset != null)
          Resources.UnloadAsset(gameAsset);
      }
    }

    private IEnumerator LoadGameAssetAsyncRoutine(ModAsyncOperation<ModGameAsset> async, string guid)
    {
      ResourceRequest request = Resources.LoadAsync(resourcesFolder + guid);
      yield return request;
      // The as cast turns a resource of another type into null; the cache and result are written
      // only after the request finishes.
      ModGameAsset gameAsset = request.asset as ModGameAsset;
      
      if (loadedResources.ContainsKey(guid))
      {
        loadedResources[guid] = gameAsset;
      }
      else
      {
        loadedResources.Add(guid, gameAsset);
      }
      async.Result = gameAsset;
      async.MarkAsCompleted(gameAsset != null);
    }
  }
}
