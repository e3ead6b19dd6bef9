// Stand-in for UnityEngine.Analytics: there is no analytics service here, so the events the game
// sends go nowhere and each send answers Ok.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
}

namespace UnityEngine.Analytics.Experimental
{
    public enum StoreType { Soft, Premium }
    public enum AcquisitionType { Soft, Premium }

    public static class AnalyticsEvent
    {
        static AnalyticsResult Send(string name) => string.IsNullOrEmpty(name) ? AnalyticsResult.InvalidData : AnalyticsResult.Ok;

        /// <summary>
        /// Only the event name is checked here; eventData is dropped and never tested against the
        /// item-count or size limits that the real analytics service checks.
        /// </summary>
        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null) => Send(eventName);

        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null) => Send("store_opened");

        public static AnalyticsResult ItemAcquired(AcquisitionType currencyType, string transactionContext, float amount, string itemId, float balance, string itemType = null, IDictionary<string, object> eventData = null) =>
            Send("item_acquired");

        public static AnalyticsResult LevelFail(int levelIndex, IDictionary<string, object> eventData = null) => Send("level_fail");
    }
}
