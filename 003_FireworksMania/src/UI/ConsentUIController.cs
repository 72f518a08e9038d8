/*
 * Runs the consent screen as a chain: analytics consent is asked first, then the mod terms, and
 * the main menu loads once both are settled. Each button handler records its answer and calls
 * ShowNextConsentViewOrContinue again. That method hides both views and shows the first question
 * still unanswered. Declining the mod terms is the exception and goes straight to the main menu.
 */
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using UnityEngine;
using UnityEngine.UnityConsent;

namespace FireworksMania.UI
{
    public class ConsentUIController : MonoBehaviour
    {
        [Header("Views")]
        [SerializeField] private UIView _unityAnalyticsConsentView;
        [SerializeField] private UIView _modioConsentView;

        private void Awake()
        {
            Preconditions.CheckNotNull(_unityAnalyticsConsentView, this);
            Preconditions.CheckNotNull(_modioConsentView, this);
        }

        private void Start()
        {
            ShowNextConsentViewOrContinue();
        }

        private void ShowNextConsentViewOrContinue()
        {
            // Hiding both views first leaves at most one visible after each pass.
            _unityAnalyticsConsentView.InstantHide();
            _modioConsentView.InstantHide();

            var consentState = EndUserConsent.GetConsentState();
            // Only an Unknown analytics intent reopens this view; Granted and Denied both count as
            // answered.
            if (consentState.AnalyticsIntent == ConsentStatus.Unknown)
            {
                _unityAnalyticsConsentView.Show();
                return;
            }

            if (!SettingsManager.Instance.ModTermsOfUseAccepted)
            {
                _modioConsentView.Show();
                return;
            }

            LoadMainMenu();
        }

        /// <summary>
        /// The path through ShowNextConsentViewOrContinue uses the default false, while declining
        /// the mod terms passes true to use the loading scene.
        /// </summary>
        public void LoadMainMenu(bool useLoadingScene = false)
        {
            SceneLoadingManager.Instance.LoadMainMenu(useLoadingScene);
        }

        public void AcceptModIOTerms()
        {
            SettingsManager.Instance.ModTermsOfUseAccepted = true;
            ShowNextConsentViewOrContinue();
        }

        public void DeclineModIOTerms()
        {
            _modioConsentView.InstantHide();
            SettingsManager.Instance.ModTermsOfUseAccepted = false;
            LoadMainMenu(true);
        }

        public void AllowUnityAnalytics()
        {
            // A new ConsentState with only the analytics intent set is stored, replacing the
            // previous state.
            var consentState = new ConsentState();
            consentState.AnalyticsIntent = ConsentStatus.Granted;
            EndUserConsent.SetConsentState(consentState);
            ShowNextConsentViewOrContinue();
        }

        public void DenyUnityAnalytics()
        {
            var consentState = new ConsentState();
            consentState.AnalyticsIntent = ConsentStatus.Denied;
            EndUserConsent.SetConsentState(consentState);
            ShowNextConsentViewOrContinue();
        }
    }
}
