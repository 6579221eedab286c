// Part of the Unity engine stand-in: UnityEngine.Analytics.Analytics prints events; nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string id) { return AnalyticsResult.Ok; }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("[Analytics] " + customEventName + (eventData != null ? " (" + eventData.Count + " values)" : ""));
            return AnalyticsResult.Ok;
        }
    }
}
