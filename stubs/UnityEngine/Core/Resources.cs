// Stand-in for Unity's UnityEngine.Resources: prefabs and assets registered by the host (stubs/Player) or a test, and files under 003_FireworksMania/Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static string s_Folder;

        /// <summary>Stand-in only: the data folder, 003_FireworksMania/Resources, found above the running program.</summary>
        public static string Folder
        {
            get
            {
                if (s_Folder != null) return s_Folder;
                foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                {
                    for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    {
                        string candidate = Path.Combine(dir.FullName, "003_FireworksMania", "Resources");
                        if (Directory.Exists(candidate)) return s_Folder = candidate;
                    }
                }
                return s_Folder = "";
            }
        }

        /// <summary>Stand-in only: registers a prefab (an asset GameObject holding the given components) under a Resources path.</summary>
        public static GameObject RegisterPrefab(string path, params Type[] componentTypes)
        {
            GameObject prefab = EngineLoop.CreatePrefab(Path.GetFileName(path));
            foreach (Type type in componentTypes) prefab.AddComponent(type);
            s_Registered[path] = prefab;
            return prefab;
        }

        /// <summary>Stand-in only: registers an asset under a Resources path.</summary>
        public static void Register(string path, Object asset) => s_Registered[path] = asset;

        internal static void Reset() => s_Registered.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Registered.TryGetValue(path, out Object asset) && asset) return Matching(asset, systemTypeInstance);
            string file = FindFile(path);
            // A file is read and a new object built on every call, whereas Unity returns the same
            // loaded instance for repeated loads of one path.
            return file == null ? null : FromFile(file, systemTypeInstance, false);
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/');
            var result = new List<Object>();
            foreach (var pair in s_Registered)
            {
                if (prefix.Length == 0 || pair.Key.Equals(prefix, StringComparison.OrdinalIgnoreCase) || pair.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                {
                    Object match = Matching(pair.Value, systemTypeInstance);
                    if (match != null) result.Add(match);
                }
            }
            string folder = Path.Combine(Folder, prefix);
            if (Folder.Length > 0 && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    Object loaded = FromFile(file, systemTypeInstance, true);
                    if (loaded != null) result.Add(loaded);
                }
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            EngineLoop.AddFrameCallback(() =>
            {
                request.m_Asset = Load(path, type);
                request.Complete();
                return false;
            });
            return request;
        }

        /// <summary>
        /// Empty here; in Unity the asset is unloaded from memory and read again from disk when
        /// next used.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Completes before it is returned and unloads nothing, while Unity's call runs over
            // later frames and frees assets that nothing references.
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        private static Object Matching(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        private static string FindFile(string path)
        {
            if (Folder.Length == 0) return null;
            string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A .json file is a ScriptableObject of the type its "$type" names (of the requested type when it names none and one
        /// file is asked for); any other file is a TextAsset.</summary>
        private static Object FromFile(string file, Type type, bool requireTypeName)
        {
            string text = File.ReadAllText(file);
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && Path.GetExtension(file) == ".json")
            {
                JObject json = JObject.Parse(text);
                Type concrete = type;
                string typeName = (string)json["$type"];
                if (typeName == null && requireTypeName) return null;
                if (typeName != null)
                {
                    concrete = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                    json.Remove("$type");
                }
                if (concrete == null || concrete.IsAbstract || !type.IsAssignableFrom(concrete)) return null;
                ScriptableObject instance = ScriptableObject.Create(concrete, true);
                JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new SerializedFieldsResolver() }).Populate(json.CreateReader(), instance);
                asset = instance;
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(text);
            }
            else
            {
                return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        /// <summary>Reads and writes what Unity serializes: public fields and [SerializeField] fields.</summary>
        internal class SerializedFieldsResolver : DefaultContractResolver
        {
            protected override List<System.Reflection.MemberInfo> GetSerializableMembers(Type objectType) =>
                SerializedFields.SerializedFieldsOf(objectType).Cast<System.Reflection.MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
