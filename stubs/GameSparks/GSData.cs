// Stand-in for the GameSparks SDK's GSData: the data of a request, a response, a message or a
// script answer, as a dictionary whose nested objects are dictionaries and whose arrays are lists.
using System;
using System.Collections.Generic;

namespace GameSparks.Core
{
    public class GSData
    {
        readonly Dictionary<string, object> data;

        public GSData() : this(new Dictionary<string, object>()) { }

        public GSData(Dictionary<string, object> data)
        {
            this.data = data ?? new Dictionary<string, object>();
        }

        public Dictionary<string, object> BaseData => data;

        public bool ContainsKey(string key) => data.ContainsKey(key);

        public string GetString(string key) => data.TryGetValue(key, out var v) && v != null ? v.ToString() : null;

        public int? GetInt(string key) => data.TryGetValue(key, out var v) && v != null ? Convert.ToInt32(v) : (int?)null;

        public long? GetLong(string key) => data.TryGetValue(key, out var v) && v != null ? Convert.ToInt64(v) : (long?)null;

        public GSData GetGSData(string key) => data.TryGetValue(key, out var v) && v is Dictionary<string, object> d ? new GSData(d) : null;

        public List<object> GetObjectList(string key) => data.TryGetValue(key, out var v) ? v as List<object> : null;
    }
}
