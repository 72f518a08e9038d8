/*
 * Gives map-scene tests a shared setup and small builders. These create ScriptableObject assets
 * with private fields filled by name, child objects under prefabs, keyboard presses, firework item
 * definitions, inventories, and a started host with its local player. The constructor registers
 * the start prefabs and creates one EntityDefinitionType with id "fireworks", which Item puts on
 * every definition it builds. SpawnPlayer makes the managers before starting the host and passes
 * the shared player prefab to the caller's setup first, so edits made there appear on the spawned
 * player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Input;
using FireworksMania.Inventory;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using Unity.Cinemachine;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem.Controls;

namespace FireworksMania.Tests.World
{
    /// <summary>Builds the parts of a map scene that the play-time jobs use: managers, cameras, the player and the host.</summary>
    public abstract class WorldTest : GameTest
    {
        /// <summary>
        /// One type per test instance, so item definitions in a test all share the same "fireworks"
        /// type object.
        /// </summary>
        protected readonly EntityDefinitionType FireworkType;

        protected WorldTest()
        {
            RegisterStartPrefabs();
            FireworkType = Asset<EntityDefinitionType>(("_id", "fireworks"));
        }

        /// <summary>Steps frames until the condition holds, giving file work on the thread pool real time to finish.</summary>
        protected static bool WaitFor(Func<bool> condition) => EngineLoop.RunUntil(() =>
        {
            // Sleeping at least 1 ms per frame means 5000 failed frames take at least five seconds
            // of real time before giving up.
            if (condition()) return true;
            System.Threading.Thread.Sleep(1);
            return false;
        }, 5000);

        protected static T Asset<T>(params (string Field, object Value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            foreach (var (field, value) in fields) SetField(asset, field, value);
            // The name is always set to the type name. Named overrides it when the tests tell
            // assets apart by name.
            asset.name = typeof(T).Name;
            return asset;
        }

        protected static T Named<T>(T asset, string name) where T : UnityEngine.Object
        {
            asset.name = name;
            return asset;
        }

        protected static T Child<T>(GameObject prefab, string name) where T : Component
        {
            var child = EngineLoop.CreatePrefab(name);
            child.transform.SetParent(prefab.transform);
            // Returns the child's existing T if it has one, otherwise adds one.
            return child.GetComponent<T>() ?? child.AddComponent<T>();
        }

        /// <summary>
        /// No frame is stepped, so the state holds until the caller releases it, and callers step
        /// the loop themselves.
        /// </summary>
        protected static void Press(ButtonControl button, bool pressed = true) => button.SetPressed(pressed);

        /// <summary>
        /// A frame after the press and another after the release let each edge be seen on its own.
        /// </summary>
        protected static void Tap(ButtonControl button)
        {
            button.SetPressed(true);
            EngineLoop.Step();
            button.SetPressed(false);
            EngineLoop.Step();
        }

        protected FireworkEntityDefinition Item(string id, string name, bool networked = true, GameObject prefab = null)
        {
            prefab ??= EngineLoop.CreatePrefab(id);
            // NetworkObject is added only when the prefab lacks one, so a prefab passed in with
            // one does not get a second.
            if (networked && !prefab.GetComponent<NetworkObject>()) prefab.AddComponent<NetworkObject>();
            return Asset<FireworkEntityDefinition>(("_id", id), ("_itemName", name), ("_prefabGameObject", prefab), ("_entityDefinitionType", FireworkType));
        }

        protected static LockedEntityDefinition Locked(string id, bool showWhenLocked)
        {
            var locked = new LockedEntityDefinition();
            SetField(locked, "_entityId", id);
            SetField(locked, "_showInInventoryWhenLocked", showWhenLocked);
            return locked;
        }

        protected static InventoryManager Inventory(IEnumerable<BaseEntityDefinition> items, params LockedEntityDefinition[] locked)
        {
            // The repository is made with the collection before InventoryManager is made.
            var collection = Asset<EntityDefinitionCollection>(("_entities", items.ToList()), ("_lockedEntities", locked.ToList()));
            Make<EntityDefinitionRepository>(("_defaultEntityDefinitionCollection", collection));
            return Make<InventoryManager>();
        }

        private static CinemachineCamera ThirdPersonCamera()
        {
            // Each call makes a separate camera with a third-person follow component, whose
            // CameraDistance the zoom test reads.
            var camera = new GameObject("3rd person").AddComponent<CinemachineCamera>();
            camera.gameObject.AddComponent<CinemachineThirdPersonFollow>();
            return camera;
        }

        /// <summary>The start's player prefab.</summary>
        protected static GameObject PlayerPrefab() => NetworkManagerPrefab().NetworkConfig.PlayerPrefab;

        protected static SharedNetworkManager SharedManager(params string[] lockedIds)
        {
            var config = new GameHostConfig();
            // The given ids become the host config's locked inventory entities.
            config.GameConfig.LockedInventoryEntityIds = lockedIds;
            return HostManagers(config);
        }

        protected static Player StartHost(GameObject playerPrefab = null)
        {
            var networkManager = StartNetworkHost(playerPrefab);
            // With no prefab there is no player object to read, so null is returned.
            return playerPrefab == null ? null : networkManager.LocalClient.PlayerObject.GetComponent<Player>();
        }

        /// <summary>Settings, input, cameras, a floor and the local player of a started host.</summary>
        protected Player SpawnPlayer(Action<GameObject> setup = null)
        {
            Make<SettingsManager>();
            Make<AuthManager>();
            Make<InputManager>();
            Make<CameraManager>(("_mainCamera", new GameObject("Main Camera").AddComponent<Camera>()),
                ("_playerThirdPersonVirtualCamera", ThirdPersonCamera()), ("_playerThirdPersonReversedVirtualCamera", ThirdPersonCamera()),
                ("_playerFollowVirtualTarget", new GameObject("Follow target").transform));
            PlayerSceneObjects();
            var prefab = PlayerPrefab();
            setup?.Invoke(prefab);
            var player = StartHost(prefab);
            // One step runs the spawned player's first frame before the test uses it.
            EngineLoop.Step();
            return player;
        }
    }
}
