/*
 * Drives the ModManager of a bootstrapped world through ModTest's Run and LoadMap helpers. The
 * tests cover listing maps from the built-in, workshop and local sources, and reloading a changed
 * mod file at the next map load. They also cover dropping workshop mods that are no longer public,
 * unloading mods a later load no longer needs, spawning startup prefabs, giving old mods' items a
 * NetworkObject and showing map-finding progress. Mod files are written with ModFile before the
 * manager runs. Several tests read or set the manager's private fields by name, so renaming those
 * fields breaks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Doozy.Runtime.Reactor;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using ModIO;
using TMPro;
using UMod;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Localization;
using Xunit;
using Object = UnityEngine.Object;

namespace FireworksMania.Tests.Mods
{
    public class ModManagerTests : ModTest
    {
        /// <summary>
        /// Identifiers of the listed maps in the order MapDataItems holds them; the asserts compare
        /// this order, not just the set.
        /// </summary>
        private IEnumerable<string> MapIdentifiers => Mods.MapDataItems.Select(m => m.GetMapIdentifier());

        [Fact]
        public void RefreshListsBuiltInThenWorkshopThenLocalMaps()
        {
            ModFile.MapMod(LocalMods, "Glacier", "0a02");
            ModFile.MapMod(LocalMods, "Canyon", "0a01");
            ModFile.ItemMod(LocalMods, "Crates", "0b01", "mod_crate");
            ModFile.MapMod(ModFile.InstallWorkshopMod(41, "Workshop Island", isMap: true), "Island", "0c01");
            string twoMaps = ModFile.InstallWorkshopMod(42, "Twin Maps", isMap: true);
            ModFile.MapMod(twoMaps, "TwinA", "0c02");
            ModFile.MapMod(twoMaps, "TwinB", "0c03");

            Run(Mods.RefreshMapModDataItems());

            // Expected order: built-in Flat first, then the workshop map under its workshop title,
            // then the local maps with Canyon before Glacier although Canyon was written second.
            // The workshop mod holding two maps (TwinA, TwinB) is not listed, and the local item
            // mod Crates adds no map.
            Assert.Equal(new[] { "Flat", "Workshop Island", "Canyon", "Glacier" }, MapIdentifiers);
        }

        [Fact]
        public void WithoutAcceptedTermsOnlyBuiltInMapsAreListed()
        {
            SettingsManager.Instance.ModTermsOfUseAccepted = false;
            ModFile.MapMod(LocalMods, "Canyon", "0a01");

            // With the terms not accepted, the refresh ignores the local Canyon map mod and leaves
            // only the built-in map.
            Run(Mods.RefreshMapModDataItems());

            Assert.Equal(new[] { "Flat" }, MapIdentifiers);
        }

        [Fact]
        public void ChangedModFileIsReloadedAtTheNextMapLoadWhileOthersStayLoaded()
        {
            string file = ModFile.ItemMod(LocalMods, "Crates", "0b01", "mod_crate");
            ModFile.ItemMod(LocalMods, "Rockets", "0b02", "mod_rocket");
            Thread.Sleep(50); // the watcher reports the new files before the first load
            LoadMap("Flat");
            ModHost rockets = ModHost.AllLoadedModHosts.Single(h => h.CurrentMod.NameInfo.ModName == "Rockets");
            Assert.Equal(new[] { "mod_crate", "mod_rocket" }, Mods.InventoryEntityDefinitions.Select(d => d.Id).OrderBy(id => id));

            ModFile.ItemMod(LocalMods, "Crates", "0b01", "mod_barrel");
            // _modPathsToReload is the manager's private set of mod paths waiting for reload; it
            // is read by reflection, so the name must match the field.
            var toReload = GetField<HashSet<string>>(Mods, "_modPathsToReload");
            // Rewriting Crates with a new item id changes the file. Each frame sleeps 2 ms of real
            // time so the watcher can report the change before the frame limit runs out.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(2); return toReload.Contains(file); }));
            LoadMap("Flat");

            Assert.Equal(new[] { "mod_barrel", "mod_rocket" }, Mods.InventoryEntityDefinitions.Select(d => d.Id).OrderBy(id => id));
            // The Rockets host taken before the reload must still be loaded, since only the
            // changed file is reloaded.
            Assert.True(rockets.IsModLoaded);
        }

        [Fact]
        public void ModsNoLongerPublicAreUninstalledAndUnsubscribedBeforeAGame()
        {
            string kept = ModFile.InstallWorkshopMod(21, "Crates");
            string hidden = ModFile.InstallWorkshopMod(22, "Old Rockets", visibility: ModVisibility.Hidden);
            // Mod 22 is installed with Hidden visibility. CheckForModUpdates must delete its
            // folder and drop it from both the subscribed and the enabled list, while mod 21 keeps
            // its folder and entries.
            Mods.SetEnabledMods(new[] { 21, 22 });

            Run(Mods.CheckForModUpdates(LocalUser.EnabledModIds));

            Assert.True(Directory.Exists(kept));
            Assert.False(Directory.Exists(hidden));
            UserDataStorage.SetActiveUser<string>(null, null);
            Assert.Equal(new[] { 21 }, LocalUser.SubscribedModIds);
            Assert.Equal(new[] { 21 }, LocalUser.EnabledModIds);
        }

        [Fact]
        public void NextMapLoadUnloadsTheOtherMapModAndDisabledModsAfterAModFailedToLoad()
        {
            ModFile.MapMod(LocalMods, "Canyon", "0a01");
            ModFile.ItemMod(ModFile.InstallWorkshopMod(31, "Crates"), "Crates", "0b01", "mod_crate");
            // Future Kit declares core version 2.10.0 and holds no item definitions; only Canyon
            // and Crates show up as loaded hosts after the load.
            ModFile.Write(ModFile.InstallWorkshopMod(32, "Future Kit"), "FutureKit", "0d01", new[] { "Assets" }, new ModFile.Asset[0], coreVersion: "2.10.0");
            Mods.SetEnabledMods(new[] { 31, 32 });
            LoadMap("Canyon");
            Assert.Equal(new[] { "Canyon", "Crates" }, ModHost.AllLoadedModHosts.Select(h => h.CurrentMod.NameInfo.ModName).OrderBy(n => n));

            // With no mods enabled and built-in Flat chosen, the next load must unload both the
            // Canyon map mod and the Crates mod, leaving no hosts and no inventory items.
            Mods.SetEnabledMods(new int[0]);
            LoadMap("Flat");

            Assert.Equal("Flat", Mods.CurrentMapDefinition.SceneName);
            Assert.Empty(ModHost.AllLoadedModHosts);
            Assert.Empty(Mods.InventoryEntityDefinitions);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartupPrefabsSpawnInSortOrderAndNetworkedOnesOnlyFromTheServer(bool server)
        {
            // The number given with each prefab is its sort value: Late 2, Beacon 3, Early 1, so
            // the expected spawn order is Early, Late, Beacon, not the order written.
            ModFile.ItemMod(LocalMods, "Crates", "0b01", "mod_crate", ("Late", 2), ("Beacon", 3), ("Early", 1));
            LoadMap("Flat");
            var beacon = (GameObject)ModHost.AllLoadedModHosts.Single().Assets.Find("Prefabs/Beacon").AssetObject;
            // Adding a NetworkObject to the loaded Beacon asset makes it a networked startup
            // prefab, which may only be spawned when this process is the server.
            beacon.AddComponent<NetworkObject>();
            var network = new GameObject("NetworkManager");
            network.AddComponent<UnityTransport>();
            network.AddComponent<NetworkManager>();
            if (server)
                NetworkManager.Singleton.StartHost();
            // Swapping the private localized string lets each progress event's message be compared
            // with a plain prefab name, as the assert below does.
            SetField(Mods, "_instantiatingStartUpPrefabLocalizedString", new LocalizedString("Loading", "{prefab-name}"));
            var shown = new List<string>();
            Messenger.AddListener<MessengerEventLoadSceneProgress>(e => shown.Add(e.Message));

            Run(Mods.InstansiateModStartupPrefabs());

            // All three names are reported in sort order even on a client, where Beacon is not
            // spawned.
            Assert.Equal(new[] { "Early", "Late", "Beacon" }, shown);
            string[] spawned = Object.FindObjectsOfType<Transform>().Select(t => t.name).Where(n => n.StartsWith("Early") || n.StartsWith("Late") || n.StartsWith("Beacon")).OrderBy(n => n).ToArray();
            Assert.Equal(server ? new[] { "Beacon(Clone)", "Early(Clone)", "Late(Clone)" } : new[] { "Early(Clone)", "Late(Clone)" }, spawned);
            // On the server the Beacon clone is spawned on the network; on a client no spawned
            // Beacon clone exists.
            Assert.Equal(server, Object.FindObjectsOfType<NetworkObject>().Any(n => n.name == "Beacon(Clone)" && n.IsSpawned));
        }

        [Theory]
        [InlineData("2023.1.6", true)]
        [InlineData("2024.1.0", false)]
        public void ItemsOfModsFromOldModToolsGetANetworkObjectKeyedByTheirId(string modToolsVersion, bool networked)
        {
            // An item mod built with a chosen mod tools version; the definition's prefab field
            // points at the prefab asset inside the same mod.
            ModFile.Write(LocalMods, "Crates", "0b01", new[] { "Assets" }, new[]
            {
                new ModFile.Asset("Defs/Crate.asset", typeof(PropEntityDefinition), new { _id = "mod_crate", _prefabGameObject = ModFile.AssetPath("Crates", "Prefabs/Crate.prefab") }),
                new ModFile.Asset("Prefabs/Crate.prefab", typeof(GameObject))
            }, modToolsVersion: modToolsVersion);

            LoadMap("Flat");

            NetworkObject networkObject = Mods.InventoryEntityDefinitions.Single().PrefabGameObject.GetComponent<NetworkObject>();
            // An item from a mod built with tools 2023.1.6 gets a NetworkObject on its prefab; one
            // built with 2024.1.0 gets none.
            Assert.Equal(networked, networkObject != null);
            if (networked)
                Assert.Equal(BitConverter.ToUInt32(MD5.HashData(Encoding.UTF8.GetBytes("mod_crate")), 0), networkObject.PrefabIdHash);
        }

        [Fact]
        public void ModLoadingProgressIsShownWhileMapsAreFound()
        {
            // The object is built inactive and its private fields are set before SetActive(true),
            // so the controller's Awake and OnEnable already see the text and progressor.
            var ui = new GameObject("ModLoadingProgress");
            ui.SetActive(false);
            var controller = ui.AddComponent<global::ModLoadingProgressUIController>();
            var text = ui.AddComponent<TextMeshProUGUI>();
            var progressor = ui.AddComponent<Progressor>();
            SetField(controller, "_progressText", text);
            SetField(controller, "_progressor", progressor);
            ui.SetActive(true);
            SetField(Mods, "_foundTotalMapsCountLocalizedString", new LocalizedString("Loading", "Found {total-maps-count} maps"));
            ModFile.MapMod(LocalMods, "Canyon", "0a01");
            // One step lets the activated controller run its first frame before the refresh
            // starts.
            EngineLoop.Step();
            var shown = new List<(string, float)>();
            // Records the label text and progress value on every frame, so values shown only
            // briefly during the refresh are still caught.
            EngineLoop.AddFrameCallback(() => { shown.Add((text.text, progressor.progress)); return true; });

            Run(Mods.RefreshMapModDataItems());

            // Two maps are found, built-in Flat and local Canyon, and progress is 1 at that
            // moment; after the refresh the label is empty and progress is back at 0.
            Assert.Contains(("Found 2 maps", 1f), shown);
            Assert.Equal(("", 0f), (text.text, progressor.progress));
        }
    }
}
