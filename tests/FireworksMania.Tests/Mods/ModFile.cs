using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Definitions.EntityDefinitions;
using ModIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace FireworksMania.Tests.Mods
{
    /// <summary>
    /// Writes .mod files in the project's format (README "Mods"): ModInfo, one SharedAssets bundle with its meta list and,
    /// optionally, a script assembly; and installs workshop mods as mod.io would.
    /// </summary>
    public static class ModFile
    {
        /// <summary>
        /// An asset of the mod: its path below the mod's folder (e.g. "Defs/Rocket.asset"), its type and its field values;
        /// a field of an engine-object type names another asset by its full path.
        /// </summary>
        public sealed record Asset(string Path, Type Type, object Fields = null);

        public static string AssetPath(string mod, string path) => $"Assets/{mod}/{path}";

        public static string Write(string directory, string name, string identifier, string[] content, Asset[] assets,
            string coreVersion = "2.9.3", string dependency = null, Assembly script = null, string modToolsVersion = "2024.1.0")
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
                assets = assets.Select(a => new { name = AssetPath(name, a.Path), type = a.Type.AssemblyQualifiedName, fields = JObject.FromObject(a.Fields ?? new { }) })
            };

            File.Delete(file);
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                AddEntry(zip, "ModInfo", JsonConvert.SerializeObject(info));
                AddEntry(zip, "SharedAssets", JsonConvert.SerializeObject(bundle));
                AddEntry(zip, "SharedAssetsMeta", JsonConvert.SerializeObject(new { folder = $"Assets/{name}", paths = assets.Select(a => AssetPath(name, a.Path)) }));
                if (script != null)
                {
                    AddEntry(zip, "AssemblyInfo", """[{"name":"Probe","image":"Assemblies/Probe.dll","symbols":null}]""");
                    AddEntry(zip, "Assemblies/Probe.dll", File.ReadAllBytes(script.Location));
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
