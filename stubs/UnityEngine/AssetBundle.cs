// Stand-in for Unity's UnityEngine.AssetBundle (a packed set of assets): a bundle is a JSON description {"assets": [{"name", "type", "fields"}], "scenes": [paths]}; each asset is created on first load with its field values set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, JObject> m_Assets = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private string[] m_Scenes = new string[0];

        private AssetBundle() { }

        /// <summary>Reads a bundle; null (with an error logged) when the bytes are not a bundle.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                JObject description = JObject.Parse(Encoding.UTF8.GetString(binary));
                var bundle = new AssetBundle();
                foreach (JObject asset in (description["assets"] as JArray ?? new JArray()).OfType<JObject>())
                    bundle.m_Assets[(string)asset["name"]] = asset;
                bundle.m_Scenes = (description["scenes"] ?? new JArray()).Select(scene => (string)scene).ToArray();
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError($"The asset bundle could not be read: {e.Message}");
                return null;
            }
        }

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;

        /// <summary>Asset paths in lower case, as Unity gives them.</summary>
        public string[] GetAllAssetNames() => m_Assets.Keys.Select(name => name.ToLowerInvariant()).ToArray();

        public string[] GetAllScenePaths() => (string[])m_Scenes.Clone();

        /// <summary>The asset with this path (any case), created once; null when the bundle has none.</summary>
        public Object LoadAsset(string name)
        {
            if (name == null || !m_Assets.TryGetValue(name, out JObject description))
                return null;
            if (m_Loaded.TryGetValue(name, out Object loaded) && loaded != null)
                return loaded;

            Type type = FindType((string)description["type"]);
            if (type == null || !typeof(Object).IsAssignableFrom(type))
            {
                Debug.LogError($"The asset '{name}' has an unknown type '{description["type"]}'");
                return null;
            }

            // A GameObject in a bundle is a prefab: an asset in no scene.
            Object asset = type == typeof(GameObject) ? EngineLoop.CreatePrefab(name) : typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(name);
            m_Loaded[name] = asset;
            foreach (JProperty field in (description["fields"] as JObject ?? new JObject()).Properties())
                SetField(asset, field.Name, field.Value);
            return asset;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name) as T;

        public Object[] LoadAssetWithSubAssets(string name)
        {
            Object asset = LoadAsset(name);
            return asset != null ? new[] { asset } : new Object[0];
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => AssetBundleRequest.Completed(LoadAssetWithSubAssets(name).OfType<T>().ToArray());

        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object => AssetBundleRequest.Completed(LoadAssetWithSubAssets(name).OfType<T>().ToArray());

        /// <summary>Drops the bundle; with unloadAllLoadedObjects its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in m_Loaded.Values)
                    if (asset != null) DestroyImmediate(asset);
            m_Loaded.Clear();
            m_Assets.Clear();
            m_Scenes = new string[0];
        }

        private void SetField(Object asset, string fieldName, JToken value)
        {
            FieldInfo field = null;
            for (Type type = asset.GetType(); type != null && field == null; type = type.BaseType)
                field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field == null)
            {
                Debug.LogWarning($"The asset '{asset.name}' has no field '{fieldName}'");
                return;
            }
            // A reference to an engine object names another asset of this bundle.
            field.SetValue(asset, typeof(Object).IsAssignableFrom(field.FieldType) ? LoadAsset((string)value) : value.ToObject(field.FieldType));
        }

        private static Type FindType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            return Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(typeName)).FirstOrDefault(type => type != null);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;
        public Object[] allAssets { get; private set; } = new Object[0];

        internal static AssetBundleRequest Completed(Object[] assets)
        {
            var request = new AssetBundleRequest { allAssets = assets };
            request.Complete();
            return request;
        }
    }
}
