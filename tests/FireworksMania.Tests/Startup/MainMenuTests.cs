/*
 * Tests main-menu pieces one at a time: the cursor and input context, the video background toggle,
 * URL and quit buttons, and the legacy map list. Each test adds components to the shared Managers
 * object or to new objects. It reads private fields by name through GetField, writes them with
 * SetField, and drives frames with EngineLoop until the expected state shows.
 */
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Input;
using FireworksMania.UI;
using FireworksMania.UI.MainMenu;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;
using ModManager = FireworksMania.Modding.ModManager;

namespace FireworksMania.Tests.Startup
{
    public class MainMenuTests : GameTest
    {
        /// <summary>
        /// Holds a SettingsManager added in the constructor, and some tests add more managers to
        /// this same object.
        /// </summary>
        private readonly GameObject _managers;

        public MainMenuTests()
        {
            _managers = new GameObject("Managers");
            _managers.AddComponent<SettingsManager>();
        }

        [Fact]
        public void MainMenuFreesTheCursorForTheUI()
        {
            var input = _managers.AddComponent<InputManager>();
            new GameObject("MainMenu").AddComponent<MainMenuUIController>();
            EngineLoop.Step();

            // The menu uses the text-input context and leaves the cursor unlocked so the UI can be
            // clicked.
            Assert.Equal(InputContext.TextInputGeneral, input.CurrentContext);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
        }

        [Fact]
        public void VideoBackgroundCanBeTurnedOffAndStaysOff()
        {
            var background = new GameObject("Background").AddComponent<MainMenuBackgroundVideoUIController>();
            // Both fields are read before the step, and the step then lets the controller turn the
            // video on and the fallback image off.
            var player = GetField<VideoPlayer>(background, "_player");
            var fallback = GetField<GameObject>(background, "_fallbackImage");
            EngineLoop.Step();
            Assert.True(player.gameObject.activeSelf);
            Assert.False(fallback.activeSelf);

            // Turning the video off swaps which of the two objects is active.
            background.ToggleEnableVideoBackground();
            Assert.False(player.gameObject.activeSelf);
            Assert.True(fallback.activeSelf);

            // A toggle button made afterwards reads the stored choice, so its toggle starting off
            // shows the setting stayed off.
            var toggleButton = new GameObject("Toggle").AddComponent<MainMenuBackgroundVideoToggleButtonUIController>();
            EngineLoop.Step();
            Assert.False(GetField<Doozy.Runtime.UIManager.Components.UIToggle>(toggleButton, "_toggle").isOn);
        }

        [Fact]
        public void UrlButtonOpensItsPage()
        {
            string opened = null;
            // The null-coalescing assignment keeps only the first log line that mentions OpenURL.
            // Later lines leave it unchanged.
            Application.LogCallback onLog = (message, _, _) => opened ??= message.Contains("OpenURL") ? message : null;
            Application.logMessageReceived += onLog;
            var button = new GameObject("Discord").AddComponent<GotoUrlButton>();
            button.Url = "https://example.com/community";
            button.GotoUrl();
            Application.logMessageReceived -= onLog;

            Assert.Contains(button.Url, opened);
        }

        [Fact]
        public void QuitButtonEndsTheGame()
        {
            new GameObject("Quit").AddComponent<ApplicationQuitButton>().Quit();
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void LegacyMapListLoadsThePickedMap()
        {
            _managers.AddComponent<SceneLoadingManager>();
            SettingsManager.Instance.ModTermsOfUseAccepted = true;
            var flat = ScriptableObject.CreateInstance<MapDefinition>();
            SetField(flat, "_mapName", "Flat");
            SetField(flat, "_sceneName", "Flat");
            // The map list is set on the prefab before Instantiate, so the live copy is made with
            // the single Flat map.
            var modManager = EngineLoop.CreatePrefab("ModManager").AddComponent<ModManager>();
            SetField(modManager, "_buildInMapDefinitions", new[] { flat });
            Object.Instantiate(modManager);

            var list = new GameObject("MapList").AddComponent<MapSelectionUIController>();
            list.Refresh();
            var container = GetField<GameObject>(list, "_mapButtonListContainer").transform;
            // The buttons appear over frames, so the test waits until the container holds exactly
            // one child, the Flat map.
            Assert.True(EngineLoop.RunUntil(() => container.childCount == 1));

            // Pressing the only button must load the scene named by the map's _sceneName.
            container.GetChild(0).GetComponent<MapSelectionButton>().LoadMap();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("Flat").isLoaded));
        }
    }
}
