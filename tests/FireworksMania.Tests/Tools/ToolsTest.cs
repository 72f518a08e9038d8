/*
 * Gives the tool tests shared helpers: simulated input buttons, scene and manager builders, and
 * prefab factories built in code or loaded from the test mod. Buttons and static settings are
 * reset both before and after every test. Tests usually call Player, which runs Scene, Fireworks
 * and StartHost in that order. After that, Place instantiates copies of prefabs and spawns them on
 * the network.
 */
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Behaviors.FiringSystem;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Fireworks.Parts;
using FireworksMania.Input;
using FireworksMania.Inventory;
using FireworksMania.ScriptableObjects;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using FireworksMania.Tests.Mods;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace FireworksMania.Tests.Tools
{
    /// <summary>
    /// Builds a map scene as the play-time jobs meet it: managers, sky and host, as the scene holds them (serialized fields
    /// set before they wake), and the local player from the start's player prefab with its tools. The player stands at the
    /// origin; the camera is at eye height looking along +Z.
    /// </summary>
    public abstract class ToolsTest : GameTest
    {
        protected static readonly Vector3 Eye = new Vector3(0f, 1.6f, 0f);
        protected static readonly ButtonControl Primary = Mouse.current.leftButton;
        protected static readonly ButtonControl Secondary = Mouse.current.rightButton;
        protected static readonly ButtonControl Interact = Keyboard.current[Key.E];
        /// <summary>
        /// These are all the buttons a test may press. Releasing each one on reset keeps a press
        /// held by one test from reaching the next.
        /// </summary>
        private static readonly ButtonControl[] Buttons = new[] { Key.E, Key.F, Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4, Key.Digit5 }
            .Select(x => Keyboard.current[x]).Append(Primary).Append(Secondary).ToArray();

        protected ToolsTest()
        {
            // The reset runs before the start prefabs are registered, so no earlier test's input
            // or settings leak in.
            ResetInputAndSettings();
            RegisterStartPrefabs();
        }

        public override void Dispose()
        {
            ResetInputAndSettings();
            base.Dispose();
        }

        private static void ResetInputAndSettings()
        {
            foreach (var button in Buttons) button.SetPressed(false);
            Mouse.current.scroll.SetValue(Vector2.zero);
            Mouse.current.delta.SetValue(Vector2.zero);
            CoreSettings.IsMultiplayer = false;
            // These static settings outlive each test, so they are set back to the same values
            // every time.
            CoreSettings.AutoDespawnFireworks = CoreSettings.EnableExplosionPhysicsForces = CoreSettings.EnableIgnitionForces = CoreSettings.EnableDestruction = true;
            FuseConnectionPoint.IsFuseConnectionToolEnabled = false;
        }

        /// <summary>
        /// Writes each named field after creation, which lets tests fill private serialized fields.
        /// </summary>
        protected static T Asset<T>(params (string Field, object Value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            foreach (var (field, value) in fields) SetField(asset, field, value);
            return asset;
        }

        protected static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
        {
            // Under a scene object the child is an ordinary object. Under a prefab, which has no
            // valid scene, it becomes a prefab too and stays out of the scene.
            var child = parent.scene.IsValid() ? new GameObject(name) : EngineLoop.CreatePrefab(name);
            // Passing false keeps the local transform, so localPosition below is relative to the
            // parent.
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>
        /// Stepping after both the press and the release gives each edge its own frame.
        /// </summary>
        protected static void Tap(ButtonControl button)
        {
            button.SetPressed(true);
            EngineLoop.Step();
            button.SetPressed(false);
            EngineLoop.Step();
        }

        protected static void Scroll(float y)
        {
            Mouse.current.scroll.SetValue(new Vector2(0f, y));
            EngineLoop.Step();
            EngineLoop.Step();
        }

        protected static void Scene()
        {
            Make<SettingsManager>();
            Make<AuthManager>();
            Make<InputManager>();
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.transform.position = Eye;
            // The camera stands at Eye with no rotation, so it looks along +Z.
            Make<CameraManager>(("_mainCamera", camera));
            PlayerSceneObjects();
        }

        protected static GameObject Networked(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkObject>();
            return go;
        }

        protected void Fireworks(params BaseEntityDefinition[] items)
        {
            var collection = Asset<EntityDefinitionCollection>(("_entities", items.ToList()));
            Make<EntityDefinitionRepository>(("_defaultEntityDefinitionCollection", collection));
            HostManagers(new GameHostConfig());
            var fuseConnection = EngineLoop.CreatePrefab("FuseConnection");
            fuseConnection.AddComponent<NetworkObject>();
            // The fuse-connection prefab receives every connection type found under
            // Resources/FuseConnectionTypes.
            var connection = Make<FuseConnection>(fuseConnection, ("_fuseConnectionTypes", Resources.LoadAll<FuseConnectionMetadata>("FuseConnectionTypes")));
            var manager = Networked("FireworksManager");
            // The manager stays inactive while its fields are set. Its prefab reference is then in
            // place before the component wakes on reactivation.
            manager.SetActive(false);
            Make<FireworksManager>(manager, ("_fuseConnectionPrefab", connection));
            manager.SetActive(true);
        }

        protected static GameObject StartHost(GameObject playerPrefab = null)
        {
            var networkManager = StartNetworkHost(playerPrefab);
            // The null-conditional call skips the shared config when no SharedNetworkManager
            // exists.
            SharedNetworkManager.Instance?.SetSharedGameHostConfig(string.Empty, HostNetworkManager.Instance.Config);
            EngineLoop.Step();
            // Returns null when the host has no local player object, such as when no player prefab
            // was given.
            return networkManager.LocalClient.PlayerObject?.gameObject;
        }

        protected GameObject Player(params BaseEntityDefinition[] items)
        {
            Scene();
            Fireworks(items);
            return StartHost(NetworkManagerPrefab().NetworkConfig.PlayerPrefab);
        }

        /// <summary>
        /// The true argument includes inactive children, so disabled tools are found too.
        /// </summary>
        protected static T Tool<T>(GameObject player) where T : Component => player.GetComponentInChildren<T>(true);

        /// <summary>
        /// Makes prefab a networked physics body. A fuse on a child named Fuse and a connection
        /// point on a child named ConnectionPoint are linked to each other in both directions. The
        /// fuse ignites at its own transform, and _fuseTime is set to 1.
        /// </summary>
        private static T Body<T>(GameObject prefab) where T : Fuse
        {
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<BoxCollider>();
            var point = Child(prefab, "ConnectionPoint").AddComponent<FuseConnectionPoint>();
            var fuse = Make<T>(Child(prefab, "Fuse"), ("_connectionPoint", point), ("_fuseTime", 1f));
            SetField(fuse, "_ignitePositionTransform", fuse.transform);
            SetField(point, "_fuse", fuse);
            return fuse;
        }

        /// <summary>
        /// The prefab is cached per test-class instance, so each test loads the mod at most once.
        /// </summary>
        private GameObject _rocketPrefab;

        /// <summary>The test mod's firework (ModFile.RocketMod), loaded through UMod once a test: its behaviour is the mod's own.</summary>
        protected GameObject RocketPrefab()
        {
            if (_rocketPrefab == null)
            {
                // The mod file is taken from the Mods folder under DataPath.
                var loading = UMod.Mod.LoadAsync(new System.Uri(ModFile.RocketMod(System.IO.Path.Combine(DataPath, "Mods"))));
                Xunit.Assert.True(EngineLoop.RunUntil(() => loading.IsDone));
                _rocketPrefab = (GameObject)loading.Result.Assets.Find("Prefabs/Rocket").AssetObject;
            }
            return _rocketPrefab;
        }

        protected static GameObject ReceiverPrefab()
        {
            var receiver = EngineLoop.CreatePrefab("receiver");
            Make<FiringSystemReceiverBehavior>(receiver, ("_electricFuse", Body<FiringSystemElectricFuse>(receiver)));
            return receiver;
        }

        protected FireworkEntityDefinition Item(GameObject prefab) =>
            Asset<FireworkEntityDefinition>(("_id", prefab.name), ("_itemName", prefab.name), ("_prefabGameObject", prefab));

        protected static T Place<T>(GameObject prefab, Vector3 position) where T : Component
        {
            var instance = Object.Instantiate(prefab, position, Quaternion.identity);
            // The prefab must carry a NetworkObject, as each prefab built here does.
            instance.GetComponent<NetworkObject>().Spawn();
            return instance.GetComponent<T>();
        }
    }
}
