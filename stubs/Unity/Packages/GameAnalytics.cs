// Stand-in for GameAnalytics' Unity SDK (an analytics service, not available here): prints each design event.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName) => EngineHost.Output("analytics: " + eventName);

        public static void NewDesignEvent(string eventName, float eventValue) =>
            EngineHost.Output("analytics: " + eventName + " " + eventValue.ToString(CultureInfo.InvariantCulture));
    }
}
