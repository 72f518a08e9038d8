/*
 * Drives the blueprint save, list, load and delete flow end to end on a host with spawned rockets.
 * The constructor wires a fireworks manager, a player, the blueprint list panel and a loading
 * view. Each test acts through the UI controllers and confirms any popup with its first button. It
 * then waits for the loading view to appear and then disappear before it checks the files under
 * DataPath/Blueprints, the listed rows, the spawned entities and the input context. Rows, Entities
 * and Popup search the scene again on every call, so they reflect the state at that moment.
 */
using System.IO;
using System.Linq;
using Doozy.Runtime.Reactor;
using Doozy.Runtime.UIManager.Components;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Persistence;
using FireworksMania.Input;
using FireworksMania.Persistance;
using FireworksMania.UI;
using FireworksMania.UI.Inventory;
using FireworksMania.UI.Play;
using FireworksMania.UI.ToolsMenu;
using Newtonsoft.Json;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.World
{
    public class BlueprintTests : WorldTest
    {
        /// <summary>
        /// Shared by SpawnRockets and by the checks on the saved file.
        /// </summary>
        private readonly FireworkEntityDefinition _rocket;
        private readonly BlueprintUIController _ui;
        private readonly UIView _loadingView;

        // A host with the fireworks manager, a player, the blueprint panel and its loading view.
        public BlueprintTests()
        {
            var prefab = EngineLoop.CreatePrefab("rocket");
            prefab.AddComponent<Rigidbody>();
            _rocket = Item("rocket", "Rocket", prefab: prefab);
            // The saveable entity points back at its own definition, so a saved rocket records the
            // id rocket that the tests later read from the JSON.
            SetField(prefab.AddComponent<SaveableEntity>(), "_entityDefinition", _rocket);
            Inventory(new[] { _rocket });
            Make<SceneLoadingManager>();
            Make<UINotificationManager>();
            SharedManager();
            var effect = EngineLoop.CreatePrefab("Spawn effect");
            effect.AddComponent<NetworkObject>();
            var manager = new GameObject("FireworksManager");
            // The object stays inactive while its components are added, so their Awake and
            // OnEnable run only after _spawnEffectPrefab is set, when it is activated below.
            manager.SetActive(false);
            manager.AddComponent<NetworkObject>();
            manager.AddComponent<FireworksManager>();
            SetField(manager.GetComponent<BlueprintManager>(), "_spawnEffectPrefab", effect);
            manager.SetActive(true);
            SpawnPlayer();

            // Row template for the file list: a toggle for selection plus a list item controller
            // with a title text child that the tests read.
            var row = EngineLoop.CreatePrefab("Row");
            row.AddComponent<UIToggle>();
            SetField(row.AddComponent<BlueprintListItemUIController>(), "_titleText", Child<TextMeshProUGUI>(row, "Title"));
            var rows = new GameObject("Rows");
            rows.AddComponent<UIToggleGroup>();
            var list = Make<BlueprintsFileListUIController>(("_blueprintItemsContainer", rows), ("_blueprintListItemButtonPrefab", row.GetComponent<BlueprintListItemUIController>()));
            _ui = Make<BlueprintUIController>(("_blueprintsFileListUiController", list));
            _loadingView = new GameObject("Loading").AddComponent<UIView>();
            Make<BlueprintLoadingUIController>(("_blueprintLoadingView", _loadingView), ("_progressor", new GameObject("Bar").AddComponent<Progressor>()));
            // One engine step lets the freshly built objects start before any test acts.
            EngineLoop.Step();
        }

        /// <summary>
        /// Each row under the Rows container is one listed blueprint file, so the array length is
        /// the file count.
        /// </summary>
        private static BlueprintListItemUIController[] Rows() =>
            GameObject.Find("Rows").GetComponentsInChildren<BlueprintListItemUIController>();

        /// <summary>
        /// Counts only saveable entities parented under the fireworks manager, which is where the
        /// tests expect spawned and loaded rockets to be.
        /// </summary>
        private static GameObject[] Entities() =>
            FireworksManager.Instance.GetComponentsInChildren<SaveableEntity>().Select(x => x.gameObject).ToArray();

        /// <summary>
        /// Single throws unless exactly one popup exists, so every call also asserts that one
        /// dialog is open.
        /// </summary>
        private static UIPopup Popup() => Object.FindObjectsOfType<UIPopup>().Single();

        private void SpawnRockets()
        {
            // The first rocket is turned and kinematic, and the second is upright and not
            // kinematic. A round trip must therefore keep both the position and the kinematic flag
            // of each entity.
            FireworksManager.Instance.Spawn(_rocket, new Vector3(1f, 0f, 2f), Quaternion.Euler(0f, 90f, 0f), Vector3.zero, spawnAsIsKinematic: true);
            FireworksManager.Instance.Spawn(_rocket, new Vector3(-3f, 0f, 5f), Quaternion.identity, Vector3.zero);
        }

        [Fact]
        public void SaveAsWritesTheShowListsItAndDeleteRemovesIt()
        {
            SpawnRockets();

            _ui.SaveAs();
            // The test places a name field inside the popup for the controller to read the
            // blueprint name from; the first button confirms.
            var name = new GameObject("Name").AddComponent<TMP_InputField>();
            name.transform.SetParent(Popup().transform);
            name.text = "My show";
            Popup().buttons[0].Click();

            Assert.True(WaitFor(() => _loadingView.isVisible));
            // Together with the wait above, this requires the save to show progress, then finish
            // with the new file listed.
            Assert.True(WaitFor(() => !_loadingView.isVisible && Rows().Length == 1));
            Assert.Equal(InputContext.GamePlay, InputManager.Instance.CurrentContext);
            var folder = Path.Combine(DataPath, "Blueprints");
            var saved = JsonConvert.DeserializeObject<SaveableBlueprintData>(File.ReadAllText(Path.Combine(folder, "My show.json")));
            // The description counts the two spawned rockets.
            Assert.Equal("Amazing show, containing 2 items!", saved.Description);
            Assert.Equal(new[] { "rocket", "rocket" }, saved.Entities.Select(x => x.EntityDefinitionId));
            Assert.Equal("My show", GetField<TMP_Text>(Rows()[0], "_titleText").text);
            // One save leaves exactly one backup file.
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "Backups")));

            // Deletion acts on the toggled row and needs a second popup confirmation.
            Rows()[0].GetComponent<UIToggle>().isOn = true;
            _ui.DeleteSelectedBlueprint();
            Popup().buttons[0].Click();
            Assert.True(WaitFor(() => Rows().Length == 0));
            Assert.False(File.Exists(Path.Combine(folder, "My show.json")));
        }

        [Fact]
        public void QuickSaveThenLoadBringsTheShowBack()
        {
            SpawnRockets();
            // Snapshot taken in entity order; the later comparison is order-sensitive, so loading
            // must recreate the rockets in the same order.
            var before = Entities().Select(x => (x.transform.position, x.GetComponent<Rigidbody>().isKinematic)).ToArray();
            Make<ToolMenuUIController>().QuickSave();
            Assert.True(WaitFor(() => _loadingView.isVisible));
            Assert.True(WaitFor(() => !_loadingView.isVisible));

            FireworksManager.Instance.ClearFireworks();
            // The step lets the clearing complete before the check that no entities remain.
            EngineLoop.Step();
            Assert.Empty(Entities());

            // The quick save appears as a row only after the list is refreshed.
            _ui.RefreshBlueprintList();
            Assert.True(WaitFor(() => Rows().Length == 1));
            Rows()[0].GetComponent<UIToggle>().isOn = true;
            _ui.LoadSelected();
            Assert.True(WaitFor(() => _loadingView.isVisible));
            Assert.True(WaitFor(() => !_loadingView.isVisible));

            var after = Entities();
            Assert.Equal(before, after.Select(x => (x.transform.position, x.GetComponent<Rigidbody>().isKinematic)));
            // Loaded rockets must also be spawned on the network, not just present in the scene.
            Assert.All(after, x => Assert.True(x.GetComponent<NetworkObject>().IsSpawned));
        }

        [Fact]
        public void SaveAsWithAnEmptyNameGivesTheInputBack()
        {
            _ui.SaveAs();
            // Opening the name popup switches input to text entry; confirming with an empty field
            // must still hand input back to gameplay.
            Assert.Equal(InputContext.TextInputGeneral, InputManager.Instance.CurrentContext);
            new GameObject("Name").AddComponent<TMP_InputField>().transform.SetParent(Popup().transform);
            Popup().buttons[0].Click();

            Assert.Equal(InputContext.GamePlay, InputManager.Instance.CurrentContext);
        }

        [Fact]
        public void OverwritingTheSelectedBlueprintGivesTheInputBack()
        {
            // With nothing spawned the quick save still writes a file, which gives one row to
            // overwrite.
            Make<ToolMenuUIController>().QuickSave();
            Assert.True(WaitFor(() => _loadingView.isVisible) && WaitFor(() => !_loadingView.isVisible));
            _ui.RefreshBlueprintList();
            Assert.True(WaitFor(() => Rows().Length == 1));
            Rows()[0].GetComponent<UIToggle>().isOn = true;

            _ui.SaveSelected();
            // Confirming the overwrite popup saves over the selected file.
            Popup().buttons[0].Click();
            Assert.True(WaitFor(() => _loadingView.isVisible) && WaitFor(() => !_loadingView.isVisible));

            Assert.Equal(InputContext.GamePlay, InputManager.Instance.CurrentContext);
        }

        [Fact]
        public void ASaveCutShortOrAShowThatFailsToLoadEndsTheProgressAndLaterSavesWork()
        {
            SpawnRockets();
            var menu = Make<ToolMenuUIController>();
            menu.QuickSave();
            Assert.True(WaitFor(() => _loadingView.isVisible));
            Object.Destroy(menu.gameObject); // closing the menu cancels the save
            Assert.True(WaitFor(() => !_loadingView.isVisible));

            var quickSave = Path.Combine(DataPath, "Blueprints", "quicksave.json");
            // Text that is not valid blueprint JSON makes the quick load fail.
            File.WriteAllText(quickSave, "not a show");
            menu = Make<ToolMenuUIController>();
            menu.QuickLoad();
            Assert.True(WaitFor(() => _loadingView.isVisible));
            // A failed load still has to hide the loading view.
            Assert.True(WaitFor(() => !_loadingView.isVisible));

            menu.QuickSave();
            // A later save that succeeds shows that neither the cancelled save nor the failed load
            // left saving stuck; rocket is the entity definition id written into the file.
            Assert.True(WaitFor(() => File.ReadAllText(quickSave).Contains("rocket")));
        }
    }
}
