// Stand-in for Unity's UnityEngine.AssetBundle (a packed set of assets): a bundle is a JSON description {"assets": [{"name", "type", "fields"}], "scenes": [paths]}, a prefab with "components" and "children" (README "Mods"); each asset is created on first load with its field values set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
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
            if (asset is GameObject prefab)
            {
                // Every part is made before any field is set, so that fields can refer to parts of the prefab.
                var fields = new List<(Component, JToken)>();
                AddParts(prefab, description, prefab, fields);
                foreach (var (component, values) in fields)
                    SetFields(component, values, prefab);
            }
            else
                SetFields(asset, description["fields"], null);
            return asset;
        }

        /// <summary>Adds the described components and child objects; a component of a type the engine does not know becomes a MissingScript.</summary>
        private void AddParts(GameObject gameObject, JToken description, GameObject prefab, List<(Component, JToken)> fields)
        {
            foreach (JToken component in description["components"] ?? new JArray())
            {
                Type type = FindType((string)component["type"]);
                if (type != null)
                    fields.Add((gameObject.AddComponent(type), component["fields"]));
                else
                    gameObject.AddComponent<MissingScript>().Keep(this, prefab, (string)component["type"], component["fields"]);
            }
            foreach (JToken child in description["children"] ?? new JArray())
            {
                GameObject childObject = EngineLoop.CreatePrefab((string)child["name"]);
                childObject.transform.SetParent(gameObject.transform, false);
                AddParts(childObject, child, prefab, fields);
            }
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

        internal void SetFields(Object target, JToken values, GameObject prefab)
        {
            foreach (JProperty value in (values as JObject ?? new JObject()).Properties())
                SetField(target, value.Name, value.Value, prefab);
        }

        private void SetField(Object target, string fieldName, JToken value, GameObject prefab)
        {
            FieldInfo field = null;
            for (Type type = target.GetType(); type != null && field == null; type = type.BaseType)
                // An engine component keeps its saved values in properties: their own fields.
                field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    ?? type.GetField($"<{fieldName}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field == null)
            {
                Debug.LogWarning($"The asset '{target.name}' has no field '{fieldName}'");
                return;
            }
            if (!typeof(Object).IsAssignableFrom(field.FieldType))
                field.SetValue(target, value.ToObject(field.FieldType));
            else if (value is JObject part)
            {
                // {"object": path}: the object at that path below the prefab's root ("" is the root), or its component of the field's type.
                string path = (string)part["object"];
                Transform found = path.Length == 0 ? prefab.transform : prefab.transform.Find(path);
                field.SetValue(target, found == null ? null : field.FieldType == typeof(GameObject) ? found.gameObject : found.GetComponent(field.FieldType));
            }
            else
                // A path names another asset of this bundle.
                field.SetValue(target, LoadAsset((string)value));
        }

        /// <summary>A type of the game's build (engine, packages, game); a mod's script assemblies are loaded apart, so their types are not found.</summary>
        private static Type FindType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            return AssemblyLoadContext.Default.Assemblies.Select(assembly => assembly.GetType(typeName)).FirstOrDefault(type => type != null);
        }
    }

    /// <summary>
    /// Stand-in only: a component of a bundle's prefab whose script the engine does not know (a type of a mod's script assembly), as a
    /// missing script keeps it: its type name and field values, until the mod's linker gives it the script (Link).
    /// </summary>
    public sealed class MissingScript : MonoBehaviour
    {
        private AssetBundle m_Bundle;
        private GameObject m_Prefab;
        private JToken m_Fields;

        /// <summary>The full name (namespace and class) of the script's type.</summary>
        public string TypeName { get; private set; }

        internal void Keep(AssetBundle bundle, GameObject prefab, string typeName, JToken fields)
        {
            (m_Bundle, m_Prefab, TypeName, m_Fields) = (bundle, prefab, typeName, fields);
        }

        /// <summary>Gives the script (a component of the script's type added to this object) the kept field values, and goes.</summary>
        public void Link(Component script)
        {
            m_Bundle.SetFields(script, m_Fields, m_Prefab);
            DestroyImmediate(this);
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
