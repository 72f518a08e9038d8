/*
 * Hosts single-player games end to end with mods written to disk first: a map mod in the local
 * Mods folder, and item mods installed as workshop mods. The tests then check what the host's load
 * leaves in the scenes and in the item repository. The first test enables only one of two workshop
 * mods and expects just that mod's items and startup prefab. The second spawns a mod firework
 * whose behaviour type comes from the mod's script assembly, then ignites it. Each test calls
 * StartManagers before it writes mod files and before StartHost.
 */
using System.IO;
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Inventory;
using FireworksMania.Tests.Session;
using ModIO;
using UMod;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ModManager = FireworksMania.Modding.ModManager;

namespace FireworksMania.Tests.Mods
{
    /// <summary>A game hosted with a map mod (holding its own scene) and workshop mods, through the host's whole load.</summary>
    public class ModHostingTests : SessionTest
    {
        /// <summary>
        /// Maps the mod's scene name "CanyonScene" to "Flat", so the base set-up gives the mod's
        /// scene the same objects it gives the built-in map; every other scene name passes through
        /// unchanged.
        /// </summary>
        protected override void SceneObjects(string sceneName, GameObject root)
        {
            base.SceneObjects(sceneName == "CanyonScene" ? "Flat" : sceneName, root);
        }

        [Fact]
        public void HostedGameLoadsItsMapModAndEnabledWorkshopModsAndSpawnsTheirStartupPrefabs()
        {
            StartManagers();
            ModFile.MapMod(Path.Combine(Application.persistentDataPath, "Mods"), "Canyon", "0a01");
            ModFile.ItemMod(ModFile.InstallWorkshopMod(31, "Crates"), "Crates", "0b01", "mod_crate", ("Spawner", 1));
            ModFile.ItemMod(ModFile.InstallWorkshopMod(32, "Rockets"), "Rockets", "0b02", "mod_rocket");
            var config = Config(ConnectionTypes.Singleplayer);
            config.GameConfig.Map = "Canyon";
            // Only workshop mod 31 is listed for the game. The Rockets mod (32) is installed but
            // must stay out of the item repository, as the asserts below check.
            config.GameConfig.Mods = new[] { 31 };

            StartHost(config);
            // The host's load counts as done once the "Loading" scene is no longer loaded; the
            // assert fails if that doesn't happen within RunUntil's frame limit.
            Assert.True(EngineLoop.RunUntil(() => !SceneManager.GetSceneByName("Loading").isLoaded));

            Assert.Equal(new[] { 31 }, LocalUser.EnabledModIds);
            Assert.Equal("CanyonScene", SceneManager.GetActiveScene().name); // the mod's own scene, loaded by the game beside its essentials
            Assert.Equal("Canyon", ModManager.Instance.CurrentMapDefinition.MapName);
            var items = Object.FindObjectOfType<EntityDefinitionRepository>().EntityDefinitionDictionary;
            Assert.True(items.ContainsKey("mod_crate"));
            Assert.False(items.ContainsKey("mod_rocket"));
            // Exactly one copy of the Crates mod's "Spawner" startup prefab must exist; a second
            // spawn would fail Assert.Single.
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Spawner(Clone)");
        }

        [Fact]
        public void AModsFireworkWithItsOwnScriptIsInTheInventorySpawnsWithItsPartsAndLaunchesWhenLit()
        {
            StartManagers();
            ModFile.RocketMod(Path.Combine(Application.persistentDataPath, "Mods"));
            StartHost(Config(ConnectionTypes.Singleplayer));

            var rocket = Object.FindObjectOfType<EntityDefinitionRepository>().GetEntityDefinition("mod_rocket");
            FireworksManager.Instance.Spawn(rocket, Vector3.zero, Quaternion.identity, Vector3.zero);
            var firework = FireworksManager.Instance.GetComponentInChildren<BaseFireworkBehavior>();
            // The behaviour's type must come from an assembly in the script domain of the one
            // loaded mod host, which shows the mod's own script was used; Single also fails if
            // more or fewer than one mod host is loaded.
            Assert.Contains(firework.GetType().Assembly, ModHost.AllLoadedModHosts.Single().ScriptDomain.Assemblies.Select(a => a.RawAssembly));
            Assert.Equal((new Vector3(0.3f, 0.6f, 0.3f), 2f), (firework.GetComponent<BoxCollider>().size, firework.GetComponent<Rigidbody>().mass));

            firework.IgniteInstant();
            // The second argument is a frame limit: the firework must gain upward velocity within
            // 2 * 60 = 120 frames of being ignited.
            Assert.True(EngineLoop.RunUntil(() => firework.GetComponent<Rigidbody>().linearVelocity.y > 0f, 2 * 60));
        }
    }
}
