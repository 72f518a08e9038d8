using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Definitions.EntityDefinitions;
using ModIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Tests.Mods
{
    /// <summary>
    /// Writes .mod files in the project's format (README "Mods"): ModInfo, one SharedAssets bundle with its meta list and,
    /// optionally, a script assembly (a dll file); and installs workshop mods as mod.io would.
    /// </summary>
    public static class ModFile
    {
        /// <summary>
        /// An asset of the mod: its path below the mod's folder (e.g. "Defs/Rocket.asset"), its type and its field values;
        /// a field of an engine-object type names another asset by its full path. A prefab has its parts instead (Part).
        /// </summary>
        public sealed record Asset(string Path, Type Type, object Fields = null, object Prefab = null);

        public static string AssetPath(string mod, string path) => $"Assets/{mod}/{path}";

        /// <summary>An object of a prefab: its name, its components (Component) and its child objects (Part).</summary>
        public static object Part(string name, object[] components, params object[] children) => new { name, components, children };

        /// <summary>A component of a prefab: its type's full name (an engine, game or mod script type) and its field values.</summary>
        public static object Component(string type, object fields = null) => new { type, fields };

        public static object Component<T>(object fields = null) => Component(typeof(T).FullName, fields);

        /// <summary>A field's reference to the object at this path below the prefab's root ("" for the root), or to its component of the field's type.</summary>
        public static object ObjectAt(string path) => new { @object = path };

        public static string Write(string directory, string name, string identifier, string[] content, Asset[] assets,
            string coreVersion = "2.9.3", string dependency = null, string script = null, string modToolsVersion = "2024.1.0")
        {
            Directory.CreateDirectory(directory);
            string file = Path.Combine(directory, name + ".mod");
            var info = new
            {
                name, version = "1.0.0", author = "Tester", modToolsVersion, coreVersion, unityVersion = Application.unityVersion, content, identifier,
                references = dependency == null ? new object[0] : new object[] { new { name = dependency, version = "1.0.0" } }, @lock = (string)null
            };
            var bundle = new
            {
                assets = assets.Select(a =>
                {
                    JObject entry = JObject.FromObject(a.Prefab ?? new { fields = a.Fields ?? new { } });
                    entry["name"] = AssetPath(name, a.Path);
                    entry["type"] = a.Type.FullName;
                    return entry;
                })
            };

            File.Delete(file);
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                AddEntry(zip, "ModInfo", JsonConvert.SerializeObject(info));
                AddEntry(zip, "SharedAssets", JsonConvert.SerializeObject(bundle));
                AddEntry(zip, "SharedAssetsMeta", JsonConvert.SerializeObject(new { folder = $"Assets/{name}", paths = assets.Select(a => AssetPath(name, a.Path)) }));
                if (script != null)
                {
                    string assembly = Path.GetFileNameWithoutExtension(script);
                    AddEntry(zip, "AssemblyInfo", $$"""[{"name":"{{assembly}}","image":"Assemblies/{{assembly}}.dll","symbols":null}]""");
                    AddEntry(zip, $"Assemblies/{assembly}.dll", File.ReadAllBytes(script));
                }
            }
            return file;
        }

        /// <summary>A map mod: its map definition and, in the scene bundle, the map's own scene.</summary>
        public static string MapMod(string directory, string name, string identifier)
        {
            string file = Write(directory, name, identifier, new[] { "Assets", "Scenes", "MapContent" },
                new[] { new Asset("Map/" + name + ".asset", typeof(MapDefinition), new { _mapName = name, _sceneName = name + "Scene" }) });
            string scene = AssetPath(name, name + "Scene.unity");
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Update))
            {
                AddEntry(zip, "SceneAssets", JsonConvert.SerializeObject(new { scenes = new[] { scene } }));
                AddEntry(zip, "SceneAssetsMeta", JsonConvert.SerializeObject(new { folder = $"Assets/{name}", paths = new[] { scene } }));
            }
            return file;
        }

        /// <summary>A mod with one prop (its prefab named after the prop) and, optionally, startup prefabs (name, sort order).</summary>
        public static string ItemMod(string directory, string name, string identifier, string propId, params (string Name, int SortOrder)[] startupPrefabs)
        {
            var assets = new List<Asset>
            {
                new Asset("Defs/" + propId + ".asset", typeof(PropEntityDefinition), new { _id = propId, _prefabGameObject = AssetPath(name, "Prefabs/" + propId + ".prefab") }),
                new Asset("Prefabs/" + propId + ".prefab", typeof(GameObject))
            };
            foreach (var (prefab, sortOrder) in startupPrefabs)
            {
                assets.Add(new Asset("Prefabs/" + prefab + ".prefab", typeof(GameObject)));
                assets.Add(new Asset("Defs/" + prefab + ".asset", typeof(StartupPrefabDefinition), new { _prefabGameObject = AssetPath(name, "Prefabs/" + prefab + ".prefab"), _sortOrder = sortOrder }));
            }
            return Write(directory, name, identifier, new[] { "Assets" }, assets.ToArray());
        }

        /// <summary>
        /// A mod with one firework, "mod_rocket", whose prefab holds the game's parts and the mod's own RocketBehavior from its script
        /// assembly (tests/FireworksMania.TestMod, built beside the tests).
        /// </summary>
        public static string RocketMod(string directory)
        {
            var rocket = Part("Rocket", new[]
                {
                    Component<NetworkObject>(), Component<Rigidbody>(new { mass = 2f }), Component<BoxCollider>(new { size = new { x = 0.3f, y = 0.6f, z = 0.3f } }),
                    Component("FireworksMania.TestMod.RocketBehavior", new { _fuse = ObjectAt("Fuse"), _thruster = ObjectAt("Thruster"), _explosion = ObjectAt("Explosion") })
                },
                Part("ConnectionPoint", new[] { Component<FuseConnectionPoint>(new { _fuse = ObjectAt("Fuse") }) }),
                Part("Fuse", new[] { Component<Fuse>(new { _connectionPoint = ObjectAt("ConnectionPoint"), _ignitePositionTransform = ObjectAt("Fuse"), _fuseTime = 1f }) }),
                Part("Thruster", new[] { Component<Thruster>() }),
                Part("Explosion", new[] { Component<ExplosionBehavior>() }));
            return Write(directory, "Rockets", "0b02", new[] { "Assets", "Scripts" }, new[]
            {
                new Asset("Defs/Rocket.asset", typeof(FireworkEntityDefinition), new { _id = "mod_rocket", _itemName = "Rocket", _prefabGameObject = AssetPath("Rockets", "Prefabs/Rocket.prefab") }),
                new Asset("Prefabs/Rocket.prefab", typeof(GameObject), Prefab: rocket)
            }, script: Path.Combine(AppContext.BaseDirectory, "FireworksMania.TestMod.dll"));
        }

        /// <summary>Installs a subscribed mod as mod.io would: its profile in the cache; returns its install folder for the .mod files.</summary>
        public static string InstallWorkshopMod(int id, string name, bool isMap = false, ModVisibility visibility = ModVisibility.Public)
        {
            var profile = new ModProfile { id = id, name = name, visibility = visibility, currentBuild = new Modfile { id = id * 10, version = "1.0.0" } };
            if (isMap)
                profile.tags = new[] { new ModTag { name = "Map" } };
            string cache = Directory.CreateDirectory(Path.Combine(DataStorage.CACHE_DIRECTORY, "mods", id.ToString())).FullName;
            File.WriteAllText(Path.Combine(cache, "profile.json"), JsonConvert.SerializeObject(profile));
            LocalUser.SubscribedModIds.Add(id);
            LocalUser.Save();
            return Directory.CreateDirectory(ModIO.ModManager.GetModInstallDirectory(id, id * 10)).FullName;
        }

        private static void AddEntry(ZipArchive zip, string name, string text) => AddEntry(zip, name, Encoding.UTF8.GetBytes(text));

        private static void AddEntry(ZipArchive zip, string name, byte[] data)
        {
            using (Stream stream = zip.CreateEntry(name).Open())
                stream.Write(data, 0, data.Length);
        }
    }
}
