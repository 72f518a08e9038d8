// Stand-in for Unity's UnityEngine.UnityConsent: keeps the end user's consent state for this run.
namespace UnityEngine.UnityConsent
{
    public enum ConsentStatus { Unknown, Denied, Granted }

    public struct ConsentState
    {
        public ConsentStatus AnalyticsIntent { get; set; }
        public ConsentStatus AdsIntent { get; set; }
    }

    public static class EndUserConsent
    {
        private static ConsentState s_State;

        public static ConsentState GetConsentState() => s_State;

        public static void SetConsentState(ConsentState consentState) => s_State = consentState;
    }
}
