// Stand-in for UnityEngine.Analytics: the events the game sends are kept in a list in the order
// sent (there is no analytics service here) and each send answers Ok.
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
        /// The events sent, oldest first: name and parameters.
        public static readonly List<(string name, Dictionary<string, object> data)> Sent = new List<(string, Dictionary<string, object>)>();

        static AnalyticsResult Send(string name, IDictionary<string, object> standard, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(name)) return AnalyticsResult.InvalidData;
            var data = new Dictionary<string, object>(standard ?? new Dictionary<string, object>());
            if (eventData != null) foreach (var p in eventData) data[p.Key] = p.Value;
            Sent.Add((name, data));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null) => Send(eventName, null, eventData);

        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null) =>
            Send("store_opened", new Dictionary<string, object> { { "type", storeType.ToString().ToLowerInvariant() } }, eventData);

        public static AnalyticsResult ItemAcquired(AcquisitionType currencyType, string transactionContext, float amount, string itemId, float balance, string itemType = null, IDictionary<string, object> eventData = null) =>
            Send("item_acquired", new Dictionary<string, object>
            {
                { "currency_type", currencyType.ToString().ToLowerInvariant() }, { "transaction_context", transactionContext },
                { "amount", amount }, { "item_id", itemId }, { "balance", balance }, { "item_type", itemType },
            }, eventData);

        public static AnalyticsResult LevelFail(int levelIndex, IDictionary<string, object> eventData = null) =>
            Send("level_fail", new Dictionary<string, object> { { "level_index", levelIndex } }, eventData);
    }
}
