// Part of the Unity engine stand-in: UnityEngine.Analytics.Analytics records and prints events; nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        // Stand-in only: what the code reported, for tests to read.
        public static string userId { get; private set; }
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult SetUserId(string id) { userId = id; return AnalyticsResult.Ok; }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            lock (events) events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            Debug.Log("[Analytics] " + customEventName + (eventData != null ? " (" + eventData.Count + " values)" : ""));
            return AnalyticsResult.Ok;
        }
    }
}
