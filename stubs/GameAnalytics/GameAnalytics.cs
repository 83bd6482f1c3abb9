// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics, GAProgressionStatus),
// written from its callers: records and prints each event.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Start,
        Complete,
        Fail
    }

    public static class GameAnalytics
    {
        // Every event of this run, e.g. "progression Start Level3pack0",
        // "design hintUsed:normal:level3pack0", "business USD 199 general removeads intro".
        public static readonly List<string> Events = new List<string>();

        static GameAnalytics()
        {
            Engine.OnReset(() => Events.Clear());
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression)
        {
            Record("progression " + status + " " + progression);
        }

        public static void NewDesignEvent(string eventName)
        {
            Record("design " + eventName);
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Record("business " + currency + " " + amount + " " + itemType + " " + itemId + " " + cartType);
        }

        private static void Record(string text)
        {
            Events.Add(text);
            Debug.Log("GameAnalytics: " + text);
        }
    }
}
