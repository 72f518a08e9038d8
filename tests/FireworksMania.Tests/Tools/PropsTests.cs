/*
 * Checks fire and propane-tank props in a scene that the constructor builds and hosts. Fires come
 * from a prefab assembled in code and are lit at once. Each test then runs the engine loop until a
 * condition holds or a frame budget runs out. Budgets are written as seconds times 60 frames.
 */
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Props;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Tools
{
    public class PropsTests : ToolsTest
    {
        public PropsTests()
        {
            // Scene and Fireworks create the managers and the fuse-connection prefab before
            // StartHost starts the network host.
            Scene();
            Fireworks();
            StartHost();
        }

        private static FireBehavior FirePrefab()
        {
            var fire = EngineLoop.CreatePrefab("Fire");
            // The fire prefab has no valid scene, so Child makes the Flames object a prefab too.
            // That keeps it out of the scene until the fire is instantiated. Its particle system
            // is written into the private _effect field.
            return Make<FireBehavior>(fire, ("_effect", Child(fire, "Flames").AddComponent<ParticleSystem>()));
        }

        private static FireBehavior Fire(Vector3 position, bool timesOut = false)
        {
            // Each call builds a fresh prefab, so fires share no state.
            var fire = Object.Instantiate(FirePrefab(), position, Quaternion.identity);
            // Only fires asked to time out get FireTimeoutBehavior; the hay-bale test's fire goes
            // without it.
            if (timesOut) fire.gameObject.AddComponent<FireTimeoutBehavior>();
            fire.IgniteFire();
            return fire;
        }

        [Fact]
        public void AFireLightsFireworksNextToItAndBurnsOutAfterItsTimeout()
        {
            var rocket = Place<BaseFireworkBehavior>(RocketPrefab(), Vector3.zero);
            var fire = Fire(new Vector3(0.8f, 0f, 0f), timesOut: true);

            // The fire sits 0.8 m from the rocket at the origin. The rocket must catch within 3 s,
            // which is 180 frames.
            Assert.True(EngineLoop.RunUntil(() => rocket.IsIgnited, 3 * 60));
            // A destroyed Unity object compares equal to null, so this waits up to 40 s for the
            // fire to be destroyed.
            Assert.True(EngineLoop.RunUntil(() => fire == null, 40 * 60));
        }

        [Fact]
        public void FireSpreadsOntoAFlammableObjectOnceItIsHotEnough()
        {
            var hay = new GameObject("Hay bale", typeof(BoxCollider));
            Make<FlammableBehavior>(hay, ("_firePrefab", FirePrefab()), ("_largeFirePrefab", FirePrefab()));
            Fire(new Vector3(0.8f, 0f, 0f));

            // The note below gives 100 heat a second less 25 cooling, a net 75 a second. The hay
            // must still be unlit after 8 s and must catch by 18 s.
            EngineLoop.RunFrames(8 * 60);
            Assert.Null(hay.GetComponentInChildren<FireBehavior>());
            Assert.True(EngineLoop.RunUntil(() => hay.GetComponentInChildren<FireBehavior>() != null, 10 * 60)); // 100 a second, less 25 cooling
        }

        private static PropaneTankBehavior Tank()
        {
            var tank = EngineLoop.CreatePrefab("Propane tank");
            // Place needs the NetworkObject to spawn the tank, and the test reads the Rigidbody's
            // velocity.
            tank.AddComponent<NetworkObject>();
            tank.AddComponent<Rigidbody>();
            tank.AddComponent<BoxCollider>();
            // The Model child is looked up again by name in the test to see when it is hidden.
            Make<PropaneTankBehavior>(tank, ("_model", Child(tank, "Model")), ("_thruster", Child(tank, "Valve").AddComponent<Thruster>()),
                ("_explosion", Child(tank, "Blast").AddComponent<ExplosionBehavior>()));
            return Place<PropaneTankBehavior>(tank, Vector3.zero);
        }

        [Theory]
        [InlineData(5000f, true)]
        [InlineData(5600f, false)] // so much force at once that it bursts where it stands
        public void ALitPropaneTankShootsOffThenExplodesAndIsGone(float ignitionForce, bool shootsOff)
        {
            var tank = Tank();
            var body = tank.GetComponent<Rigidbody>();
            var model = tank.transform.Find("Model").gameObject;
            // climbed latches true on any frame with upward velocity, because by the time the
            // model hides the tank may be falling or gone.
            var climbed = false;

            tank.Ignite(ignitionForce);
            Assert.True(EngineLoop.RunUntil(() =>
            {
                climbed |= body.linearVelocity.y > 0f;
                // The model turning inactive marks the explosion and ends the wait.
                return !model.activeSelf;
            }, 4 * 60));

            Assert.Equal(shootsOff, climbed);
            // After the explosion the tank object itself must be destroyed within 4 s.
            Assert.True(EngineLoop.RunUntil(() => tank == null, 4 * 60));
        }
    }
}
