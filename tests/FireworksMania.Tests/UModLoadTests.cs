using System;
using System.IO;
using System.Reflection;
using FireworksMania.Tests.Mods;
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
            string[] content = withScript ? new[] { "Assets", "Scripts" } : new[] { "Assets" };
            var rocket = new ModFile.Asset("Defs/Rocket.asset", typeof(ProbeDefinition), new { title = "Big Rocket", count = 3 });
            return ModFile.Write(ModsDirectory, name, identifier, content, new[] { rocket }, coreVersion, dependency, withScript ? typeof(UModLoadTests).Assembly.Location : null);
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
