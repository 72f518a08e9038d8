/*
 * Exercises the inventory catalogue and how items get unlocked. It covers pickups that unlock
 * items permanently or for one session, search by name, host locks shared across the session, the
 * connected player list and the diameter filter. InventoryUI builds one firework grid with a slot
 * template and a search field, and Inventory and SharedManager supply the data side. Slots and
 * Shown read back what the grid displays. Shown counts only active slots, so hiding by search,
 * lock or filter shows up as a slot going inactive.
 */
using System.IO;
using System.Linq;
using Doozy.Runtime.UIManager.Components;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Interactions;
using FireworksMania.Inventory;
using FireworksMania.UI;
using FireworksMania.UI.Inventory;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace FireworksMania.Tests.World
{
    public class InventoryTests : WorldTest
    {
        /// <summary>
        /// One grid for the firework type, tied to a tab, with a slot template whose select button
        /// the host-lock test checks.
        /// </summary>
        private InventoryUIController InventoryUI()
        {
            var tab = new GameObject("Tab");
            tab.AddComponent<UIContainer>();
            var slot = EngineLoop.CreatePrefab("Slot").AddComponent<InventoryItemSlotButton>();
            SetField(slot, "_selectItemButton", Child<UIButton>(slot.gameObject, "Select"));
            var grid = new InventoryUIController.EntityTypeGridCombi
            {
                EntityType = FireworkType, TabButton = tab.AddComponent<UITab>(), Container = new GameObject("Grid").AddComponent<GridLayoutGroup>()
            };
            return Make<InventoryUIController>(("_entityTypeGridCombinations", new[] { grid }), ("_inventoryItemSlotPrefab", slot),
                ("_searchInputField", new GameObject("Search").AddComponent<TMP_InputField>()));
        }

        /// <summary>
        /// Includes inactive slots but keeps only those in a valid scene, which leaves out the
        /// template; sorting by name keeps the comparisons stable.
        /// </summary>
        private static InventoryItemSlotButton[] Slots() =>
            Object.FindObjectsOfType<InventoryItemSlotButton>(true).Where(x => x.gameObject.scene.IsValid()).OrderBy(x => x.Item.ItemName).ToArray();

        private static string[] Shown() => Slots().Where(x => x.gameObject.activeSelf).Select(x => x.Item.ItemName).ToArray();

        [Fact]
        public void TouchingAPickupUnlocksTheItemForGoodAndOtherUnlocksForTheSession()
        {
            var player = SpawnPlayer();
            Make<UINotificationManager>();
            InventoryUI();
            var cake = Item("cake", "Secret Cake");
            // Locked with false keeps the cake hidden until it is unlocked.
            var inventory = Inventory(new[] { cake }, Locked("cake", false));
            // A known title entry lets the popup check below find the unlock notice by its text.
            GetField<LocalizedString>(inventory, "_itemUnlockedTitleLocalizedString").TableEntryReference = "Unlocked!";
            EngineLoop.Step();
            Assert.Empty(Shown());

            var burst = new GameObject("Pickup effect").AddComponent<ParticleSystem>();
            var once = burst.main;
            once.loop = false; // the pickup goes once its one-shot effect has played
            // A one-unit trigger 3 units ahead and 1 unit up; holding W walks the player into it.
            var pickup = Make<ItemUnlocker>(Trigger(new Vector3(0f, 1f, 3f), Vector3.one), ("_entityToUnlock", cake), ("_unlockType", UnlockTypes.Permanent),
                ("_pickupEffect", burst));
            Press(Keyboard.current[Key.W]);
            // Waits up to 60 frames for the unlock to reveal the cake.
            Assert.True(EngineLoop.RunUntil(() => Shown().Length > 0, 60));
            Assert.Equal(new[] { "Secret Cake" }, Shown());
            Assert.Contains(Object.FindObjectsOfType<UIPopup>(), p => p.texts.Contains("Unlocked!"));
            // The pickup removes itself once its non-looping effect has played.
            Assert.True(EngineLoop.RunUntil(() => pickup == null));
            // A temporary unlock, here of an item this game does not hold, lasts for the session only.
            Messenger.Broadcast(new MessengerEventUnlockEntity("mod-item", UnlockTypes.Temporarily));
            Assert.True(inventory.IsUnlockedByPlayer("mod-item"));

            // A fresh inventory manager stands for a new session. The permanent cake unlock
            // survives, so a new unlocker for the cake removes itself at once, while the temporary
            // mod-item unlock is gone.
            Object.DestroyImmediate(inventory.gameObject);
            inventory = Make<InventoryManager>();
            var again = Make<ItemUnlocker>(("_entityToUnlock", cake));
            EngineLoop.Step();
            Assert.True(again == null);
            Assert.False(inventory.IsUnlockedByPlayer("mod-item"));
        }

        [Fact]
        public void CatalogueIsSearchableByNameAndShowsLockedItemsOnlyWhenAllowed()
        {
            var ui = InventoryUI();
            var details = Make<InventoryItemDetailsUIController>(("_nameLabel", new GameObject("Label").AddComponent<TextMeshProUGUI>()));
            var inventory = Inventory(new[] { Item("a", "Red Rocket"), Item("b", "Blue Fountain"), Item("c", "Secret Cake"), Item("d", "Mystery Mine"),
                Item("plain", "Plain", networked: false) }, Locked("c", false), Locked("d", true));
            EngineLoop.Step();
            // Items not marked as networked are left out of the inventory.
            Assert.DoesNotContain("plain", inventory.Items.Keys);
            Assert.Equal(new[] { "Blue Fountain", "Mystery Mine", "Red Rocket" }, Shown());
            // Mod items join the catalogue when their map loads.
            Object.FindObjectOfType<EntityDefinitionRepository>().AddEntityDefinition(new BaseEntityDefinition[] { Item("mod", "Mod Rocket") });
            // The mod rocket raises the shown count to four without any explicit refresh by the
            // test.
            Assert.Equal(4, Shown().Length);

            // Search ignores surrounding spaces and case, so this matches only Red Rocket;
            // clearing it brings back all four.
            GetField<TMP_InputField>(ui, "_searchInputField").text = " red rocket ";
            Assert.Equal(new[] { "Red Rocket" }, Shown());
            GetField<TMP_InputField>(ui, "_searchInputField").text = "";
            Assert.Equal(4, Shown().Length);

            // ShowDetails pushes the slot's item into the details panel.
            Slots().First(x => x.Item.ItemName == "Blue Fountain").ShowDetails();
            Assert.Equal("Blue Fountain", GetField<TMP_Text>(details, "_nameLabel").text);
        }

        [Fact]
        public void HostLocksAndUnlocksAnItemForEveryone()
        {
            InventoryUI();
            Inventory(new[] { Item("rocket", "Rocket"), Item("cake", "Cake") });
            EngineLoop.Step();
            // The shared manager starts with cake locked by the host, and the slot reports this
            // once hosting begins.
            var shared = SharedManager("cake");
            StartHost();
            var rocket = Slots().Single(x => x.Item.Id == "rocket");
            Assert.True(Slots().Single(x => x.Item.Id == "cake").IsLockedByHost);

            // Locking from the slot updates both the slot and the shared record and makes the
            // select button unclickable; unlocking reverses all three.
            rocket.TryLockItem();
            Assert.True(rocket.IsLockedByHost && shared.IsInventoryItemLocked("rocket"));
            Assert.False(GetField<UIButton>(rocket, "_selectItemButton").interactable);

            rocket.TryUnlockItem();
            Assert.False(rocket.IsLockedByHost || shared.IsInventoryItemLocked("rocket"));
            Assert.True(GetField<UIButton>(rocket, "_selectItemButton").interactable);
        }

        [Fact]
        public void PlayerListShowsEveryConnectedPlayer()
        {
            var row = EngineLoop.CreatePrefab("Row");
            SetField(row.AddComponent<PlayerListItemUIController>(), "_playerNameText", Child<TextMeshProUGUI>(row, "Name"));
            var list = Make<PlayerListUIController>(("_playerListItemPrefab", row), ("_playerListContainer", new GameObject("Rows")));
            EngineLoop.Step();
            var shared = SharedManager();
            StartHost();

            // The rows follow the order in which players were added, one row per connected player.
            shared.ConnectedPlayers.Add(new ConnectedPlayerData { ClientNetworkId = 0, Username = "Host" });
            shared.ConnectedPlayers.Add(new ConnectedPlayerData { ClientNetworkId = 1, Username = "Guest" });
            EngineLoop.Step();

            var rows = GetField<GameObject>(list, "_playerListContainer").GetComponentsInChildren<PlayerListItemUIController>();
            Assert.Equal(new[] { "Host", "Guest" }, rows.Select(r => GetField<TextMeshProUGUI>(r, "_playerNameText").text));
        }

        /// <summary>A mod's firework shell of a given diameter.</summary>
        private class Shell : MonoBehaviour, FireworksMania.Core.Behaviors.IHaveEntityDiameterDefinition
        {
            public EntityDiameterDefinition DiameterDefinition { get; set; }
        }

        [Fact]
        public void DiameterFilterKeepsToTheSearchAndTheLockedItems()
        {
            var ui = InventoryUI();
            var search = GetField<TMP_InputField>(ui, "_searchInputField");
            // Diameter definition with id 3 and diameter 3, shared by every shell.
            var threeInch = Asset<EntityDiameterDefinition>(("_id", "3"), ("_diameter", 3f));
            FireworkEntityDefinition ShellItem(string id, string name)
            {
                var prefab = EngineLoop.CreatePrefab(id);
                prefab.AddComponent<Shell>().DiameterDefinition = threeInch;
                return Item(id, name, prefab: prefab);
            }
            // The three shells carry the 3-inch diameter through the Shell component on their
            // prefabs, and the fountain has none. The secret shell is locked and hidden.
            Inventory(new[] { ShellItem("a", "Red Shell"), ShellItem("b", "Blue Shell"), ShellItem("c", "Secret Shell"), Item("d", "Fountain") },
                Locked("c", false));
            EngineLoop.Step();
            // One toggle template with a label child serves both the all filter and each diameter
            // filter.
            var toggle = EngineLoop.CreatePrefab("Toggle").AddComponent<UIToggle>();
            Child<TextMeshProUGUI>(toggle.gameObject, "Label");
            var group = Make<UIToggleGroup>();
            Make<InventoryDiameterFilterUIController>(("_inventoryItemContainer", Slots()[0].transform.parent.gameObject), ("_diameterFilterTabToggleGroup", group),
                ("_diameterFilterUITogglePrefab", toggle), ("_diameterAllFilterUITogglePrefab", toggle));
            // The scene-loaded message is what makes the filter build its toggles.
            Messenger.Broadcast(new MessengerEventLoadSceneCompleted("Flat"));
            Assert.Equal(new[] { "Blue Shell", "Fountain", "Red Shell" }, Shown());

            group.toggles[1].isOn = true; // 3"
            // The diameter filter drops the fountain, which has no diameter.
            Assert.Equal(new[] { "Blue Shell", "Red Shell" }, Shown());
            // Changing the filter keeps the current search, and the locked shell stays hidden
            // throughout.
            search.text = "red";
            group.toggles[0].isOn = true; // all
            Assert.Equal(new[] { "Red Shell" }, Shown());
            group.toggles[1].isOn = true;
            Assert.Equal(new[] { "Red Shell" }, Shown());
        }
    }
}
