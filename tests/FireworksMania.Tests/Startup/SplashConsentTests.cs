/*
 * Tests the path from the splash screen through the analytics and mod.io consent views to the main
 * menu. Each test starts with an empty consent state and a Managers object holding SettingsManager
 * and SceneLoadingManager. ConsentScene builds the consent controller, takes its two views and
 * steps once. The first test walks the full path, and the second checks that known answers skip it
 * and that declining the mod terms still reaches the main menu.
 */
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UnityConsent;
using Xunit;

namespace FireworksMania.Tests.Startup
{
    public class SplashConsentTests : GameTest
    {
        private readonly SettingsManager _settings;

        public SplashConsentTests()
        {
            EndUserConsent.SetConsentState(new ConsentState());
            var managers = new GameObject("Managers");
            _settings = managers.AddComponent<SettingsManager>();
            managers.AddComponent<SceneLoadingManager>();
        }

        /// <summary>
        /// The views are taken before the step, so the test already holds them when the first step
        /// decides which one shows.
        /// </summary>
        private static ConsentUIController ConsentScene(out UIView analyticsView, out UIView modioView)
        {
            var consent = new GameObject("Consent").AddComponent<ConsentUIController>();
            analyticsView = GetField<UIView>(consent, "_unityAnalyticsConsentView");
            modioView = GetField<UIView>(consent, "_modioConsentView");
            EngineLoop.Step();
            return consent;
        }

        [Fact]
        public void SplashLeadsThroughBothConsentsToTheMainMenu()
        {
            new GameObject("Splash").AddComponent<SplashUIController>();
            // The splash moves on by itself, and the wait ends once Consent is the active scene.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Consent"));

            var consent = ConsentScene(out UIView analyticsView, out UIView modioView);
            Assert.True(analyticsView.isVisible);
            Assert.False(modioView.isVisible);

            // Allowing analytics must both grant AnalyticsIntent and move from the analytics view
            // to the mod.io view.
            consent.AllowUnityAnalytics();
            Assert.Equal(ConsentStatus.Granted, EndUserConsent.GetConsentState().AnalyticsIntent);
            Assert.False(analyticsView.isVisible);
            Assert.True(modioView.isVisible);

            consent.AcceptModIOTerms();
            Assert.True(_settings.ModTermsOfUseAccepted);
            // After accepting, MainMenu is already active with no wait, unlike the decline case
            // below.
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void KnownConsentSkipsToTheMainMenuAndDeclinedModTermsStillGetThere()
        {
            _settings.ModTermsOfUseAccepted = true;
            EndUserConsent.SetConsentState(new ConsentState { AnalyticsIntent = ConsentStatus.Denied });
            var consent = ConsentScene(out _, out UIView modioView);
            // With both answers already known, the controller reaches the main menu within its
            // first step.
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

            // Consent is loaded again and the mod terms cleared, so only the mod.io question is
            // open.
            SceneManager.LoadScene("Consent");
            _settings.ModTermsOfUseAccepted = false;
            consent = ConsentScene(out _, out modioView);
            Assert.True(modioView.isVisible);
            consent.DeclineModIOTerms();

            Assert.False(_settings.ModTermsOfUseAccepted);
            // Declining leaves the setting false, yet the main menu still loads, this time over
            // several frames.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded));
        }
    }
}
