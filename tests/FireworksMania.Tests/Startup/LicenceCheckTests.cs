/*
 * Starts the scene loader and the Steam manager, then a game initializer, and checks that a
 * refused licence check ends with the UnableToConnect scene loaded.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Initialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace FireworksMania.Tests.Startup
{
    public class LicenceCheckTests : GameTest
    {
        [Fact]
        public void SteamLicenceCheckRefusesAndTheGameLoadsUnableToConnect()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<SceneLoadingManager>();
            managers.AddComponent<SteamManager>();
            EngineLoop.Step();
            // This confirms Steam itself came up, which keeps this case apart from the failed
            // Steam start covered in ServicesTests.
            Assert.True(SteamManager.Initialized);

            // A scene switch drops the listeners of ordinary messages; the load request must survive it.
            Messenger.Cleanup();
            new GameObject("Main Prefab").AddComponent<GameInitializer>();

            // RunUntil is asserted true, so the scene must finish loading within the frames it
            // allows.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("UnableToConnect").isLoaded));
        }
    }
}
