using System.Linq;
using Enviro;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Behaviors.FiringSystem;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Fireworks.Parts;
using FireworksMania.FiringSystem;
using FireworksMania.Input;
using FireworksMania.Interactions;
using FireworksMania.Interactions.Tools;
using FireworksMania.Inventory;
using FireworksMania.ScriptableObjects;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using FireworksMania.Tests.Mods;
using FireworksMania.UI.FiringSystem;
using FireworksMania.UI.Play;
using Doozy.Runtime.UIManager.Containers;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace FireworksMania.Tests.Tools
{
    /// <summary>
    /// Builds a map scene as the play-time jobs meet it: managers, sky, host and the local player's tool rig, as the
    /// scene and the player prefab hold them (serialized fields set before they wake). The player stands at the
    /// origin; the camera is at eye height looking along +Z.
    /// </summary>
    public abstract class ToolsTest : GameTest
    {
        protected static readonly Vector3 Eye = new Vector3(0f, 1.6f, 0f);
        protected static readonly ButtonControl Primary = Mouse.current.leftButton;
        protected static readonly ButtonControl Secondary = Mouse.current.rightButton;
        protected static readonly ButtonControl Interact = Keyboard.current[Key.E];
        private static readonly ButtonControl[] Buttons = new[] { Key.E, Key.F, Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4, Key.Digit5 }
            .Select(x => Keyboard.current[x]).Append(Primary).Append(Secondary).ToArray();

        protected FuseConnectionMetadata[] FuseTypes;
        protected FuseConnectionMetadata ElectricFuse;

        protected ToolsTest()
        {
            ResetInputAndSettings();
            FuseTypes = new[] { FuseType("slow", 0.5f), FuseType("normal", 1f), FuseType("fast", 4f) };
            ElectricFuse = FuseType("electric", 100f);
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
            CoreSettings.AutoDespawnFireworks = CoreSettings.EnableExplosionPhysicsForces = CoreSettings.EnableIgnitionForces = CoreSettings.EnableDestruction = true;
            FuseConnectionPoint.IsFuseConnectionToolEnabled = false;
        }

        protected static T Asset<T>(params (string Field, object Value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            foreach (var (field, value) in fields) SetField(asset, field, value);
            return asset;
        }

        protected static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
        {
            var child = parent.scene.IsValid() ? new GameObject(name) : EngineLoop.CreatePrefab(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        private static FuseConnectionMetadata FuseType(string id, float rate) =>
            Asset<FuseConnectionMetadata>(("_typeId", id), ("_typeName", id), ("_burnRateInMeterPerSecond", rate));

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
            Make<InputManager>();
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.transform.position = Eye;
            Make<CameraManager>(("_mainCamera", camera));
            new GameObject("Enviro").AddComponent<EnviroManager>();
            Make<DayNightTimeManager>(Networked("DayNightTimeManager"));
            Make<CustomUIController>(("_customUIViewContainer", new GameObject("Custom").AddComponent<UIView>()));
            Make<FiringSystemManager>();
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
            SetField(Make<HostNetworkManager>(), "_currentGameConfig", new GameHostConfig());
            Make<SharedNetworkManager>(Networked("SharedNetworkManager"));
            var fuseConnection = EngineLoop.CreatePrefab("FuseConnection");
            fuseConnection.AddComponent<NetworkObject>();
            var connection = Make<FuseConnection>(fuseConnection, ("_fuseConnectionTypes", FuseTypes.Append(ElectricFuse).ToArray()));
            var manager = Networked("FireworksManager");
            manager.SetActive(false);
            Make<FireworksManager>(manager, ("_fuseConnectionPrefab", connection));
            manager.SetActive(true);
        }

        protected static GameObject StartHost(GameObject playerPrefab = null)
        {
            var networkManager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            networkManager.NetworkConfig.PlayerPrefab = playerPrefab;
            Xunit.Assert.True(networkManager.StartHost());
            SharedNetworkManager.Instance?.SetSharedGameHostConfig(string.Empty, HostNetworkManager.Instance.Config);
            EngineLoop.Step();
            return networkManager.LocalClient.PlayerObject?.gameObject;
        }

        protected GameObject PlayerPrefab()
        {
            var player = EngineLoop.CreatePrefab("Player");
            player.AddComponent<NetworkObject>();
            Make<LookingAtGameObject>(player, ("_playerGameObject", player), ("_mask", (LayerMask)~0));
            var tools = Child(player, "Tools", Eye);
            T Tool<T>(params (string, object)[] fields) where T : Component => Make<T>(Child(tools, typeof(T).Name), fields);

            var torch = Make<TorchTool>(Child(tools, "Torch"), ("_torchIgnitionPoint", Child(tools, "Torch tip").transform));
            var ignite = Tool<IgniteTool>(("_activeTorchTool", torch));
            var pickup = Make<ObjectPickup>(Child(player, "ObjectPickup"), ("_holdPosition", Child(tools, "Hold", Vector3.forward).transform),
                ("_holdLayerMask", (LayerMask)(1 << 8)));
            var edit = Make<FiringSystemReceiverEditUIController>(Child(tools, "Receiver edit"),
                ("_firingSystemReceiverEditCanvas", Child(tools, "Canvas").AddComponent<Canvas>()));
            // Both laser tools draw with the holder's beam and marker, which stay active while the tools come and go.
            var beam = Child(tools, "Beam").AddComponent<Laserbeam>();
            var marker = Child(tools, "Marker").AddComponent<PlacementMarker>();
            var spawner = Child(tools, "SpawnTool");
            var physics = Child(tools, "PhysicsTool");
            foreach (var tool in new[] { spawner, physics }) Make<LaserPointer>(tool, ("_laserbeam", beam), ("_placementMarker", marker));
            var flashlight = Make<Flashlight>(Child(tools, "Flashlight"), ("_light", Child(tools, "Light").AddComponent<Light>()));
            Make<ToolsManager>(tools,
                ("_useTool", Tool<UseTool>()),
                ("_pickUpTool", Tool<PickUpTool>(("_objectPickup", pickup), ("_igniteTool", ignite))),
                ("_spawnerTool", Make<SpawnTool>(spawner)),
                ("_flashlightTool", Tool<FlashlightTool>(("_flashlight", flashlight))),
                ("_toolItems", new BaseTool[]
                {
                    Make<PhysicsTool>(physics), ignite,
                    Tool<FuseConnectionTool>(("_fuseConnectionTypes", FuseTypes), ("_electricFuseConnectionType", ElectricFuse)),
                    Tool<EraserTool>(), Tool<DayNightTimeTool>(), Tool<FiringSystemTool>(("_firingSystemReceiverEditUIController", edit))
                }));
            return player;
        }

        protected GameObject Player(params BaseEntityDefinition[] items)
        {
            Scene();
            Fireworks(items);
            return StartHost(PlayerPrefab());
        }

        protected static T Tool<T>(GameObject player) where T : Component => player.GetComponentInChildren<T>(true);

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

        private GameObject _rocketPrefab;

        /// <summary>The test mod's firework (ModFile.RocketMod), loaded through UMod once a test: its behaviour is the mod's own.</summary>
        protected GameObject RocketPrefab()
        {
            if (_rocketPrefab == null)
            {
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
            instance.GetComponent<NetworkObject>().Spawn();
            return instance.GetComponent<T>();
        }
    }
}
