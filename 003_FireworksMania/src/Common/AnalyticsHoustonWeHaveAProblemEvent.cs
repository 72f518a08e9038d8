/*
 * Analytics event "houston_we_have_a_problem" with a single write-only parameter that holds the
 * client version string.
 */
using Unity.Services.Analytics;

namespace FireworksMania.Common
{
    class AnalyticsHoustonWeHaveAProblemEvent : Event
    {
        public AnalyticsHoustonWeHaveAProblemEvent() 
            : base("houston_we_have_a_problem")
        {
        }

        public string ClientVersion
        {
            set => SetParameter("clientVersion", value);
        }
    }
}
