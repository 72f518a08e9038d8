/*
 * Indexes game assets as a serialized list of entries, each holding a GUID, a relative path and
 * the index it was given when added. Queries by name, path, folder, extension or ID go to a
 * case-insensitive ModAssetsLookup, and GUID queries go to a dictionary. Both are built lazily
 * from the list and reset to null by Clear and AddGameAsset, so the next query rebuilds them.
 * Loading and unloading of the assets themselves go through one static ModGameAssetResources
 * shared by all instances. The Find-based helpers pass the found entry on to load or instantiate
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UMod.Shared;
using UMod.Shared.AssetSharing;
using UMod.Bridge;
using UnityEngine;

namespace UMod.AssetSharing
{
  [Serializable]
  public sealed class ModGameAssets : ModScriptableAsset<ModGameAssets>, IGameAssets, IModAssetsIndex<IGameAsset>
  {
    /// <summary>
    /// Passed to ModAssetsLookup when it is built, so name and path queries ignore case. GUID
    /// lookups still use the dictionary's default case-sensitive ordinal comparison.
    /// </summary>
    public const bool ignoreCase = true;
    private ModAssetsLookup<IGameAsset> assetLookup = null;

    /// <summary>
    /// Created on first access with the fixed folder, so cached assets and reference counts are
    /// common to every index.
    /// </summary>
    private static ModGameAssetResources assetResources;
    internal static ModGameAssetResources AssetResources
    {
      get
      {
        if (assetResources == null)
          assetResources = new ModGameAssetResources(gameAssetResourcesFolder);
        return assetResources;
      }
    }

    /// <summary>
    /// The only serialized state; both lookups are rebuilt from this list.
    /// </summary>
    [SerializeField, HideInInspector]
    private List<ModGameAssetInfo> gameAssetInfos = new List<ModGameAssetInfo>();

    private Dictionary<string, ModGameAssetInfo> guidGameAssetLookup = null;
    private const string gameAssetResourcesFolder = "SharedAssetsDatabase/";

    /// <summary>
    /// Built from the list on first use. Dictionary.Add throws if two entries share a GUID, which
    /// AddGameAsset prevents by returning the existing entry.
    /// </summary>
    internal Dictionary<string, ModGameAssetInfo> GUIDGameAssetLookup
    {
      get
      {
        if (guidGameAssetLookup == null)
        {
          guidGameAssetLookup = new Dictionary<string, ModGameAssetInfo>();

          foreach (var asset in Enumerate())
          {
            guidGameAssetLookup.Add(asset.AssetGUID, asset);
          }
        }
        return guidGameAssetLookup;
      }
    }

    public string GameAssetResourcesFolder { get { return gameAssetResourcesFolder; } }
    public int AssetCount { get { return gameAssetInfos.Count; } }

    /// <summary>
    /// Static because the resource cache is shared; only GUIDs whose reference count is zero are
    /// unloaded.
    /// </summary>
    public static void UnloadUnusedGameAssets()
    {
      AssetResources.UnloadUnusedGameAssets();
    }

    /// <summary>
    /// Empties the index and drops both lookups; the shared asset cache and reference counts are
    /// not touched.
    /// </summary>
    public void Clear()
    {
      gameAssetInfos.Clear();
      assetLookup = null;
      guidGameAssetLookup = null;
    }

    /// <summary>
    /// Returns null for a null or empty path. For a GUID already present it returns the existing
    /// entry unchanged, even if the path differs. A new entry gets the current count as its index:
    /// the fourth asset added to a list of three gets index 3. Indices therefore follow list
    /// positions while entries are added only here.
    /// </summary>
    public IGameAsset AddGameAsset(string assetRelativePath, string assetGUID)
    {
      if (string.IsNullOrEmpty(assetRelativePath))
        return null;
      ModGameAssetInfo assetInfo = gameAssetInfos.Find(a => a.AssetGUID == assetGUID);
      if (assetInfo != null)
        return assetInfo;
      int nextIndex = gameAssetInfos.Count;
      ModGameAssetInfo newAssetInfo = new ModGameAssetInfo(new GameAssetReference(assetGUID), assetRelativePath, nextIndex);
      gameAssetInfos.Add(newAssetInfo);
      assetLookup = null;
      guidGameAssetLookup = null;
      return newAssetInfo;
    }

    internal IEnumerable<ModGameAssetInfo> Enumerate()
    {
      return gameAssetInfos;
    }

    public IGameAsset FindWithReference(GameAssetReference reference)
    {
      return FindWithGUID(reference.AssetGUID);
    }

    /// <summary>
    /// Returns null when the GUID is not indexed.
    /// </summary>
    public IGameAsset FindWithGUID(string assetGUID)
    {
      ModGameAssetInfo assetInfo;
      GUIDGameAssetLookup.TryGetValue(assetGUID, out assetInfo);
      return assetInfo;
    }

    /// <summary>
    /// Each query below builds the lookup on first use and then defers to it; the lookup works on
    /// an array copy of the list made at that moment.
    /// </summary>
    public int AssetNameToID(string nameOrPath)
    {
      InitializeLookup();
      return assetLookup.AssetNameToID(nameOrPath);
    }

    public bool Exists(string nameOrPath)
    {
      InitializeLookup();
      return assetLookup.Exists(nameOrPath);
    }

    public bool ExistsIndexed(string nameOrPath)
    {
      InitializeLookup();
      return assetLookup.ExistsIndexed(nameOrPath);
    }

    public bool Exists(int assetID)
    {
      InitializeLookup();
      return assetLookup.Exists(assetID);
    }

    public IGameAsset Find(string nameOrPath)
    {
      InitializeLookup();
      return assetLookup.Find(nameOrPath);
    }

    public IGameAsset[] FindIndexed(string nameOrPath)
    {
      InitializeLookup();
      return assetLookup.FindIndexed(nameOrPath);
    }

    public IGameAsset Find(int assetID)
    {
      InitializeLookup();
      return assetLookup.Find(assetID);
    }

    public IGameAsset[] FindAll()
    {
      InitializeLookup();
      return assetLookup.FindAll();
    }

    public IGameAsset[] FindAllInFolder(string path)
    {
      InitializeLookup();
      return assetLookup.FindAllInFolder(path);
    }

    public IGameAsset[] FindAllInFolderWithExtension(string path, string extension)
    {
      InitializeLookup();
      return assetLookup.FindAllInFolderWithExtension(path, extension);
    }

    public string[] FindAllNames()
    {
      InitializeLookup();
      return assetLookup.FindAllNames();
    }

    public string[] FindAllRelativeNames()
    {
      InitializeLookup();
      return assetLookup.FindAllRelativeNames();
    }

    public IGameAsset[] FindAllWithExtension(string extension)
    {
      InitializeLookup();
      return assetLookup.FindAllWithExtension(extension);
    }

    public IGameAsset[] FindAllWithName(string name)
    {
      InitializeLookup();
      return assetLookup.FindAllWithName(name);
    }

    /// <summary>
    /// These helpers and the Instantiate overloads find an entry first and return null when none
    /// matches; otherwise the entry does the loading or instantiating.
    /// </summary>
    public UnityEngine.Object GetLoadedAsset(string nameOrPath)
    {
      IGameAsset file = Find(nameOrPath);
      return file == null ? null : file.GetLoadedAsset();
    }

    public UnityEngine.Object GetLoadedAsset(int assetID)
    {
      IGameAsset file = Find(assetID);
      return file == null ? null : file.GetLoadedAsset();
    }

    public T GetLoadedAsset<T>(string nameOrPath) where T : UnityEngine.Object
    {
      IGameAsset file = Find(nameOrPath);
      return file == null ? null : file.GetLoadedAsset<T>();
    }

    public T GetLoadedAsset<T>(int assetID) where T : UnityEngine.Object
    {
      IGameAsset file = Find(assetID);
      return file == null ? null : file.GetLoadedAsset<T>();
    }

    public UnityEngine.Object Instantiate(string nameOrPath)
    {
      IGameAsset file = Find(nameOrPath);
      return file == null ? null : file.Instantiate();
    }

    public UnityEngine.Object Instantiate(string nameOrPath, Vector3 position, Quaternion rotation)
    {
      IGameAsset file = Find(nameOrPath);
      return file == null ? null : file.Instantiate(position, rotation);
    }

    public UnityEngine.Object Instantiate(int assetID)
    {
      IGameAsset file = Find(assetID);
      return file == null ? null : file.Instantiate();
    }

    public UnityEngine.Object Instantiate(int assetID, Vector3 position, Quaternion rotation)
    {
      IGameAsset file = Find(assetID);
      return file == null ? null : file.Instantiate(position, rotation);
    }

    public T Instantiate<T>(string nameOrPath) where T : UnityEngine.Object
    {
      IGameAsset file = Find(nameOrPath);
      return file == null ? null : file.Instantiate<T>();
    }

    public T Instantiate<T>(string nameOrPath, Vector3 position, Quaternion rotation) where T : UnityEngine.Object
    {
      IGameAsset file = Find(nameOrPath);
      return file == null ? null : file.Instantiate<T>(position, rotation);
    }

    public T Instantiate<T>(int assetID) where T : UnityEngine.Object
    {
      IGameAsset file = Find(assetID);
      return file == null ? null : file.Instantiate<T>();
    }

    public T Instantiate<T>(int assetID, Vector3 position, Quaternion rotation) where T : UnityEngine.Object
    {
      IGameAsset file = Find(assetID);
      return file == null ? null : file.Instantiate<T>(position, rotation);
    }
    
    /// <summary>
    /// Rebuilt only when null, which Clear and AddGameAsset force.
    /// </summary>
    private void InitializeLookup()
    {
      if (assetLookup == null)
      {
        assetLookup = new ModAssetsLookup<IGameAsset>(gameAssetInfos.ToArray(), ignoreCase);
      }
    }
  }
}
