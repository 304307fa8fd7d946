// Stand-in for the GameAnalytics SDK: records the events in memory instead of sending them.
using System.Collections.Generic;
using System.Globalization;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        /// <summary>Every design event so far, as "name" or "name=value".</summary>
        public static readonly List<string> DesignEvents = new List<string>();

        public static string CustomDimension01 { get; private set; }

        public static void NewDesignEvent(string eventName)
        {
            DesignEvents.Add(eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            DesignEvents.Add(eventName + "=" + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetCustomDimension01(string customDimension)
        {
            CustomDimension01 = customDimension;
        }
    }
}
