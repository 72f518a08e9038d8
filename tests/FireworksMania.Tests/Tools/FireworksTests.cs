/*
 * Tests fireworks in a hosted game built with ToolsTest helpers such as Scene, Fireworks, Item,
 * Make and StartHost. It covers explosion pushes and ignition, the server's per-client spawn limit
 * and locked items, and clearing fireworks. It also covers pooled debris from destroyed objects,
 * catching fireworks that leave the level, and which FireworksManager or DestructionObjectPool
 * wins when two exist. Host game-config values are set before StartHost in the tests that need
 * them.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.UI;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Tools
{
    public class FireworksTests : ToolsTest
    {
        /// <summary>
        /// A bare box body with a collider for an explosion to push.
        /// </summary>
        private static Rigidbody Crate(Vector3 position)
        {
            var crate = new GameObject("Crate", typeof(BoxCollider)).AddComponent<Rigidbody>();
            crate.transform.position = position;
            return crate;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnExplosionPushesBodiesAndLightsFireworksNearbyWhenTheHostAllowsIt(bool allowed)
        {
            Scene();
            Fireworks();
            // Both host options follow the parameter, so one case expects a push and an ignition
            // and the other expects neither.
            HostNetworkManager.Instance.Config.GameConfig.EnableExplosionPhysicsForces = allowed;
            HostNetworkManager.Instance.Config.GameConfig.EnableIgnitionForces = allowed;
            StartHost();
            var rocket = Place<BaseFireworkBehavior>(RocketPrefab(), Vector3.zero);
            var neighbour = Place<BaseFireworkBehavior>(RocketPrefab(), new Vector3(0f, 0f, 3f));
            // The crate is 3 units along +x from the exploding rocket, so a push shows as positive
            // x velocity. The neighbour is 3 units along +z.
            var crate = Crate(new Vector3(3f, 0f, 0f));

            rocket.GetComponentInChildren<ExplosionBehavior>().Explode();
            EngineLoop.RunFrames(2);

            Assert.Equal(allowed, crate.linearVelocity.x > 0f);
            Assert.Equal(allowed, neighbour.IsIgnited);
        }

        [Fact]
        public void TheServerRefusesClientsPastTheirLimitAndLockedItemsAndClearsOwnOrAllFireworks()
        {
            var rocket = Item(RocketPrefab());
            var cratePrefab = EngineLoop.CreatePrefab("crate");
            cratePrefab.AddComponent<NetworkObject>();
            var crate = Asset<PropEntityDefinition>(("_id", "crate"), ("_prefabGameObject", cratePrefab));
            Scene();
            Fireworks(rocket, crate);
            Make<UINotificationManager>();
            // A limit of 2 player-spawned fireworks with no wait between spawns lets the loop
            // reach the limit at once.
            HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedFireworks = 2;
            HostNetworkManager.Instance.Config.GameConfig.MinTimeBetweenPlayerSpawnInSeconds = 0f;
            StartHost();
            CoreSettings.IsMultiplayer = true;
            var manager = FireworksManager.Instance;
            // A sender client id of 1 makes the call come from a client other than the host, which
            // is client 0 in Netcode.
            var fromClient = new ServerRpcParams { Receive = new ServerRpcReceiveParams { SenderClientId = 1 } };
            int Count() => manager.transform.childCount;

            // Each pass spawns a rocket for the host and requests one for client 1 through the
            // private ServerRpc, called by reflection. The client's third request is past its
            // limit of 2.
            for (var i = 0; i < 3; i++)
            {
                manager.Spawn(rocket, Vector3.zero, Quaternion.identity, Vector3.zero);
                typeof(FireworksManager).GetMethod("RequestEntitySpawnServerRpc", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(manager, new object[] { rocket.Id, Vector3.zero, Quaternion.identity, Vector3.zero, false, false, true, fromClient });
            }
            manager.Spawn(crate, Vector3.zero, Quaternion.identity, Vector3.zero);
            Assert.Equal(6, Count()); // the host's 3 rockets and crate, the client's first 2 rockets

            // Clearing player-spawned items leaves 3 of the 6, and a step lets the removal take
            // effect.
            manager.ClearPlayerSpawnedItems();
            EngineLoop.Step();
            Assert.Equal(3, Count());

            // Once the rocket is locked, a further host spawn is refused and the count stays at 3.
            SharedNetworkManager.Instance.AddLockedItem(rocket.Id);
            manager.Spawn(rocket, Vector3.zero, Quaternion.identity, Vector3.zero);
            Assert.Equal(3, Count());

            // ClearFireworks then removes everything left under the manager.
            manager.ClearFireworks();
            EngineLoop.Step();
            Assert.Equal(0, Count());
        }

        [Fact]
        public void DestroyedObjectsLeaveDebrisThatIsPooledAndReused()
        {
            var debris = EngineLoop.CreatePrefab("debris");
            debris.AddComponent<NetworkObject>();
            // Both fences share one debris prefab, and the second is then moved 5 units along x.
            var fences = new[] { 0f, 5f }.Select(x => Make<DestructibleBehavior>(Networked("Fence"), ("_destroyedPrefab", debris))).ToArray();
            fences[1].transform.position = new Vector3(5f, 0f, 0f);
            var pool = Make<DestructionObjectPool>();
            Scene();
            StartHost();
            // The pool fills itself asynchronously, so frames run until the task completes.
            var populating = pool.PopulateObjectPoolAsync(CancellationToken.None).AsTask();
            Assert.True(EngineLoop.RunUntil(() => populating.IsCompleted));
            var piece = Assert.Single(pool.GetComponentsInChildren<NetworkObject>(true)); // one per prefab, however many use it

            // 100 damage destroys the first fence, and the pooled piece is spawned in its place.
            fences[0].ApplyDamage(100f);
            EngineLoop.Step();
            Assert.True(piece.IsSpawned && fences[0] == null);

            // After despawning, the piece is inactive in the pool. Destroying the second fence
            // takes the same piece again, active at that fence's position, without a further
            // frame.
            piece.Despawn();
            Assert.False(piece.gameObject.activeSelf);
            fences[1].ApplyDamage(100f);
            Assert.True(piece.gameObject.activeSelf);
            Assert.Equal(new Vector3(5f, 0f, 0f), piece.transform.position);
        }

        [Fact]
        public void AFireworkThatLeavesTheLevelIsCaughtAndRemoved()
        {
            Scene();
            Fireworks();
            StartHost();
            var rocket = Place<BaseFireworkBehavior>(RocketPrefab(), Vector3.zero);
            // The catcher trigger is a 100 x 1 x 100 box 50 units below the origin, where the
            // rocket was placed.
            Make<ObjectCatcher>(Trigger(Vector3.down * 50f, new Vector3(100f, 1f, 100f)));
            EngineLoop.Step();
            Assert.True(rocket);

            // The rigidbody is moved into the trigger, and two frames later the rocket is gone.
            // Unity's overloaded == reports a destroyed object as null.
            rocket.GetComponent<Rigidbody>().position = Vector3.down * 50f;
            EngineLoop.RunFrames(2);
            Assert.True(rocket == null);
        }

        [Fact]
        public void AFireworksManagerWakingWhileAnotherIsRegisteredTakesOverAndSpawns()
        {
            var rocket = Item(RocketPrefab());
            Scene();
            Fireworks(rocket);
            // This manager is made and stepped before the host starts. The checks show it becomes
            // Instance and receives the spawned rocket.
            var manager = Make<FireworksManager>(Networked("FireworksManager")); // the map's objects made again
            EngineLoop.Step();
            StartHost();

            FireworksManager.Instance.Spawn(rocket, Vector3.zero, Quaternion.identity, Vector3.zero);

            Assert.Same(manager, FireworksManager.Instance);
            Assert.Equal(1, manager.transform.childCount);
        }

        [Fact]
        public void ASecondDestructionPoolGivesWayToTheFirst()
        {
            var pool = Make<DestructionObjectPool>();
            // The second pool is made right after the first, and after a step the first is still
            // Instance.
            Make<DestructionObjectPool>();
            EngineLoop.Step();

            Assert.Same(pool, DestructionObjectPool.Instance);
        }
    }
}
