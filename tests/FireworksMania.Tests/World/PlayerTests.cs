/*
 * Checks the local player's movement, view, sounds, respawn, teleport, cameras, character choice
 * and name tags. It presses keys and mouse controls on the current input devices, runs engine
 * frames, and then reads transforms, animator parameters, camera states and Messenger sound
 * events. Each test spawns the host's player through SpawnPlayer. Where a second player is needed,
 * it instantiates the player prefab and spawns it owned by client 7. The movement bounds imply
 * about 60 frames per second: 120 frames that cover between 1.9 and 2 times the speed in units are
 * roughly two seconds.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.UI.Inventory;
using Unity.Cinemachine;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace FireworksMania.Tests.World
{
    public class PlayerTests : WorldTest
    {
        private static Keyboard Keys => Keyboard.current;

        /// <summary>
        /// Key.None walks with no gait key held, LeftShift runs at twice walking speed and LeftCtrl
        /// crouches at half.
        /// </summary>
        [Theory]
        [InlineData(Key.None, 4f)]
        [InlineData(Key.LeftShift, 8f)]
        [InlineData(Key.LeftCtrl, 2f)]
        public void WalkingRunningAndCrouchingMoveAtTheirSpeedAndAnimate(Key gait, float speed)
        {
            var player = SpawnPlayer();
            Assert.True(CameraManager.Instance.PlayerFirstPersonVirtualCamera.enabled);
            if (gait != Key.None) Press(Keys[gait]);
            Press(Keys[Key.W]);

            EngineLoop.RunFrames(120);

            // For walking at 4 the z position must fall between 7.6 and 8. The lower bound leaves
            // room for speeding up from rest.
            Assert.InRange(player.transform.position.z, speed * 1.9f, speed * 2f);
            // The animator's parameters come from a private "_parameters" dictionary. VelocityY
            // must match the speed to one decimal place.
            var animated = GetField<Dictionary<string, object>>(player.GetComponent<Animator>(), "_parameters");
            Assert.Equal(speed, (float)animated["VelocityY"], 1);
        }

        [Fact]
        public void LookingTurnsTheViewAndJumpingOrAnExplosionLiftsThePlayer()
        {
            var player = SpawnPlayer();
            // After this x delta, walking forward has to move along +x while z stays within 0.01,
            // so the turn is a quarter turn to the right.
            Mouse.current.delta.SetValue(new Vector2(900f, 0f));
            // Two frames let the turn be applied before W is held.
            EngineLoop.RunFrames(2);
            Press(Keys[Key.W]);
            EngineLoop.RunFrames(30);
            Assert.True(player.transform.position.x > 1f && Mathf.Abs(player.transform.position.z) < 0.01f);

            // Right after the tap the controller must report jumping and be off the ground.
            // RunUntil's result is asserted, so a player that never lands fails.
            Tap(Keys[Key.Space]);
            Assert.True(player.GetComponent<FMCharacterController>().IsJumping && player.transform.position.y > 0f);
            Assert.True(EngineLoop.RunUntil(() => !player.GetComponent<FMCharacterController>().IsJumping));

            // An explosion's push arrives through the client RPC.
            var before = player.transform.position;
            // A push of (0, 10, -10) must, within ten frames, lift the player above 0.5 and move
            // it more than 1 unit back along z.
            player.GetComponent<PlayerCharacterController>().ApplyExplosionVelocityClientRpc(new Vector3(0f, 10f, -10f));
            EngineLoop.RunFrames(10);
            Assert.True(player.transform.position.y > 0.5f && player.transform.position.z < before.z - 1f);
        }

        [Fact]
        public void FootstepsSoundFromTheSurfaceAndJumpAndLandAreHeard()
        {
            // These sound definitions differ only by name, and the assertions compare
            // SoundGroupName against those names.
            GameSoundDefinition Sound(string name) => Named(Asset<GameSoundDefinition>(), name);
            var grass = new PhysicsMaterial { name = "Grass" };
            // The setup edits the shared prefab before the host spawns it, so the spawned player
            // already maps grass to "grass step".
            var player = SpawnPlayer(prefab =>
            {
                var surface = new SurfaceFootstepSound();
                SetField(surface, "_material", grass);
                SetField(surface, "_sound", Sound("grass step"));
                var steps = prefab.GetComponent<PlayerFootstepController>();
                SetField(steps, "_footstepSounds", new[] { surface });
                SetField(steps, "_jumpSound", Sound("jump"));
                SetField(steps, "_landSound", Sound("land"));
            });
            // Giving the floor collider the grass material makes footsteps resolve to the grass
            // sound. Five frames pass before the listener is added, so early frames are left out
            // of the count.
            Object.FindObjectOfType<BoxCollider>().sharedMaterial = grass;
            EngineLoop.RunFrames(5);
            var heard = new List<string>();
            Messenger.AddListener<MessengerEventPlaySoundAtVector3>(x => heard.Add(x.SoundGroupName));

            Press(Keys[Key.W]);
            EngineLoop.RunFrames(60);
            // One second of walking is expected to produce two or three grass steps.
            Assert.InRange(heard.Count(x => x == "grass step"), 2, 3);

            Tap(Keys[Key.Space]);
            Assert.True(EngineLoop.RunUntil(() => heard.Contains("land")));
            // A single tap must give exactly one jump sound, even while waiting for the landing.
            Assert.Equal(1, heard.Count(x => x == "jump"));
        }

        [Fact]
        public void FallingOffTheMapRespawnsThePlayer()
        {
            var player = SpawnPlayer();
            // Shrinking the floor to 4 by 4 puts its edge 2 units away. At walking speed that is
            // about half a second, well inside the 120-frame limit.
            Object.FindObjectOfType<BoxCollider>().size = new Vector3(4f, 1f, 4f);
            // A 100 by 100 trigger 10 units below catches the falling player.
            Make<ObjectCatcher>(Trigger(Vector3.down * 10f, new Vector3(100f, 1f, 100f)));
            Press(Keys[Key.W]);
            Assert.True(EngineLoop.RunUntil(() => player.transform.position.y < -1f, 120));
            // W is released so the respawned player stays put, which the exact equality with
            // Vector3.zero needs.
            Press(Keys[Key.W], false);
            Assert.True(EngineLoop.RunUntil(() => player.transform.position == Vector3.zero, 120));
        }

        [Fact]
        public void TeleportGoesWhereTheViewPointsOrNextToAnotherPlayer()
        {
            var player = SpawnPlayer();
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(0f, 0f, 50f);

            Tap(Keys[Key.T]);
            // A default BoxCollider is 1 unit wide, so a wall centred at z 50 has its near face at
            // 49.5, where the teleport must stop.
            Assert.Equal(49.5f, player.transform.position.z, 3);

            // The second player is spawned 10 units along x, owned by client 7. The frames let it
            // settle before the list row targets it.
            var other = Object.Instantiate(PlayerPrefab(), new Vector3(10f, 0f, 0f), Quaternion.identity);
            other.GetComponent<NetworkObject>().SpawnWithOwnership(7);
            EngineLoop.RunFrames(120);
            var row = Make<PlayerListItemUIController>();
            // The row is tied to client 7. Teleporting to that player must place the local player
            // 2 units along z from it, at (10, 0, 2).
            row.Setup(new ConnectedPlayerData { ClientNetworkId = 7 });
            row.TeleportToPlayer();
            Assert.Equal(new Vector3(10f, 0f, 2f), player.transform.position);
        }

        [Fact]
        public void ZoomNarrowsTheViewPerspectiveCyclesTheCamerasAndMapTogglesTheOverview()
        {
            SpawnPlayer();
            var cameras = CameraManager.Instance;
            // Holding Z must narrow the field of view to between 15 and 16 within 60 frames.
            // Releasing it must bring the view back to between 69 and 70.
            Press(Keys[Key.Z]);
            EngineLoop.RunFrames(60);
            Assert.InRange(cameras.PlayerFirstPersonVirtualCamera.Lens.FieldOfView, 15f, 16f);
            Press(Keys[Key.Z], false);
            EngineLoop.RunFrames(60);
            Assert.InRange(cameras.PlayerFirstPersonVirtualCamera.Lens.FieldOfView, 69f, 70f);
            bool[] Enabled() => new[] { cameras.PlayerFirstPersonVirtualCamera.enabled, cameras.PlayerThirdPersonVirtualCamera.enabled, cameras.PlayerThirdPersonReversedVirtualCamera.enabled };

            // F5 cycles first person, then third person, then reversed third person, then back to
            // first.
            Tap(Keys[Key.F5]);
            Assert.Equal(new[] { false, true, false }, Enabled());
            // A downward scroll held for 60 frames must push the third-person follow distance past
            // 2.
            Mouse.current.scroll.SetValue(new Vector2(0f, -1f));
            EngineLoop.RunFrames(60);
            Assert.True(cameras.PlayerThirdPersonVirtualCamera.GetComponent<CinemachineThirdPersonFollow>().CameraDistance > 2f);
            Tap(Keys[Key.F5]);
            Assert.Equal(new[] { false, false, true }, Enabled());
            Tap(Keys[Key.F5]);
            Assert.Equal(new[] { true, false, false }, Enabled());

            // Comparing with the state before the tap makes M's check a pure toggle, whatever the
            // starting state was.
            var overview = cameras.PlayerOverviewVirtualCamera.enabled;
            Tap(Keys[Key.M]);
            Assert.NotEqual(overview, cameras.PlayerOverviewVirtualCamera.enabled);
        }

        [Fact]
        public void ChoosingACharacterDressesThePlayerAndIsRemembered()
        {
            var robot = Asset<CharacterDefinition>(("_id", "robot"), ("_name", "Robot"), ("_characterPrefab", EngineLoop.CreatePrefab("robot model")));
            // The definition is registered under "Characters/robot" so loading by id can find it.
            Resources.Register("Characters/robot", robot);
            var body = SpawnPlayer().transform.Find("Body");
            var button = EngineLoop.CreatePrefab("Button").AddComponent<CharacterItemSlotButton>();
            Make<CharacterUIController>(("_characterButtonPrefab", button.gameObject), ("_characterButtonContainer", new GameObject("Characters")));
            EngineLoop.Step();
            var defaultModel = body.GetChild(0);

            // The button list is built when a scene finishes loading. Two buttons are expected,
            // and one of them holds the robot definition.
            Messenger.Broadcast(new MessengerEventLoadSceneCompleted("Map"));
            var buttons = GameObject.Find("Characters").GetComponentsInChildren<CharacterItemSlotButton>();
            Assert.Equal(2, buttons.Length);
            buttons.Single(x => GetField<CharacterDefinition>(x, "_item") == robot).OnClick();

            // Comparing with null uses Unity's equality, which is true for a destroyed object, so
            // the default model must be gone and the robot clone must be first.
            Assert.True(defaultModel == null && body.GetChild(0).name == "robot model(Clone)");
            Assert.Equal("robot", SettingsManager.Instance.LastUsedCharacterDefinitionId);
        }

        [Fact]
        public void OtherPlayersShowTheirNameTagWhenNearby()
        {
            var player = SpawnPlayer();
            // Without a set name, the player's name starts with "Unknown Player".
            Assert.StartsWith("Unknown Player", player.PlayerName);
            var other = Object.Instantiate(PlayerPrefab(), new Vector3(0f, 0f, 10f), Quaternion.identity);
            other.GetComponent<NetworkObject>().SpawnWithOwnership(7);
            var tag = GetField<UIView>(other.GetComponent<PlayerNameTagController>(), "_uiView");
            // The tag is hidden first, so any later visibility must come from the controller. At
            // 10 units it must show within 70 frames, and at 30 units it must hide.
            tag.Hide();

            EngineLoop.RunFrames(70);
            Assert.True(tag.isVisible);
            other.transform.position = new Vector3(0f, 0f, 30f);
            EngineLoop.RunFrames(70);
            Assert.False(tag.isVisible);
        }

        [Fact]
        public void TeleportMovesOnlyTheHostsOwnPlayer()
        {
            SpawnPlayer();
            new GameObject("Wall").AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0f, 50f);
            var other = Object.Instantiate(PlayerPrefab(), new Vector3(10f, 0f, 0f), Quaternion.identity);
            other.GetComponent<NetworkObject>().SpawnWithOwnership(7);
            // One step finishes spawning the other player before T is tapped.
            EngineLoop.Step();

            Tap(Keys[Key.T]);

            // The other player must stay at its spawn point while the host's own player teleports.
            Assert.Equal(new Vector3(10f, 0f, 0f), other.transform.position);
        }
    }
}
