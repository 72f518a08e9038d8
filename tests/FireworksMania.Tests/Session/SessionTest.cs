/*
 * Base for the session tests. It builds the start-up managers, gives each loaded scene the manager
 * components its real scene carries, and offers polling helpers and builders for the host and join
 * views. OnSceneLoaded is hooked to the engine's scene-loaded event for the test's lifetime and
 * hands every loaded scene a new root object. SceneObjects then adds that scene's components,
 * followed by the test's own SceneLoaded callback. WaitFor steps frames against a wall clock and
 * is how the tests wait for lobby, network and file work.
 */
using System.Linq;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Persistance;
using FireworksMania.UI.Host;
using Doozy.Runtime.UIManager.Components;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using System;
using System.Reflection;
using Object = UnityEngine.Object;
using UnityEngine;
using Xunit;
using UnityEngine.SceneManagement;
using FireworksMania.Inventory;

namespace FireworksMania.Tests.Session
{
    /// <summary>The start-up managers, as Bootstrapper makes them from the start's prefab table, and the scenes' objects.</summary>
    public abstract class SessionTest : GameTest
    {
        protected SessionTest()
        {
            AuthenticationService.Instance.SignInAnonymouslyAsync();
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public override void Dispose()
        {
            // sceneLoaded is a static event; without this, a finished test's handler would still
            // run on later tests' scene loads.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            base.Dispose();
        }

        /// <summary>Objects a test adds to a scene when it loads (engine scenes are not written).</summary>
        protected Action<string> SceneLoaded;

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var root = new GameObject(scene.name + " objects");
            // A new GameObject lands in the active scene, which need not be the scene just loaded,
            // so the root is moved into it explicitly.
            SceneManager.MoveGameObjectToScene(root, scene);
            SceneObjects(scene.name, root);
        }

        /// <summary>Creates what the scene holds (engine scenes are not written), then what the test adds.</summary>
        protected virtual void SceneObjects(string sceneName, GameObject root)
        {
            // Only MapEssentials, Weather and Flat get components. Any other scene keeps just its
            // empty root, and the test's callback runs for every scene either way.
            switch (sceneName)
            {
                case "MapEssentials":
                    root.AddComponent<EntityDefinitionRepository>();
                    root.AddComponent<DestructionObjectPool>();
                    // Each networked manager shares a GameObject with a NetworkObject.
                    // DayNightTimeManager gets an object of its own, apart from the blueprint and
                    // fireworks managers.
                    AddTo(root, typeof(NetworkObject), typeof(BlueprintManager), typeof(FireworksManager));
                    AddTo(root, typeof(NetworkObject), typeof(DayNightTimeManager));
                    root.AddComponent<FiringSystem.FiringSystemManager>();
                    break;
                case "Weather":
                    AddTo(root, typeof(NetworkObject), typeof(WeatherManager));
                    root.AddComponent<Enviro.EnviroManager>();
                    break;
                case "Flat":
                    root.AddComponent<CameraManager>();
                    root.AddComponent<UI.Play.UIManager>();
                    root.AddComponent<UI.Play.CustomUIController>();
                    break;
            }
            SceneLoaded?.Invoke(sceneName);
        }

        /// <summary>
        /// Creates one object carrying all the given components and names it after the last one;
        /// AddTo(root, NetworkObject, WeatherManager) makes "WeatherManager". It is moved into the
        /// root's scene but not parented to the root.
        /// </summary>
        private static void AddTo(GameObject root, params Type[] components) =>
            SceneManager.MoveGameObjectToScene(new GameObject(components[^1].Name, components), root.scene);

        protected static void StartManagers(bool termsAccepted = true)
        {
            Bootstrap();
            // Set after Bootstrap, so it overrides whatever the newly made settings manager holds.
            SettingsManager.Instance.ModTermsOfUseAccepted = termsAccepted;
        }

        /// <summary>Runs frames until the condition holds; file and lobby work runs on the thread pool, so frames are given real time too.</summary>
        protected static bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // The condition is checked before each frame, so a condition already true returns
            // without stepping. Past the limit (ten seconds by default) it returns false for the
            // caller's assertion to report.
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                EngineLoop.Step();
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        protected static void Await(System.Threading.Tasks.Task task)
        {
            Assert.True(WaitFor(() => task.IsCompleted));
            // GetResult rethrows a faulted task's exception, so the test fails with the task's own
            // error rather than just a timeout.
            task.GetAwaiter().GetResult();
        }

        protected static bool IsHosting() => HostNetworkManager.Instance != null && SharedNetworkManager.Instance != null
            && NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;

        /// <summary>Loads the map and starts hosting, as the host view does with the config.</summary>
        protected static void StartHost(GameHostConfig config)
        {
            SceneLoadingManager.Instance.LoadGameAsHostAsync(config);
            // The popup texts become the failure message when hosting never starts.
            Assert.True(WaitFor(IsHosting), string.Join("; ", PopupTexts()));
            EngineLoop.RunFrames(2);
        }

        protected static GameHostConfig Config(ConnectionTypes type, int maxPlayers = 6)
        {
            var config = new GameHostConfig();
            config.HostConfig.ConnectionType = type;
            config.HostConfig.MaxPlayers = maxPlayers;
            // Every config hosts Flat, which SceneObjects furnishes with its camera and UI
            // managers.
            config.GameConfig.Map = "Flat";
            return config;
        }

        protected static T Prefab<T>() where T : Component => EngineLoop.CreatePrefab(typeof(T).Name).AddComponent<T>();

        protected static HostGameSettingsUIController GameSettings()
        {
            // The mod row prefab gets child objects for its toggle and label, and the list gets an
            // empty container to hold its rows.
            var modItem = WithParts(Prefab<ModSelectionItemUIController>(), "_toggle", "_label");
            var modSelection = Make<ModSelectionUIController>(("_modListItemPrefab", modItem.gameObject), ("_modListItemContainer", new GameObject("Mods")));
            return Make<HostGameSettingsUIController>(("_modSelectionUiController", modSelection));
        }

        /// <summary>The main menu's host view (multiplayer or single-player) with its map list and settings.</summary>
        protected static HostViewUIController HostView(bool multiplayer)
        {
            var mapButton = Prefab<UI.Host.MapSelectionButton>();
            SetField(mapButton, "_toggle", mapButton.gameObject.AddComponent<UIToggle>()); // the button's own toggle
            return Make<HostViewUIController>(("_isMultiplayer", multiplayer),
                ("_hostSettingsUIController", Make<HostSettingsUIController>()),
                ("_hostGameSettingsUiController", GameSettings()),
                ("_mapListUIController", Make<MapListUIController>(("_mapSelectButtonPrefab", mapButton), ("_mapButtonToggleGroup", Make<UIToggleGroup>()))));
        }

        /// <summary>Gives the component its own child objects for the named fields, as its prefab holds them.</summary>
        protected static T WithParts<T>(T component, params string[] fields) where T : Component
        {
            foreach (string field in fields)
            {
                // Public fields may be inherited, but a non-public field must be declared on T
                // itself to be found.
                var info = typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                var child = new GameObject(field);
                child.transform.SetParent(component.transform);
                // A GameObject field receives the child itself. Any other field gets a new
                // component of the field's type on the child, for example a TextMeshProUGUI for a
                // text field.
                info.SetValue(component, info.FieldType == typeof(GameObject) ? child : child.AddComponent(info.FieldType));
            }
            return component;
        }

        protected static Lobby FindLobby(string code) =>
            LobbyService.Instance.QueryLobbiesAsync(new QueryLobbiesOptions { Count = 100 }).Result.Results.SingleOrDefault(x => x.LobbyCode == code);

        protected static string[] PopupTexts() =>
            Object.FindObjectsOfType<UIPopup>().SelectMany(p => p.texts).ToArray();
    }
}
