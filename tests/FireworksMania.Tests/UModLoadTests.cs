/*
 * Runs UMod against mod archives written at test time into a Mods folder under a fresh temporary
 * persistent-data path. The tests cover finding, loading, reading assets and scripts, unloading,
 * dependencies, host reuse, installed versions, persistent data, game-asset release and
 * command-line mods. The constructor sets the data path, resets the engine loop and sets the
 * default mod directory; Dispose resets again, clears the variable and deletes the folder. Mods
 * hold one ProbeDefinition asset. The test assembly doubles as the script assembly, so
 * ProbeModScript's static counters show which calls UMod made.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using FireworksMania.Tests.Mods;
using Newtonsoft.Json.Linq;
using UMod;
using UMod.AssetSharing;
using UMod.Moddable;
using UMod.Settings;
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
        /// <summary>
        /// A new GUID per test instance keeps each test's files apart.
        /// </summary>
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "umod-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The constructor sets PERSISTENT_DATA_PATH before anything reads this path.
        /// </summary>
        private string ModsDirectory => Path.Combine(Application.persistentDataPath, "Mods");

        public UModLoadTests()
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _dataPath);
            // The loop is reset after the variable is set and before the Mods folder is made.
            EngineLoop.Reset();
            Directory.CreateDirectory(ModsDirectory);
            Mod.DefaultDirectory = new ModDirectory(ModsDirectory);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            // The true argument deletes recursively, taking every mod and data file written in the
            // test.
            Directory.Delete(_dataPath, true);
        }

        [Fact]
        public void ModInModsFolderIsFoundLoadedReadAndUnloaded()
        {
            // The script option packs this test assembly into the mod and declares Scripts
            // content.
            string file = WriteMod("RocketPack", "01a2", withScript: true);

            // Found and resolved the way the game does it: by the mod's identifier.
            ModDirectory directory = new ModDirectory(ModsDirectory, false, false);
            IModInfo info = Assert.Single(directory.GetMods());
            Assert.Equal("RocketPack", info.NameInfo.ModName);
            // The mask reflects the Assets and Scripts entries written by WriteMod.
            Assert.Equal(ModContentMask.Assets | ModContentMask.Scripts, info.GetModContentMask());
            Uri path = directory.GetModPath(info.GetModUniqueIdentifier());
            // The path resolved from the identifier must be the very file that was written.
            Assert.Equal(new Uri(file), path);

            ModAsyncOperation<ModHost> operation = Mod.LoadAsync(path);
            Assert.True(EngineLoop.RunUntil(() => operation.IsDone));
            // The status is passed as the failure message.
            Assert.True(operation.IsSuccessful, operation.Status);
            ModHost host = operation.Result;
            Assert.True(host.IsModActivated);

            IModAsset asset = Assert.Single(host.Assets.FindAllWithExtension(".asset"));
            ProbeDefinition definition = Assert.IsType<ProbeDefinition>(asset.AssetObject);
            Assert.Equal("Rocket", definition.name);
            Assert.Equal("Big Rocket", definition.title);
            // The title and count come from WriteMod's anonymous object, and the name from the
            // asset file Rocket.asset.
            Assert.Equal(3, definition.count);

            ScriptAssembly assembly = Assert.Single(host.ScriptDomain.Assemblies);
            // The mod's script assembly must be a copy of this test assembly, matched by name.
            Assert.Equal(typeof(UModLoadTests).Assembly.GetName().Name, assembly.RawAssembly.GetName().Name);
            // One step runs after loading before the counters are read.
            EngineLoop.Step();
            Assert.Equal(1, ProbeCount(assembly, nameof(ProbeModScript.Loaded)));
            // hostContext is assigned nowhere in this code, so a count of 1 shows it was set
            // before OnModLoaded ran.
            Assert.Equal(1, ProbeCount(assembly, nameof(ProbeModScript.LoadedWithContext)));

            host.UnloadMod(true);
            // Unloading with true must also run OnModUnload once. After one more step, no mod host
            // may remain.
            Assert.False(host.IsModLoaded);
            Assert.Equal(1, ProbeCount(assembly, nameof(ProbeModScript.Unloaded)));
            EngineLoop.Step();
            Assert.Empty(ModHost.AllModHosts);
        }

        [Fact]
        public void DamagedOrNewerModsAreRefused()
        {
            // This file is plain text, not an archive, so only FutureKit is listed.
            File.WriteAllText(Path.Combine(ModsDirectory, "Broken.mod"), "not an archive");
            // As a version number 2.10.0 is newer than the default 2.9.3, although a plain string
            // comparison would put it first.
            string newer = WriteMod("FutureKit", "01b3", coreVersion: "2.10.0");

            IModInfo info = Assert.Single(new ModDirectory(ModsDirectory).GetMods());
            Assert.Equal("FutureKit", info.NameInfo.ModName);

            ModAsyncOperation<ModHost> operation = Mod.LoadAsync(new Uri(newer));
            Assert.True(EngineLoop.RunUntil(() => operation.IsDone));
            Assert.False(operation.IsSuccessful);
            // Even a failed load returns a host, which carries the error and is neither loaded nor
            // loading.
            Assert.Equal(ModLoadError.UModVersionIncompatibility, operation.Result.LoadResult.Error);
            Assert.False(operation.Result.IsModLoaded);
            Assert.False(operation.Result.IsModLoading);
        }

        [Fact]
        public void UnloadingAModKeepsItsDependencyUsable()
        {
            WriteMod("BaseKit", "01c4");
            // RocketPack names BaseKit as a dependency. Loading it brings BaseKit in as its one
            // host dependency.
            string rocketPack = WriteMod("RocketPack", "01a2", dependency: "BaseKit");

            ModAsyncOperation<ModHost> operation = Mod.LoadAsync(new Uri(rocketPack));
            Assert.True(EngineLoop.RunUntil(() => operation.IsDone));
            Assert.True(operation.IsSuccessful, operation.Status);
            ModHost baseKit = Assert.Single(operation.Result.HostDependencies);
            // Each mod holds one asset, so the shared count of 2 is one Rocket from each.
            Assert.Equal(2, operation.Result.SharedAssets.AssetCount);

            operation.Result.UnloadMod(true);

            // Unloading the dependent mod must leave BaseKit loaded, with its asset still
            // readable.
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
            // An assembly location is passed only with a script. Otherwise the mod carries assets
            // alone.
            return ModFile.Write(ModsDirectory, name, identifier, content, new[] { rocket }, coreVersion, dependency, withScript ? typeof(UModLoadTests).Assembly.Location : null);
        }

        /// <summary>
        /// Reads a counter of the ProbeModScript that the mod's copy of this assembly holds.
        /// </summary>
        private static int ProbeCount(ScriptAssembly assembly, string counter)
        {
            // Looks the type up by full name in the mod's raw assembly and reads that assembly's
            // static field, not the one on this assembly's ProbeModScript.
            return (int)assembly.RawAssembly.GetType(typeof(ProbeModScript).FullName).GetField(counter, BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void UnloadingADependencyUnloadsTheModsUsingIt()
        {
            WriteMod("BaseKit", "01c4");
            ModHost rocketPack = Mod.Load(new Uri(WriteMod("RocketPack", "01a2", dependency: "BaseKit")));
            Assert.True(rocketPack.IsModLoaded);

            // Unloading the dependency must also unload RocketPack, which uses it.
            Assert.Single(rocketPack.HostDependencies).UnloadMod(true);

            Assert.False(rocketPack.IsModLoaded);
        }

        [Fact]
        public void LoadingIntoAHostReplacesItsMod()
        {
            ModHost host = Mod.Load(new Uri(WriteMod("RocketPack", "01a2")));

            // Loading into an existing host with true replaces its mod. The step lets the switch
            // finish.
            host.Load(new Uri(WriteMod("BaseKit", "01c4")), true);
            EngineLoop.Step();

            Assert.True(host.IsModLoaded);
            Assert.Equal("BaseKit", host.CurrentMod.NameInfo.ModName);
        }

        [Fact]
        public void ReclaimedHostHoldsOnlyTheAssetsOfItsMod()
        {
            // Declares scripts but holds none: it fails after its assets were read.
            var rocket = new ModFile.Asset("Defs/Rocket.asset", typeof(ProbeDefinition));
            // Scripts is declared but no assembly is given, so the load fails with
            // MissingResources after the assets were read.
            ModHost host = Mod.Load(new Uri(ModFile.Write(ModsDirectory, "Broken", "01d5", new[] { "Assets", "Scripts" }, new[] { rocket })));
            Assert.Equal(ModLoadError.MissingResources, host.LoadResult.Error);

            ModHost reclaimed = Mod.Load(new Uri(ModFile.Write(ModsDirectory, "Empty", "01e6", new string[0], new ModFile.Asset[0])));

            // The next load takes over the failed host. Its asset list must be empty, holding
            // nothing left from Broken.
            Assert.Same(host, reclaimed);
            Assert.Empty(reclaimed.Assets.FindAll());
        }

        [Fact]
        public void ModDirectoryFindsEachInstalledVersion()
        {
            // Writes the same mod into folders 1.0.0 and 2.0.0, each with the version field of its
            // ModInfo entry patched to match.
            foreach (string version in new[] { "1.0.0", "2.0.0" })
                PutEntry(ModFile.Write(Path.Combine(ModsDirectory, version), "RocketPack", "01a2", new[] { "Assets" }, new ModFile.Asset[0]),
                    "ModInfo", info => { JObject json = JObject.Parse(info); json["version"] = version; return json.ToString(); });
            ModDirectory directory = new ModDirectory(ModsDirectory, true);
            // Both copies are written with the same identifier, so the first listed identifier
            // serves for both versions.
            ModIdentifier identifier = directory.GetMods()[0].GetModUniqueIdentifier();

            foreach (string version in new[] { "1.0.0", "2.0.0" })
            {
                Assert.True(directory.IsModInstalled("RocketPack", version));
                Assert.True(directory.IsModInstalled(identifier, version));
            }
            Assert.False(directory.IsModInstalled("RocketPack", "3.0.0"));
            // A folder that does not exist reports no mods.
            Assert.False(new ModDirectory(Path.Combine(ModsDirectory, "Missing")).HasMods);
        }

        [Fact]
        public void PersistentDataWithANullStringKeepsItsSave()
        {
            // Persistent data goes under the temporary folder, so Dispose removes it.
            Mod.PersistentDataDirectory = new DirectoryInfo(Path.Combine(_dataPath, "Data"));
            Uri path = new Uri(WriteMod("RocketPack", "01a2"));
            ModHost host = Mod.Load(path);
            host.Context.PersistentData.SaveString("best", "Big Rocket");
            // Each save is followed by an unload with false and a fresh load, so the later reads
            // come from stored data.
            host.UnloadMod(false);

            host = Mod.Load(path);
            host.Context.PersistentData.SaveString("note", null);
            host.UnloadMod(false);

            host = Mod.Load(path);
            Assert.Equal("Big Rocket", host.Context.PersistentData.LoadString("best", null));
            // A null saved under note reads back as an empty string, and the earlier best value
            // survives that save.
            Assert.Equal("", host.Context.PersistentData.LoadString("note", null));
        }

        [Fact]
        public void UnusedGameAssetsAreReleasedWhenOneIsMissing()
        {
            string file = WriteMod("RocketPack", "01a2");
            // Adds a GameAssetReferences entry listing two ids, one per line.
            PutEntry(file, "GameAssetReferences", _ => "0f0e\n0d0c");
            ModHost host = Mod.Load(new Uri(file));
            Assert.True(host.IsModLoaded);
            host.UnloadMod(true);

            Mod.UnloadUnusedAssets();

            Assert.False(ModGameAssets.AssetResources.LoadedResources.ContainsKey("0f0e"));
            // After the unload and the release, neither listed id may stay among the loaded
            // resources.
            Assert.False(ModGameAssets.AssetResources.LoadedResources.ContainsKey("0d0c"));
        }

        [Fact]
        public void CommandLineModsAreAnnouncedOnce()
        {
            int announced = 0;
            Action<Uri> count = _ => announced++;
            ModCommandLine.OnModCommandLine += count;
            try
            {
                // Parse runs first, then ParseString adds the single +mod argument. The handler
                // must fire only once.
                Mod.CommandLine.Parse();
                Mod.CommandLine.ParseString("+mod=file:///mods/RocketPack.mod");

                Assert.True(Mod.CommandLine.HasMods);
                Assert.Equal(new Uri("file:///mods/RocketPack.mod"), Mod.CommandLine.SingleMod);
                Assert.Single(Mod.CommandLine.AllMods);
                Assert.Equal(1, announced);
            }
            finally
            {
                // The handler is removed and a blank string is parsed, so later tests see no
                // command-line mods.
                ModCommandLine.OnModCommandLine -= count;
                Mod.CommandLine.ParseString(" ");
            }
        }

        [Fact]
        public void NamingOverrideStaysWithItsSettings()
        {
            var settings = new NamingSettings();
            settings.SetOverrideAssetTypeNamingScheme(ModdableContent.ModdableAssetType.Material, "paint");

            Assert.Equal("paint", settings.GetOverrideAssetTypeNamingScheme(ModdableContent.ModdableAssetType.Material));
            Assert.Equal("material", settings.GetDefaultNamingSchemeForAssetType(ModdableContent.ModdableAssetType.Material));
            // The override belongs to that settings instance only. A new instance returns the
            // default material.
            Assert.Equal("material", new NamingSettings().GetOverrideAssetTypeNamingScheme(ModdableContent.ModdableAssetType.Material));
        }

        /// <summary>
        /// Replaces (or adds) an entry of a mod file with the text made from its old one (null when it had none).
        /// </summary>
        private static void PutEntry(string file, string entry, Func<string, string> text)
        {
            using ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Update);
            // The old text is read before the entry is deleted, since it cannot be read afterward.
            string old = null;
            if (zip.GetEntry(entry) is ZipArchiveEntry existing)
            {
                using (var reader = new StreamReader(existing.Open()))
                    old = reader.ReadToEnd();
                existing.Delete();
            }
            // The writer was declared after the archive, so it is disposed first and its text is
            // flushed before the archive is saved.
            using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
            writer.Write(text(old));
        }
    }

    /// <summary>
    /// The public fields take the values ModFile writes into the asset, such as title Big Rocket
    /// and count 3.
    /// </summary>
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
        /// <summary>
        /// The counters are static, so they add up across every instance UMod creates.
        /// </summary>
        public static int Loaded;
        public static int LoadedWithContext;
        public static int Unloaded;

        private HostContext hostContext = null;

        public void OnModLoaded()
        {
            Loaded++;
            // This is counted only when hostContext was set before the call.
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
