/*
 * Tests start-up services in three cases. It signs into Unity Services and signs in again after a
 * sign-out, checks that a failed Steam start leads to UnableToConnect, and checks that a build
 * without its hash list clears GlobalSettings.IsAllOk and shows a warning. Each test starts signed
 * out with IsAllOk true. Dispose sets IsAllOk back because it is global and the hash test clears
 * it.
 */
using FireworksMania.Common;
using FireworksMania.Initialization;
using Steamworks;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace FireworksMania.Tests.Startup
{
    public class ServicesTests : GameTest
    {
        public ServicesTests()
        {
            // Passing true also clears the cached credentials, so each test signs in from scratch.
            AuthenticationService.Instance.SignOut(true);
            GlobalSettings.IsAllOk = true;
        }

        public override void Dispose()
        {
            GlobalSettings.IsAllOk = true;
            base.Dispose();
        }

        [Fact]
        public void SignsIntoUnityServicesAndSignsInAgainWhenSignedOut()
        {
            new GameObject("UnityServiceInitializer").AddComponent<UnityServiceInitializer>();
            Assert.True(EngineLoop.RunUntil(() => AuthenticationService.Instance.IsSignedIn));
            Assert.NotNull(AuthenticationService.Instance.PlayerId);

            AuthenticationService.Instance.SignOut();
            // The sign-in after a sign-out is given a limit of 16 * 60 = 960 frames.
            Assert.True(EngineLoop.RunUntil(() => AuthenticationService.Instance.IsSignedIn, 16 * 60));
        }

        [Fact]
        public void FailedSteamStartLoadsUnableToConnect()
        {
            // This makes SteamManager's own start the second one.
            SteamClient.Init(0);    // a second start of the client throws
            var managers = new GameObject("Managers");
            managers.AddComponent<SceneLoadingManager>();
            managers.AddComponent<SteamManager>();

            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("UnableToConnect").isLoaded));
        }

        [Fact]
        public void BuildWithoutItsHashListShowsTheHoustonWarning()
        {
            string analytics = null;
            Application.LogCallback onLog = (message, _, _) => analytics ??= message.Contains("houston_we_have_a_problem") ? message : null;
            Application.logMessageReceived += onLog;
            // MyManager gets a step of its own first. HoustonManager is added afterwards with its
            // private target set to an inactive object, so the target being active at the end
            // shows HoustonManager enabled it.
            new GameObject("MyManager").AddComponent<MyManager>();
            EngineLoop.Step();

            var warning = new GameObject("Warning");
            warning.SetActive(false);
            SetField(new GameObject("Houston").AddComponent<HoustonManager>(), "_gameObjectToEnable", warning);
            EngineLoop.Step();
            Application.logMessageReceived -= onLog;

            Assert.False(GlobalSettings.IsAllOk);
            Assert.True(warning.activeSelf);
            Assert.NotNull(analytics);
        }
    }
}
