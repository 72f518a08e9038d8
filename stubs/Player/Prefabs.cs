// The start's prefab table: what the Unity project's saved prefabs under Resources/ hold, by path, for Bootstrapper and MainLoader,
// with the prefabs they reference (network managers, the player with its tools).
extern alias Game;
using System;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using DevDunk.AnimatorLOD;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania;
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Initialization;
using FireworksMania.Interactions;
using FireworksMania.Interactions.Tools;
using FireworksMania.Modding;
using FireworksMania.Persistance;
using FireworksMania.ScriptableObjects;
using FireworksMania.UI;
using FireworksMania.UI.FiringSystem;
using Netcode.Transports.Facepunch;
using QFSW.QC;
using Tayx.Graphy;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InputManager = FireworksMania.Input.InputManager;
using PlayerBehaviour = Game::Player;

namespace Player
{
    internal static class Prefabs
    {
        internal static void Register()
        {
            Resources.RegisterPrefab("Prefabs/UI/EventSystem", typeof(EventSystem));
            Resources.RegisterPrefab("Prefabs/UI/PopupCanvas", typeof(Canvas));
            Resources.RegisterPrefab("Prefabs/UI/UINotificationManager", typeof(UINotificationManager));
            var badWords = Resources.RegisterPrefab("Prefabs/UI/BadWordManager", typeof(BadWordManager)).GetComponent<BadWordManager>();
            Set(badWords, "_badWordsCSVFile", Resources.Load<TextAsset>("Data/BadWords"));
            Set(badWords, "_positiveSentencesCSVFile", Resources.Load<TextAsset>("Data/PositiveSentences"));
            Resources.RegisterPrefab("Prefabs/UnityServiceInitializer", typeof(UnityServiceInitializer));
            Resources.RegisterPrefab("Prefabs/SettingsManager", typeof(SettingsManager));
            Resources.RegisterPrefab("Prefabs/GameHostConfigPersistenceManager", typeof(GameHostConfigPersistenceManager));
            Resources.RegisterPrefab("Prefabs/AuthManager", typeof(AuthManager));
            Resources.RegisterPrefab("Prefabs/BannedPlayersManager", typeof(BannedPlayersManager));
            Resources.RegisterPrefab("Prefabs/SteamManager", typeof(SteamManager));
            Resources.RegisterPrefab("Prefabs/GraphyManager", typeof(GraphyManager), typeof(GraphyUIController));
            var sceneLoading = Resources.RegisterPrefab("Prefabs/SceneLoadingManager", typeof(SceneLoadingManager)).GetComponent<SceneLoadingManager>();
            var networkManager = Prefab("NetworkManager", typeof(UnityTransport), typeof(FacepunchTransport), typeof(NetworkManager));
            networkManager.GetComponent<NetworkManager>().NetworkConfig.PlayerPrefab = PlayerPrefab();
            var host = Add<HostNetworkManager>(Prefab("HostNetworkManager"), ("_networkManagerPrefab", networkManager),
                ("_sharedNetworkManagerPrefab", Prefab("SharedNetworkManager", typeof(NetworkObject), typeof(SharedNetworkManager)).GetComponent<SharedNetworkManager>()));
            var client = Add<ClientNetworkManager>(Prefab("ClientNetworkManager"), ("_networkManagerPrefab", networkManager));
            Set(sceneLoading, "_hostNetworkManagerPrefab", host);
            Set(sceneLoading, "_clientNetworkManagerPrefab", client);
            Resources.RegisterPrefab("Prefabs/MasterAudio", typeof(MasterAudio), typeof(MasterAudioManager));
            Resources.RegisterPrefab("Prefabs/QuantumConsoleManager", typeof(QuantumConsole), typeof(ConsoleUIController));
            var modManager = Resources.RegisterPrefab("Prefabs/ModManager", typeof(ModManager)).GetComponent<ModManager>();
            Set(modManager, "_buildInMapDefinitions", new[] { Resources.Load<MapDefinition>("Maps/Flat") });
            Resources.RegisterPrefab("Prefabs/InputManager", typeof(InputManager));
            Resources.RegisterPrefab("Prefabs/Main Prefab", typeof(GameInitializer));
            Resources.RegisterPrefab("Prefabs/Quantum Console Variant Prefab", typeof(QuantumConsole));
        }

        /// <summary>The player: body, movement, animation, character, respawn, name tag, voice, teleport, zoom, perspective, the look-at ray,
        /// pick-up and, at eye height, the tools.</summary>
        private static GameObject PlayerPrefab()
        {
            var player = Prefab("Player", typeof(NetworkObject), typeof(PlayerNameController), typeof(FMCharacterController), typeof(PlayerFootstepController),
                typeof(Animator), typeof(PlayerAnimationController), typeof(AnimatorLODObject), typeof(PlayerZoomController), typeof(PlayerPerspectiveController));
            player.AddComponent<CapsuleCollider>().center = Vector3.up;
            player.AddComponent<Rigidbody>().isKinematic = true; // a moving body reports its triggers
            var body = player.GetComponent<FMCharacterController>();
            var cameraRoot = Child(player, "CameraRoot", new Vector3(0f, 1.6f, 0f));
            var nameTag = Child(player, "Name", Vector3.up * 2f);
            Set(player.GetComponent<PlayerNameController>(), "_playerNameText", nameTag.AddComponent<TextMeshProUGUI>());
            var character = Add<PlayerCharacterController>(player, ("_characterController", body), ("_footstepController", player.GetComponent<PlayerFootstepController>()),
                ("_playerCameraRoot", cameraRoot.transform));
            Add<PlayerRespawnController>(player, ("_characterController", body));
            player.AddComponent<PlayerBehaviour>();
            var voice = Add<PlayerVoiceChatController>(player, ("_playerHeadPositionGameObject", cameraRoot),
                ("_voiceMutedImage", Child(player, "Voice muted").AddComponent<Image>()), ("_voiceActivityImage", Child(player, "Voice activity").AddComponent<Image>()));
            var customization = Add<PlayerCustomizationController>(player, ("_bodyRootNode", Child(player, "Body")),
                ("_defaultCharacterDefinition", Resources.Load<CharacterDefinition>("Characters/Default")),
                ("_playerAnimationController", player.GetComponent<PlayerAnimationController>()), ("_playerCharacterController", character),
                ("_animatorLodObject", player.GetComponent<AnimatorLODObject>()), ("_playerVoiceChatController", voice), ("_playerLayerMask", (LayerMask)LayerMask.GetMask("Player")));
            Add<PlayerNameTagController>(player, ("_uiView", nameTag.AddComponent<UIView>()), ("_playerCustomizationController", customization));
            Add<PlayerTeleportController>(player, ("_mask", (LayerMask)~0));
            Add<LookingAtGameObject>(player, ("_playerGameObject", player), ("_mask", (LayerMask)~0));

            var tools = Child(player, "Tools", cameraRoot.transform.localPosition);
            var torch = Add<TorchTool>(Child(tools, "Torch"), ("_torchIgnitionPoint", Child(tools, "Torch tip").transform));
            var ignite = Add<IgniteTool>(Child(tools, "IgniteTool"), ("_activeTorchTool", torch));
            var pickup = Add<ObjectPickup>(Child(player, "ObjectPickup"), ("_holdPosition", Child(tools, "Hold", Vector3.forward).transform),
                ("_holdLayerMask", (LayerMask)(1 << 8)));
            var edit = Add<FiringSystemReceiverEditUIController>(Child(tools, "Receiver edit"),
                ("_firingSystemReceiverEditCanvas", Child(tools, "Canvas").AddComponent<Canvas>()));
            // Both laser tools draw with the holder's beam and marker, which stay active while the tools come and go.
            var beam = Child(tools, "Beam").AddComponent<Laserbeam>();
            var marker = Child(tools, "Marker").AddComponent<PlacementMarker>();
            var spawner = Child(tools, "SpawnTool");
            var physics = Child(tools, "PhysicsTool");
            foreach (var laserTool in new[] { spawner, physics }) Add<LaserPointer>(laserTool, ("_laserbeam", beam), ("_placementMarker", marker));
            var flashlight = Add<Flashlight>(Child(tools, "Flashlight"), ("_light", Child(tools, "Light").AddComponent<Light>()));
            string[] fuseTypes = { "Slow", "Normal", "Fast" };
            Add<ToolsManager>(tools,
                ("_useTool", Add<UseTool>(Child(tools, "UseTool"))),
                ("_pickUpTool", Add<PickUpTool>(Child(tools, "PickUpTool"), ("_objectPickup", pickup), ("_igniteTool", ignite))),
                ("_spawnerTool", spawner.AddComponent<SpawnTool>()),
                ("_flashlightTool", Add<FlashlightTool>(Child(tools, "FlashlightTool"), ("_flashlight", flashlight))),
                ("_toolItems", new BaseTool[]
                {
                    physics.AddComponent<PhysicsTool>(), ignite,
                    Add<FuseConnectionTool>(Child(tools, "FuseConnectionTool"),
                        ("_fuseConnectionTypes", fuseTypes.Select(x => Resources.Load<FuseConnectionMetadata>("FuseConnectionTypes/" + x)).ToArray()),
                        ("_electricFuseConnectionType", Resources.Load<FuseConnectionMetadata>("FuseConnectionTypes/Electric"))),
                    Add<EraserTool>(Child(tools, "EraserTool")), Add<DayNightTimeTool>(Child(tools, "DayNightTimeTool")),
                    Add<FiringSystemTool>(Child(tools, "FiringSystemTool"), ("_firingSystemReceiverEditUIController", edit))
                }));
            return player;
        }

        /// <summary>A prefab that only other prefabs reference (not loaded by path).</summary>
        private static GameObject Prefab(string name, params Type[] componentTypes)
        {
            var prefab = EngineLoop.CreatePrefab(name);
            foreach (Type type in componentTypes) prefab.AddComponent(type);
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
        {
            var child = EngineLoop.CreatePrefab(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        private static T Add<T>(GameObject prefab, params (string Field, object Value)[] fields) where T : Component
        {
            var component = prefab.AddComponent<T>();
            foreach (var (field, value) in fields) Set(component, field, value);
            return component;
        }

        /// <summary>Sets a serialized field, declared by the component's type or one of its base types.</summary>
        private static void Set(object component, string field, object value)
        {
            Type type = component.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) == null) type = type.BaseType;
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).SetValue(component, value);
        }
    }
}
