// Stand-in for Unity Analytics (UnityEngine.Analytics): events are accepted and kept.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
    }

    public static class Analytics
    {
        public static readonly List<string> events = new List<string>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            events.Add(customEventName);
            return AnalyticsResult.Ok;
        }
    }
}
