// Stand-in for the Facebook SDK's JSON helper (namespace Facebook.MiniJSON, class Json): text to
// plain objects and back. Objects come out as Dictionary<string, object>, arrays as List<object>,
// whole numbers as long, other numbers as double. Parsing and writing are done by Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// Returns null for null text or text that is not JSON.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    var token = JToken.ReadFrom(reader);
                    // Anything after the first value makes the text invalid.
                    if (reader.Read()) return null;
                    return Plain(token);
                }
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array:
                    return token.Select(Plain).ToList();
                case JTokenType.Integer:
                    // Whole numbers beyond long come as BigInteger and are given as double.
                    var v = ((JValue)token).Value;
                    if (v is long l) return l;
                    return (double)(System.Numerics.BigInteger)v;
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value?.ToString();
            }
        }
    }
}
