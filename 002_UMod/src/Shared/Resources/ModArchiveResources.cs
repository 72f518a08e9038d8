using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UMod.Shared.Resources
{
    /// <summary>
    /// A part of a mod read from its archive.
    /// </summary>
    public abstract class ModArchiveResource
    {
        /// <summary>
        /// Why reading the part failed, or null when it was read.
        /// </summary>
        public Exception LoadException { get; private set; }

        internal void Read(ModArchive archive, string entryName)
        {
            LoadException = null;

            try
            {
                Load(archive, archive.ReadEntry(entryName));
            }
            catch (Exception e)
            {
                LoadException = e;
            }
        }

        protected abstract void Load(ModArchive archive, byte[] data);

        protected static string ReadText(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }

    /// <summary>
    /// The ModInfo entry:
    /// {"name", "version", "author", "modToolsVersion", "coreVersion", "unityVersion",
    ///  "content": ["Assets", "Scenes", "Scripts", "MapContent"], "identifier": "hex bytes",
    ///  "references": [{"name", "version"}], "lock": "game lock key" or null}.
    /// </summary>
    public sealed class ModInfoResource : ModArchiveResource, IModInfo
    {
        private ModNameInfo nameInfo = new ModNameInfo(string.Empty, string.Empty);
        private IModNameInfo[] referenceInfo = new IModNameInfo[0];
        private ModContentMask contentMask = ModContentMask.None;
        private ModIdentifier identifier = new ModIdentifier(null);

        public IModNameInfo NameInfo { get { return nameInfo; } }

        public string ModAuthor { get; private set; }

        public string ModToolsVersion { get; private set; }

        public string ModCoreVersion { get; private set; }

        public string ModUnityVersion { get; private set; }

        public IModNameInfo[] ReferenceInfo { get { return referenceInfo; } }

        /// <summary>
        /// The game the mod is locked to, or null when any game may load it.
        /// </summary>
        public ModLockInfo LockInfo { get; private set; }

        public ModContentMask GetModContentMask()
        {
            return contentMask;
        }

        public ModIdentifier GetModUniqueIdentifier()
        {
            return identifier;
        }

        public override string ToString()
        {
            return nameInfo.ToString();
        }

        protected override void Load(ModArchive archive, byte[] data)
        {
            JObject info = JObject.Parse(ReadText(data));

            nameInfo = new ModNameInfo((string)info["name"], (string)info["version"]);
            ModAuthor = (string)info["author"];
            ModToolsVersion = (string)info["modToolsVersion"];
            ModCoreVersion = (string)info["coreVersion"];
            ModUnityVersion = (string)info["unityVersion"];

            contentMask = ModContentMask.None;
            foreach (JToken content in info["content"] ?? new JArray())
                contentMask |= (ModContentMask)Enum.Parse(typeof(ModContentMask), (string)content);

            identifier = new ModIdentifier(Convert.FromHexString((string)info["identifier"] ?? string.Empty));

            referenceInfo = (info["references"] ?? new JArray())
                .Select(reference => (IModNameInfo)new ModNameInfo((string)reference["name"], (string)reference["version"]))
                .ToArray();

            string lockKey = (string)info["lock"];
            LockInfo = string.IsNullOrEmpty(lockKey) ? null : new ModLockInfo { lockKey = lockKey };
        }
    }

    /// <summary>
    /// The SharedAssets or SceneAssets entry: the bytes of an asset bundle. A bundle larger than
    /// the memory budget is loaded from a temporary file instead of from memory.
    /// </summary>
    public sealed class ModBundleResource : ModArchiveResource, IDisposable
    {
        /// <summary>
        /// In bytes.
        /// </summary>
        public static int bundleMemoryBudget = 13107200;

        private string bundleFile = null;

        public AssetBundle Bundle { get; private set; }

        public ModBundleMetaResource Meta { get; set; }

        protected override void Load(ModArchive archive, byte[] data)
        {
            if (data.Length > bundleMemoryBudget)
            {
                bundleFile = Path.GetTempFileName();
                File.WriteAllBytes(bundleFile, data);
                Bundle = AssetBundle.LoadFromFile(bundleFile);
            }
            else
            {
                Bundle = AssetBundle.LoadFromMemory(data);
            }

            if (Bundle == null)
                throw new ModFormatException("The asset bundle of the mod could not be read");
        }

        public void Dispose()
        {
            if (Bundle != null)
                Bundle.Unload(true);

            if (bundleFile != null)
                File.Delete(bundleFile);

            Bundle = null;
            bundleFile = null;
        }
    }

    /// <summary>
    /// The SharedAssetsMeta or SceneAssetsMeta entry: {"folder": "Assets/MyMod", "paths": ["Assets/MyMod/...", ...]},
    /// the mod's folder and the path of each asset or scene in its bundle.
    /// </summary>
    public sealed class ModBundleMetaResource : ModArchiveResource
    {
        public string RelativeModFolderPath { get; private set; } = string.Empty;

        public IList<string> BundleMetaPaths { get; private set; } = new List<string>();

        protected override void Load(ModArchive archive, byte[] data)
        {
            JObject meta = JObject.Parse(ReadText(data));

            RelativeModFolderPath = (string)meta["folder"] ?? string.Empty;
            BundleMetaPaths = (meta["paths"] ?? new JArray()).Select(path => (string)path).ToList();
        }
    }

    /// <summary>
    /// A script assembly of a mod.
    /// </summary>
    public sealed class ModAssemblyEntry
    {
        public string AssemblyName { get; internal set; }

        /// <summary>
        /// Null when the archive does not hold the assembly.
        /// </summary>
        public byte[] AssemblyImage { get; internal set; }

        public bool HasDebugSymbols { get { return AssemblySymbolsImage != null; } }

        public byte[] AssemblySymbolsImage { get; internal set; }
    }

    /// <summary>
    /// The AssemblyInfo entry: [{"name": "MyMod.Scripts", "image": "Assemblies/MyMod.Scripts.dll",
    /// "symbols": "Assemblies/MyMod.Scripts.pdb" or null}], where image and symbols name further
    /// entries of the archive.
    /// </summary>
    public sealed class ModAssemblyInfoResource : ModArchiveResource
    {
        private List<ModAssemblyEntry> assemblies = new List<ModAssemblyEntry>();

        public IEnumerable<ModAssemblyEntry> Assemblies { get { return assemblies; } }

        protected override void Load(ModArchive archive, byte[] data)
        {
            assemblies = JArray.Parse(ReadText(data))
                .Select(entry => new ModAssemblyEntry
                {
                    AssemblyName = (string)entry["name"],
                    AssemblyImage = ReadOptionalEntry(archive, (string)entry["image"]),
                    AssemblySymbolsImage = ReadOptionalEntry(archive, (string)entry["symbols"])
                })
                .ToList();
        }

        private static byte[] ReadOptionalEntry(ModArchive archive, string entryName)
        {
            return string.IsNullOrEmpty(entryName) ? null : archive.ReadEntry(entryName);
        }
    }

    /// <summary>
    /// The GameAssetReferences entry: the GUID of each game asset the mod uses, one per line.
    /// </summary>
    public sealed class ModGameAssetReferenceResource : ModArchiveResource
    {
        private string[] guids = new string[0];

        public IEnumerable<string> ReferencedGameAssetGUIDS { get { return guids; } }

        protected override void Load(ModArchive archive, byte[] data)
        {
            guids = ReadText(data).Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
        }
    }
}
