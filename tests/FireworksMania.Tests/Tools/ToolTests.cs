/*
 * Drives the player's tools through simulated keyboard and mouse input against objects placed in
 * front of the eye. Slot keys 1 to 5 pick tools, the primary and secondary mouse buttons act,
 * scrolling changes a tool's setting, and E interacts. Helpers aim by rotating the camera toward a
 * point and stepping once, so the next input is judged on that aim. Fuse connections are read back
 * from the children of FireworksManager, and their type comes from each connection's network
 * variable. Each test builds its own scene and host through Player.
 */
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Behaviors.FiringSystem;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Fireworks.Parts;
using FireworksMania.FiringSystem;
using FireworksMania.Interactions.Tools;
using FireworksMania.UI.FiringSystem;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;
using ToolType = FireworksMania.Common.MessengerEventToolMenuItemSelected.ToolMenuItemType;

namespace FireworksMania.Tests.Tools
{
    public class ToolTests : ToolsTest
    {
        /// <summary>
        /// Slot 1 maps to Digit1, so Slot(3) is Digit3. This relies on Digit1 to Digit9 being
        /// consecutive in the Key enum.
        /// </summary>
        private static ButtonControl Slot(int slot) => Keyboard.current[Key.Digit1 + slot - 1];

        private static void LookAt(Vector3 target)
        {
            // The camera sits at Eye, so the rotation from Eye toward target points the view ray
            // at it.
            CameraManager.Instance.MainCamera.transform.rotation = Quaternion.LookRotation(target - Eye);
            EngineLoop.Step();
        }

        private static void Choose(ToolType type)
        {
            Messenger.Broadcast(new MessengerEventToolMenuItemSelected(type));
            EngineLoop.Step();
        }

        /// <summary>
        /// Offsets are from the eye, so Rocket(0, 0, 1.5) stands 1.5 m straight ahead at eye
        /// height.
        /// </summary>
        private BaseFireworkBehavior Rocket(float x, float y, float z) => Place<BaseFireworkBehavior>(RocketPrefab(), Eye + new Vector3(x, y, z));

        private static Fuse FuseOf(BaseFireworkBehavior rocket) => rocket.GetComponentInChildren<Fuse>();

        private static FuseConnection[] Connections() => FireworksManager.Instance.GetComponentsInChildren<FuseConnection>();

        /// <summary>
        /// The type is read from the private network variable holding the connection's synced data,
        /// as text for comparison.
        /// </summary>
        private static string TypeOf(FuseConnection connection) =>
            GetField<NetworkVariable<FuseConnectionNetworkData>>(connection, "_fuseConnectionNetworkData").Value.FuseTypeId.ToString();

        [Fact]
        public void SlotKeySelectsItsToolAndTheSameKeyPutsItAway()
        {
            var player = Player();
            var fuseTool = Tool<FuseConnectionTool>(player);

            // Slot 3 enables the fuse tool and leaves the ignite tool off. Pressing the same key
            // again turns it off.
            Tap(Slot(3));
            Assert.True(fuseTool.IsEnabled);
            Assert.False(Tool<IgniteTool>(player).IsEnabled);

            Tap(Slot(3));
            Assert.False(fuseTool.IsEnabled);
        }

        [Fact]
        public void SpawnToolPlacesTheItemAndSecondaryPlacesItFrozen()
        {
            var rocket = Item(RocketPrefab());
            Player(rocket);
            Messenger.Broadcast(new MessengerEventSpawnToolActivate(rocket));
            EngineLoop.Step();

            // Primary places the first rocket and Secondary the second. In child order their
            // kinematic flags must read false, then true.
            Tap(Primary);
            Tap(Secondary);

            var spawned = FireworksManager.Instance.GetComponentsInChildren<BaseFireworkBehavior>();
            Assert.Equal(2, spawned.Length);
            Assert.All(spawned, x => Assert.True(x.IsSpawned));
            Assert.Equal(new[] { false, true }, spawned.Select(x => x.GetComponent<Rigidbody>().isKinematic));
        }

        [Fact]
        public void HoldingTheTorchOnAFuseLightsIt()
        {
            var player = Player();
            var rocket = Rocket(0f, 0f, 1.5f);
            Tap(Slot(1));

            Primary.SetPressed(true);
            // The torch must stay on while held, and the fuse 1.5 m ahead must light within 120
            // frames.
            Assert.True(EngineLoop.RunUntil(() => rocket.IsIgnited, 120));
            Assert.True(Tool<TorchTool>(player).IsTurnedOn);
        }

        /// <summary>
        /// Aims at the first object, presses and steps so the press lands on it, then aims at the
        /// second and releases. A secondary tap follows.
        /// </summary>
        private static void Drag(Component from, Component to)
        {
            LookAt(from.transform.position);
            Primary.SetPressed(true);
            EngineLoop.Step();
            LookAt(to.transform.position);
            Primary.SetPressed(false);
            Tap(Secondary);
        }

        [Fact]
        public void FuseToolConnectsTwoFusesOfTheScrolledTypeAndTheFlameTravelsAlong()
        {
            Player();
            var a = Rocket(-0.5f, 0f, 2f);
            var b = Rocket(0.5f, 0f, 2f);
            Tap(Slot(3));
            // One scroll down picks the fuse type that the assert below expects to be normal.
            Scroll(-1f);

            Drag(a, b);

            var connection = Assert.Single(Connections());
            Assert.Equal((FuseOf(a), FuseOf(b), "normal"), ((Fuse)connection.FuseA, (Fuse)connection.FuseB, TypeOf(connection)));
            a.IgniteInstant();
            // The rockets are 1 m apart and the flame travels at 1 m/s. After 45 frames (0.75 s) b
            // must still be unlit, and it must light within 30 more frames, by 1.25 s.
            EngineLoop.RunFrames(45);
            Assert.False(b.IsIgnited);
            Assert.True(EngineLoop.RunUntil(() => b.IsIgnited, 30)); // 1 m at 1 m/s
        }

        [Fact]
        public void FusesAreJoinedOnceReceiversOnlyToFireworksElectricallyAndSecondaryDetaches()
        {
            Player();
            var a = Rocket(-0.5f, 0f, 2f);
            var b = Rocket(0.5f, 0f, 2f);
            var r1 = Place<FiringSystemReceiverBehavior>(ReceiverPrefab(), Eye + new Vector3(-0.5f, -1f, 2f));
            var r2 = Place<FiringSystemReceiverBehavior>(ReceiverPrefab(), Eye + new Vector3(0.5f, -1f, 2f));
            Tap(Slot(3));

            Drag(a, b);
            // A second drag between the same two fuses must not add a link. Receiver to rocket
            // makes an electric link, and receiver to receiver makes none. That leaves one fast
            // link, the default type with no scroll, and one electric link.
            Drag(b, a);
            Drag(r1, a);
            Drag(r1, r2);

            Assert.Equal(new[] { "fast", "electric" }, Connections().Select(TypeOf));

            // Both remaining links end at a, so a secondary click while looking at it removes them
            // all.
            LookAt(a.transform.position);
            Tap(Secondary);
            Assert.Empty(Connections());
        }

        [Fact]
        public void InteractPicksUpRotatesDropsAndThrows()
        {
            var player = Player();
            var rocket = Rocket(0f, 0f, 1.5f);
            var body = rocket.GetComponent<Rigidbody>();
            // Putting the fuse on layer 9 lets the drop check below show that only the rocket's
            // own layer returns to 0, while the part keeps its own.
            FuseOf(rocket).gameObject.layer = 9; // a part on a layer of its own
            EngineLoop.Step();
            void PickUp()
            {
                Tap(Interact);
                EngineLoop.RunFrames(3);
                Assert.NotNull(rocket.GetComponent<IsPickedUp>());
                // The hold point is 1 m straight ahead of the eye.
                Assert.True((body.position - (Eye + Vector3.forward)).magnitude < 0.01f); // at the hold point
            }

            PickUp();
            Assert.True(body.isKinematic);
            Assert.True(Tool<IgniteTool>(player).IsEnabled); // a held firework can be lit
            // Holding interact while the mouse moves 40 units sideways must turn the held body.
            Interact.SetPressed(true);
            EngineLoop.Step();
            var rotation = body.rotation;
            Mouse.current.delta.SetValue(new Vector2(40f, 0f));
            EngineLoop.RunFrames(2);
            Interact.SetPressed(false);
            Assert.NotEqual(rotation, body.rotation);

            // Slot 4 drops the held rocket at rest.
            Tap(Slot(4));
            Assert.Null(rocket.GetComponent<IsPickedUp>());
            Assert.Equal(Vector3.zero, body.linearVelocity);
            Assert.Equal((0, 9), (rocket.gameObject.layer, FuseOf(rocket).gameObject.layer));

            // Pressing slot 4 again puts that tool away before the second pick-up.
            Tap(Slot(4));
            PickUp();
            // Holding secondary for 30 frames and releasing must throw the rocket forward along +Z
            // faster than 1 m/s.
            Secondary.SetPressed(true);
            EngineLoop.RunFrames(30);
            Secondary.SetPressed(false);
            EngineLoop.RunFrames(2);
            Assert.Null(rocket.GetComponent<IsPickedUp>());
            Assert.False(body.isKinematic);
            Assert.True(body.linearVelocity.z > 1f);
        }

        [Fact]
        public void EraserRemovesTheObjectLookedAtForEveryone()
        {
            Player();
            var rocket = Rocket(0f, 0f, 3f);
            Tap(Slot(4));

            Tap(Primary);

            // A destroyed Unity object compares equal to null.
            Assert.True(rocket == null);
        }

        [Fact]
        public void FiringSystemToolEditsTheReceiverLookedAtAndSecondaryClearsIt()
        {
            Player();
            var receiver = Place<FiringSystemReceiverBehavior>(ReceiverPrefab(), Eye + Vector3.forward * 2f);
            Choose(ToolType.FiringSystemTool);

            Tap(Primary);
            var edit = Object.FindObjectOfType<FiringSystemReceiverEditUIController>();
            // The primary click must open the edit canvas for the receiver looked at.
            Assert.True(GetField<Canvas>(edit, "_firingSystemReceiverEditCanvas").gameObject.activeSelf);
            edit.IncreaseModuleIndex();
            edit.IncreaseCueIndex();
            edit.SetRandomTime();
            Assert.Equal((1, 2), (receiver.FiringSystemReceiverData.ModuleIndex, receiver.FiringSystemReceiverData.CueIndex));
            // After SetRandomTime, the sequence entry at module 1, cue 2 must hold a time from 1
            // to 30 s inclusive.
            Assert.InRange(FiringSystemManager.Instance.GetSequenceItem(1, 2).Time, 1f, 30f);

            Tap(Secondary);
            Assert.False(receiver.FiringSystemReceiverData.HasValue);
        }

        [Fact]
        public void FlashlightKeyTogglesTheLight()
        {
            var flashlight = Tool<Flashlight>(Player());

            Tap(Keyboard.current[Key.F]);
            Assert.True(flashlight.IsTurnedOn);

            Tap(Keyboard.current[Key.F]);
            Assert.False(flashlight.IsTurnedOn);
        }

        [Fact]
        public void DayNightToolScrollSpeedsUpTheDayForEveryone()
        {
            Player();
            Tap(Slot(5));

            // Scrolling up on slot 5's tool must raise the shared speed index to 2. The sky's
            // cycle length must follow to 30 minutes.
            Scroll(1f);

            Assert.Equal(2, DayNightTimeManager.Instance.State.DayNightTimeSpeedIndex);
            Assert.Equal(30f, Enviro.EnviroManager.instance.Time.Settings.cycleLengthInMinutes);
        }

        /// <summary>A mod's interactive object.</summary>
        private class Switch : MonoBehaviour, IUseable
        {
            public bool IsInUse { get; private set; }
            public int Uses { get; private set; }
            public bool ShowInteractionUI => true;
            public bool ShowHighlight => true;
            public string CustomText => "Flip";
            /// <summary>
            /// The assignment sets IsInUse and yields true, so each BeginUse adds exactly one to
            /// Uses.
            /// </summary>
            public void BeginUse() => Uses += (IsInUse = true) ? 1 : 0;
            public void EndUse() => IsInUse = false;
        }

        private static Switch MakeSwitch(Vector3 position)
        {
            // The BoxCollider gives the view ray something to hit.
            var useable = new GameObject("Switch", typeof(BoxCollider)).AddComponent<Switch>();
            useable.transform.position = position;
            return useable;
        }

        [Fact]
        public void HoldingInteractUsesTheObjectLookedAt()
        {
            Player();
            var useable = MakeSwitch(Eye + Vector3.forward * 2f);
            EngineLoop.Step();

            Interact.SetPressed(true);
            EngineLoop.RunFrames(2);
            Assert.True(useable.IsInUse);

            Interact.SetPressed(false);
            EngineLoop.RunFrames(2);
            Assert.False(useable.IsInUse);
        }

        [Fact]
        public void ToolsActOnNothingOnceThePlayerLooksAtTheSky()
        {
            Player();
            var a = Rocket(0f, 0f, 3f);
            var b = Rocket(1f, 0f, 3f);
            var receiver = Place<FiringSystemReceiverBehavior>(ReceiverPrefab(), Eye + new Vector3(-1f, 0f, 2f));
            // The receiver is given data first, so a clear would show as HasValue turning false.
            receiver.FiringSystemReceiverData = new FiringSystemReceiverData { ModuleIndex = 1, CueIndex = 1 };
            // A ready-made fast link between a and b would vanish if a detach reached it.
            FireworksManager.Instance.SpawnFuseConnection(FuseOf(a).FuseNetworkIdentifier, FuseOf(b).FuseNetworkIdentifier, "fast");
            var useable = MakeSwitch(Eye + new Vector3(0f, -1f, 2f));
            // Each tool is chosen and aimed at its target for one frame, then turned straight up
            // before the button. Any action must therefore follow the current aim, not an aim left
            // from the earlier frame.
            void LookAwayAndPress(System.Action choose, Component target, ButtonControl button)
            {
                choose();
                LookAt(target.transform.position);
                // Nothing is placed above the eye, so this view hits nothing.
                LookAt(Eye + Vector3.up);
                Tap(button);
            }

            LookAwayAndPress(() => Tap(Slot(4)), a, Primary);
            LookAwayAndPress(() => Tap(Slot(3)), a, Secondary);
            LookAwayAndPress(() => Choose(ToolType.FiringSystemTool), receiver, Secondary);
            LookAwayAndPress(() => Choose(ToolType.None), useable, Interact);

            Assert.True(a != null);
            Assert.NotEmpty(Connections());
            Assert.True(receiver.FiringSystemReceiverData.HasValue);
            // Interacting while looking at the sky must not have used the switch even once.
            Assert.Equal(0, useable.Uses);
        }

        [Fact]
        public void PhysicsToolCarriesTheObjectWithTheViewUntilReleased()
        {
            var player = Player();
            var rocket = Rocket(0f, 0f, 3f);
            Tap(Slot(2));

            Primary.SetPressed(true);
            EngineLoop.RunFrames(2);
            // While the physics tool carries something, UseTool must be disabled. It is enabled
            // again after release.
            Assert.False(Tool<UseTool>(player).IsEnabled);
            // Turning to a point 3 m right and 3 m ahead must swing the carried rocket past x =
            // 1.5 within 30 frames.
            LookAt(Eye + new Vector3(3f, 0f, 3f));
            EngineLoop.RunFrames(30);
            Assert.True(rocket.transform.position.x > 1.5f);

            Primary.SetPressed(false);
            EngineLoop.RunFrames(2);
            Assert.True(Tool<UseTool>(player).IsEnabled);
            Assert.True(rocket.GetComponent<Rigidbody>().useGravity);
        }

        [Fact]
        public void AfterLeavingAndHostingAgainTheSlotKeysSelectTheNewPlayersTools()
        {
            Player();
            // Shutting down and hosting again spawns a new player. The slot keys must reach the
            // new player's tools.
            NetworkManager.Singleton.Shutdown();
            EngineLoop.Step();
            var player = StartHost(NetworkManagerPrefab().NetworkConfig.PlayerPrefab);

            Tap(Slot(3));
            Assert.True(Tool<FuseConnectionTool>(player).IsEnabled);
        }
    }
}
