/*
 * Drives the in-play HUD through real key presses and Messenger broadcasts, then reads the results
 * back from private fields with GetField. It covers the object-info label and outlines, switching
 * input contexts with menu keys, the throwing-force bar, and the side and dynamic tooltip lists.
 * Each test builds its UI controllers with Make from field-name and value pairs, spawns the host's
 * player where input and a view are needed, and steps the engine loop. Controllers that listen for
 * messages are built and stepped before any message is broadcast.
 */
using System.Linq;
using cakeslice;
using Doozy.Runtime.Reactor;
using Doozy.Runtime.Signals;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.Interactions;
using FireworksMania.ScriptableObjects;
using FireworksMania.UI.Play;
using FireworksMania.UI.Tooltips;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace FireworksMania.Tests.World
{
    public class PlayUITests : WorldTest
    {
        /// <summary>
        /// Read on every access, so each call gets whichever keyboard device is current at that
        /// moment.
        /// </summary>
        private static Keyboard Keys => Keyboard.current;

        [Fact]
        public void LookingAtAnObjectNearbyNamesItAndToolsHighlightIt()
        {
            // The same field names are read back later, so the assertions see exactly the view and
            // label the controller writes to.
            var info = Make<ObjectInfoUIController>(("_objectInfoView", new GameObject("Info").AddComponent<UIView>()),
                ("_objectInfoLabel", new GameObject("Label").AddComponent<TextMeshProUGUI>()));
            var effect = new GameObject("Outline effect").AddComponent<OutlineEffect>();
            SpawnPlayer();
            Make<ObjectHighlightManager>(("_outlineEffect", effect));
            // The label check expects the display name "Secret Cake", not the id "cake".
            var cake = Item("cake", "Secret Cake");
            Inventory(new[] { cake });
            var pickup = Make<ItemUnlocker>(("_entityToUnlock", cake));
            // The Outline component checked later is fetched from this renderer, so the highlight
            // has to attach beside it.
            pickup.gameObject.AddComponent<BoxCollider>();
            var renderer = pickup.gameObject.AddComponent<MeshRenderer>();
            // At 3 units straight ahead the view must show, and at 8 units it must hide, so the
            // "nearby" range ends somewhere between those distances.
            pickup.transform.position = new Vector3(0f, 0f, 3f);
            EngineLoop.Step();

            Assert.Equal("Secret Cake", GetField<TMP_Text>(info, "_objectInfoLabel").text);
            Assert.True(GetField<UIView>(info, "_objectInfoView").isVisible);
            pickup.transform.position = new Vector3(0f, 0f, 8f);
            EngineLoop.Step();
            Assert.False(GetField<UIView>(info, "_objectInfoView").isVisible);

            // A Red highlight is expected to give outline color index 1 and to register the
            // outline with the shared effect.
            Messenger.Broadcast(new MessengerEventStartHighlightObject(pickup.gameObject, ObjectHighlightManager.HighlightColor.Red));
            var outline = renderer.GetComponent<Outline>();
            Assert.True(outline.enabled && outline.color == 1 && effect.outlines.Contains(outline));
            // F1 has to turn off both the outline effect and the HUD canvas in the same tap.
            Tap(Keys[Key.F1]);
            Assert.False(effect.enabled || GetField<Canvas>(UIManager.Instance, "_hudCanvas").enabled);
            Messenger.Broadcast(new MessengerEventStopHighlightObject(pickup.gameObject));
            // Stopping must both disable the outline and remove it from the effect's list. A
            // leftover entry would fail even when the outline is disabled.
            Assert.False(outline.enabled || effect.outlines.Contains(outline));
        }

        [Fact]
        public void MenuKeysSwitchTheInputContextAndChargingAThrowShowsItsForce()
        {
            SpawnPlayer();
            var hud = UIManager.Instance;
            var input = InputManager.Instance;
            // Counts signals on the ToggleGameMenu stream. A single Escape tap must raise exactly
            // one, so a signal on both press and release would fail.
            var menuToggled = 0;
            var receiver = new SignalReceiver().SetOnSignalCallback(_ => menuToggled++);
            SignalStream.GetStream(StreamId.UI.ToggleGameMenu).ConnectReceiver(receiver);

            // Tab flips between GamePlay and GameInventory. Movement must read zero while the
            // inventory context is active.
            Tap(Keys[Key.Tab]);
            Assert.Equal(InputContext.GameInventory, input.CurrentContext);
            Assert.Equal(Vector2.zero, input.Movement);
            Tap(Keys[Key.Tab]);
            Assert.Equal(InputContext.GamePlay, input.CurrentContext);

            // Q is held rather than tapped because the tool-menu context lasts only while Q is
            // down. Each change needs an engine step before the context is read.
            Press(Keys[Key.Q]);
            EngineLoop.Step();
            Assert.Equal(InputContext.GameToolMenu, input.CurrentContext);
            Press(Keys[Key.Q], false);
            EngineLoop.Step();
            Assert.Equal(InputContext.GamePlay, input.CurrentContext);

            Tap(Keys[Key.Escape]);
            Assert.Equal(1, menuToggled);
            // Disconnecting keeps the receiver from counting anything raised later in the test.
            receiver.Disconnect();

            // Charging a throw shows the force.
            var bar = Make<ThrowingForceUIController>(("_progressor", new GameObject("Bar").AddComponent<Progressor>()));
            // One step lets the new bar controller start before the first force message arrives.
            EngineLoop.Step();
            // A force of 0.5 must show the throwing-force view, which sits on UIManager rather
            // than the bar controller, and set progress to 0.5. A force of 0 must hide it again.
            Messenger.Broadcast(new MessengerEventPickedUpObjectThrowingForceChanged(0.5f));
            Assert.True(GetField<UIView>(hud, "_throwingForceView").isVisible);
            Assert.Equal(0.5f, GetField<Progressor>(bar, "_progressor").progress);
            Messenger.Broadcast(new MessengerEventPickedUpObjectThrowingForceChanged(0f));
            Assert.False(GetField<UIView>(hud, "_throwingForceView").isVisible);
        }

        [Fact]
        public void TooltipsListTheActiveHintsAndFollowObjects()
        {
            // One TooltipUIItem prefab serves as both the side and the dynamic template. Its
            // "Custom" child becomes the custom panel checked below.
            var item = EngineLoop.CreatePrefab("Tooltip").AddComponent<TooltipUIItem>();
            SetField(item, "_customToolTipPanel", Child<Transform>(item.gameObject, "Custom").gameObject);
            Make<TooltipUIController>(("_tooltipUIItemPrefab", item), ("_tooltipUIItemDynamicPrefab", item),
                ("_tooltipItemsSideParent", new GameObject("Side")), ("_tooltipItemsDynamicParent", new GameObject("Dynamic")));
            SpawnPlayer();
            var hud = UIManager.Instance;
            // Finds the parent by its name, so the count depends on only one object called "Side"
            // existing.
            int Side() => GameObject.Find("Side").GetComponentsInChildren<TooltipUIItem>().Length;
            // Two side hints are expected once the player is in play. Tab into the inventory must
            // clear them all.
            Assert.Equal(2, Side());

            Tap(Keys[Key.Tab]);
            Assert.Equal(0, Side());

            var rocket = new GameObject("Rocket");
            // Passing the text "Light it" is expected to switch on the item's custom panel
            // alongside the normal hint.
            Messenger.Broadcast(new MessengerEventTooltipDynamic(hud.ToolMenuToggleToolTip, rocket, true, "Light it"));
            var dynamic = GameObject.Find("Dynamic").GetComponentInChildren<TooltipUIItem>();
            Assert.True(dynamic.IsShown);
            Assert.True(GetField<GameObject>(dynamic, "_customToolTipPanel").activeSelf);
            // Destroy completes at the end of a frame, so two frames are run before the item is
            // expected to have hidden itself.
            Object.Destroy(rocket);
            EngineLoop.RunFrames(2);
            Assert.False(dynamic.IsShown);
        }

        [Fact]
        public void AReusedDynamicTooltipShowsOnlyItsOwnButtonsAndText()
        {
            var item = EngineLoop.CreatePrefab("Tooltip").AddComponent<TooltipUIItem>();
            SetField(item, "_tooltipUIIconImages", new[] { Child<Image>(item.gameObject, "Icon 1"), Child<Image>(item.gameObject, "Icon 2") });
            SetField(item, "_textLabel", Child<TextMeshProUGUI>(item.gameObject, "Text"));
            Make<TooltipUIController>(("_tooltipUIItemPrefab", item), ("_tooltipUIItemDynamicPrefab", item),
                ("_tooltipItemsSideParent", new GameObject("Side")), ("_tooltipItemsDynamicParent", new GameObject("Dynamic")));
            // Starts the controller before any tooltip message is sent.
            EngineLoop.Step();
            // Builds metadata whose Buttons array has the given length with default entries. The
            // description points at the "Tooltips" table with the text as its entry, and the asset
            // is named after that text.
            TooltipMetadata Tooltip(string text, int buttons) => Named(Asset<TooltipMetadata>(("Buttons", new TooltipMetadata.TooltipIconMetadata[buttons]),
                ("LocalizedDescription", new LocalizedString("Tooltips", text))), text);
            var ignite = Tooltip("Ignite", 2);
            var rocket = new GameObject("Rocket");
            // Showing and hiding "Ignite" (two buttons), then showing "Open" (one button) for
            // another object, reuses the same dynamic item. It must drop Ignite's second icon and
            // replace its text.
            Messenger.Broadcast(new MessengerEventTooltipDynamic(ignite, rocket, true));
            Messenger.Broadcast(new MessengerEventTooltipDynamic(ignite, rocket, false));
            Messenger.Broadcast(new MessengerEventTooltipDynamic(Tooltip("Open", 1), new GameObject("Door"), true));
            // Changing Ignite's entry after it was hidden must not reach the reused item, whose
            // label has to stay "Open".
            ignite.LocalizedDescription.TableEntryReference = "Ignite it"; // the language changes

            var dynamic = GameObject.Find("Dynamic").GetComponentInChildren<TooltipUIItem>();
            // One button for "Open" means only the first of the two icons stays active.
            Assert.Equal(new[] { true, false }, GetField<Image[]>(dynamic, "_tooltipUIIconImages").Select(x => x.gameObject.activeSelf));
            Assert.Equal("Open", GetField<TextMeshProUGUI>(dynamic, "_textLabel").text);
        }
    }
}
