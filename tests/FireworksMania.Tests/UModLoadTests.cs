using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using UMod;
using UMod.Interface;
using UMod.Interface.Runtime;
using UMod.Scripting;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests
{
    /// <summary>
    /// A mod file in the mods folder is found, loaded, read and unloaded through UMod.
    /// </summary>
    public sealed class UModLoadTests : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "umod-tests-" + Guid.NewGuid().ToString("N"));

        private string ModsDirectory => Path.Combine(Application.persistentDataPath, "Mods");

        public UModLoadTests()
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _dataPath);
            EngineLoop.Reset();
            Directory.CreateDirectory(ModsDirectory);
            Mod.DefaultDirectory = new ModDirectory(ModsDirectory);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            Directory.Delete(_dataPath, true);
        }

        [Fact]
        public void ModInModsFolderIsFoundLoadedReadAndUnloaded()
        {
            string file = WriteMod("RocketPack", "01a2", withScript: true);

            // Found and resolved the way the game does it: by the mod's identifier.
            ModDirectory directory = new ModDirectory(ModsDirectory, false, false);
            IModInfo info = Assert.Single(directory.GetMods());
            Assert.Equal("RocketPack", info.NameInfo.ModName);
            Assert.Equal(ModContentMask.Assets | ModContentMask.Scripts, info.GetModContentMask());
            Uri path = directory.GetModPath(info.GetModUniqueIdentifier());
            Assert.Equal(new Uri(file), path);

            ModAsyncOperation<ModHost> operation = Mod.LoadAsync(path);
            Assert.True(EngineLoop.RunUntil(() => operation.IsDone));
            Assert.True(operation.IsSuccessful, operation.Status);
            ModHost host = operation.Result;
            Assert.True(host.IsModActivated);

            IModAsset asset = Assert.Single(host.Assets.FindAllWithExtension(".asset"));
            ProbeDefinition definition = Assert.IsType<ProbeDefinition>(asset.AssetObject);
            Assert.Equal("Rocket", definition.name);
            Assert.Equal("Big Rocket", definition.title);
            Assert.Equal(3, definition.count);

            ScriptAssembly assembly = Assert.Single(host.ScriptDomain.Assemblies);
            Assert.Equal(typeof(UModLoadTests).Assembly.GetName().Name, assembly.RawAssembly.GetName().Name);
            EngineLoop.Step();
            Assert.Equal(1, ProbeCount(assembly, nameof(ProbeModScript.Loaded)));
            Assert.Equal(1, ProbeCount(assembly, nameof(ProbeModScript.LoadedWithContext)));

            host.UnloadMod(true);
            Assert.False(host.IsModLoaded);
            Assert.Equal(1, ProbeCount(assembly, nameof(ProbeModScript.Unloaded)));
            EngineLoop.Step();
            Assert.Empty(ModHost.AllModHosts);
        }

        [Fact]
        public void DamagedOrNewerModsAreRefused()
        {
            File.WriteAllText(Path.Combine(ModsDirectory, "Broken.mod"), "not an archive");
            string newer = WriteMod("FutureKit", "01b3", coreVersion: "2.10.0");

            IModInfo info = Assert.Single(new ModDirectory(ModsDirectory).GetMods());
            Assert.Equal("FutureKit", info.NameInfo.ModName);

            ModAsyncOperation<ModHost> operation = Mod.LoadAsync(new Uri(newer));
            Assert.True(EngineLoop.RunUntil(() => operation.IsDone));
            Assert.False(operation.IsSuccessful);
            Assert.Equal(ModLoadError.UModVersionIncompatibility, operation.Result.LoadResult.Error);
            Assert.False(operation.Result.IsModLoaded);
            Assert.False(operation.Result.IsModLoading);
        }

        [Fact]
        public void UnloadingAModKeepsItsDependencyUsable()
        {
            WriteMod("BaseKit", "01c4");
            string rocketPack = WriteMod("RocketPack", "01a2", dependency: "BaseKit");

            ModAsyncOperation<ModHost> operation = Mod.LoadAsync(new Uri(rocketPack));
            Assert.True(EngineLoop.RunUntil(() => operation.IsDone));
            Assert.True(operation.IsSuccessful, operation.Status);
            ModHost baseKit = Assert.Single(operation.Result.HostDependencies);
            Assert.Equal(2, operation.Result.SharedAssets.AssetCount);

            operation.Result.UnloadMod(true);

            Assert.True(baseKit.IsModLoaded);
            Assert.IsType<ProbeDefinition>(baseKit.Assets.Find("Defs/Rocket").AssetObject);
        }

        /// <summary>
        /// Writes a mod holding one ProbeDefinition asset (and, with a script, this test assembly) in the mod format.
        /// </summary>
        private string WriteMod(string name, string identifier, string coreVersion = "2.9.3", string dependency = null, bool withScript = false)
        {
            string file = Path.Combine(ModsDirectory, name + ".mod");
            string references = dependency == null ? "[]" : $$"""[{"name":"{{dependency}}","version":"1.0.0"}]""";
            string content = withScript ? """["Assets","Scripts"]""" : """["Assets"]""";
            string assetPath = $"Assets/{name}/Defs/Rocket.asset";

            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                AddEntry(zip, "ModInfo", $$"""
                    {"name":"{{name}}","version":"1.0.0","author":"Tester","modToolsVersion":"2024.1.0","coreVersion":"{{coreVersion}}",
                     "unityVersion":"{{Application.unityVersion}}","content":{{content}},"identifier":"{{identifier}}","references":{{references}},"lock":null}
                    """);
                AddEntry(zip, "SharedAssets", $$$"""
                    {"assets":[{"name":"{{{assetPath}}}","type":"{{{typeof(ProbeDefinition).AssemblyQualifiedName}}}","fields":{"title":"Big Rocket","count":3}}]}
                    """);
                AddEntry(zip, "SharedAssetsMeta", $$"""{"folder":"Assets/{{name}}","paths":["{{assetPath}}"]}""");

                if (withScript)
                {
                    AddEntry(zip, "AssemblyInfo", """[{"name":"Probe","image":"Assemblies/Probe.dll","symbols":null}]""");
                    AddEntry(zip, "Assemblies/Probe.dll", File.ReadAllBytes(typeof(UModLoadTests).Assembly.Location));
                }
            }

            return file;
        }

        private static void AddEntry(ZipArchive zip, string name, string text) => AddEntry(zip, name, Encoding.UTF8.GetBytes(text));

        private static void AddEntry(ZipArchive zip, string name, byte[] data)
        {
            using (Stream stream = zip.CreateEntry(name).Open())
                stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads a counter of the ProbeModScript that the mod's copy of this assembly holds.
        /// </summary>
        private static int ProbeCount(ScriptAssembly assembly, string counter)
        {
            return (int)assembly.RawAssembly.GetType(typeof(ProbeModScript).FullName).GetField(counter, BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }
    }

    public sealed class ProbeDefinition : ScriptableObject
    {
        public string title;
        public int count;
    }

    /// <summary>
    /// The script of the test mod: counts the calls UMod makes to it.
    /// </summary>
    public sealed class ProbeModScript : IMod
    {
        public static int Loaded;
        public static int LoadedWithContext;
        public static int Unloaded;

        private HostContext hostContext = null;

        public void OnModLoaded()
        {
            Loaded++;
            if (hostContext != null)
                LoadedWithContext++;
        }

        public void OnModUpdate()
        {
        }

        public void OnModUnload()
        {
            Unloaded++;
        }
    }
}
