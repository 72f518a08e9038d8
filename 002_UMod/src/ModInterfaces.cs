using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// A host that runs one mod. Handed to mod scripts through their host context.
    /// </summary>
    public interface IModHost
    {
    }

    /// <summary>
    /// Names and ids of one asset or scene of a mod.
    /// </summary>
    public interface IModAssetInfo
    {
        int AssetID { get; }

        /// <summary>
        /// n for an asset named "name[n]", otherwise -1.
        /// </summary>
        int AssetIndexValue { get; }

        string FullName { get; }

        string RelativeName { get; }

        string Name { get; }

        string Extension { get; }
    }

    /// <summary>
    /// Lookups over a set of assets by name, path, folder, extension, index or id.
    /// </summary>
    public interface IModAssetsIndex<T> where T : IModAssetInfo
    {
        int AssetNameToID(string assetNameOrPath);

        bool Exists(string nameOrPath);

        bool ExistsIndexed(string nameOrPath);

        bool Exists(int assetID);

        string[] FindAllNames();

        string[] FindAllRelativeNames();

        T[] FindAll();

        T[] FindAllWithName(string name);

        T[] FindAllWithExtension(string extension);

        T[] FindAllInFolder(string path);

        T[] FindAllInFolderWithExtension(string path, string extension);

        T Find(string nameOrPath);

        T[] FindIndexed(string nameOrPath);

        T Find(int assetID);
    }

    /// <summary>
    /// One asset of a mod, loaded on first use.
    /// </summary>
    public interface IModAsset : IModAssetInfo
    {
        UnityEngine.Object AssetObject { get; }

        bool IsLoaded { get; }

        bool IsAlive { get; }

        Type AssetType { get; }

        UnityEngine.Object Load(bool allowCaching = true);

        T Load<T>() where T : UnityEngine.Object;

        UnityEngine.Object[] LoadWithSubAssets(bool allowCaching = true);

        T[] LoadWithSubAssets<T>(bool allowCaching = true) where T : UnityEngine.Object;

        ModAsyncOperation<UnityEngine.Object> LoadAsync(bool allowCaching = true);

        ModAsyncOperation<T> LoadAsync<T>() where T : UnityEngine.Object;

        ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(bool allowCaching = true);

        ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(bool allowCaching = true) where T : UnityEngine.Object;

        UnityEngine.Object Instantiate();

        UnityEngine.Object Instantiate(Vector3 position, Quaternion rotation);

        T Instantiate<T>() where T : UnityEngine.Object;

        T Instantiate<T>(Vector3 position, Quaternion rotation) where T : UnityEngine.Object;
    }

    /// <summary>
    /// The assets of a mod (and, for shared assets, of the mods it references).
    /// </summary>
    public interface IModAssets : IModAssetsIndex<IModAsset>
    {
        int AssetCount { get; }
    }

    /// <summary>
    /// One scene of a mod.
    /// </summary>
    public interface IModScene : IModAssetInfo
    {
        bool IsLoaded { get; }

        bool IsAlive { get; }

        void Load(bool additive = false);

        ModAsyncOperation LoadAsync(bool additive = false);

        void Dispose();
    }

    /// <summary>
    /// The scenes of a mod (and, for shared scenes, of the mods it references).
    /// </summary>
    public interface IModScenes : IModAssetsIndex<IModScene>
    {
        bool CanLoadScenes { get; }

        int SceneCount { get; }

        IModScene DefaultScene { get; }

        void Load(string nameOrPath, bool additive = false);

        void Load(int sceneID, bool additive = false);

        ModAsyncOperation LoadAsync(string nameOrPath, bool additive = false);

        ModAsyncOperation LoadAsync(int sceneID, bool additive = false);

        void Dispose();
    }

    /// <summary>
    /// What the game allows mod scripts to do.
    /// </summary>
    public interface IModSecurity
    {
        bool CanLoadAssets { get; }

        bool CanLoadScenes { get; }
    }

    /// <summary>
    /// Values a mod keeps between runs, by key.
    /// </summary>
    public interface IModPersistentData
    {
        bool IsDirty { get; }

        bool HasData { get; }

        IEnumerable<string> AllKeys { get; }

        void ClearAll();

        bool Exists(string key);

        void SaveBool(string key, bool value);

        void SaveFloat(string key, float value);

        void SaveInt(string key, int value);

        void SaveString(string key, string value);

        bool LoadBool(string key, bool errorValue = false);

        float LoadFloat(string key, float errorValue = 0);

        int LoadInt(string key, int errorValue = 0);

        string LoadString(string key, string errorValue);

        void SerializeFile(string filePath);

        void DeserializeFile(string filePath);
    }

    /// <summary>
    /// The log a mod writes to.
    /// </summary>
    public interface IModDebug
    {
        void LogMessage(string message);

        void LogMessage(string format, params object[] args);

        void LogWarning(string message);

        void LogWarning(string format, params object[] args);

        void LogError(string message);

        void LogError(string format, params object[] args);

        void LogException(Exception e);
    }
}
