// Stand-in for Unity.Services.Analytics (an analytics server): events, custom data and consent calls are only logged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Analytics
{
    public sealed class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public string PrivacyUrl => "https://unity.com/legal/game-player-and-app-user-privacy-policy";

        public void RecordEvent(Event analyticsEvent)
        {
            Debug.Log($"[Analytics] Event '{analyticsEvent.Name}' {Describe(analyticsEvent.Parameters)}");
        }

        public void CustomData(string eventName, IDictionary<string, object> eventParams)
        {
            Debug.Log($"[Analytics] Custom data '{eventName}' {Describe(eventParams)}");
        }

        public Task CheckForRequiredConsents()
        {
            Debug.Log("[Analytics] Checked for required consents");
            return Task.CompletedTask;
        }

        public void OptOut()
        {
            Debug.Log("[Analytics] Opted out of data collection");
        }

        private static string Describe(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            return "{" + string.Join(", ", (parameters ?? Enumerable.Empty<KeyValuePair<string, object>>()).Select(x => $"{x.Key}: {x.Value}")) + "}";
        }
    }

    public abstract class Event
    {
        internal readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

        protected Event(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        protected void SetParameter(string name, string value)
        {
            Parameters[name] = value;
        }

        protected void SetParameter(string name, bool value)
        {
            Parameters[name] = value;
        }
    }

    public class ConsentCheckException : Exception
    {
        public ConsentCheckException(string message) : base(message)
        {
        }
    }
}
