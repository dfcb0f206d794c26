// Stand-in for the game backend SDK's data objects (GameSparks.Core: GSData, GSRequestData, GS).
// GSData wraps a JSON object; its typed getters answer null for a missing key.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public class GSData
    {
        internal readonly JObject obj;

        public GSData() { obj = new JObject(); }
        internal GSData(JObject o) { obj = o ?? new JObject(); }

        JToken Value(string key)
        {
            JToken t = obj[key];
            return t == null || t.Type == JTokenType.Null ? null : t;
        }

        public bool ContainsKey(string key) { return obj.ContainsKey(key); }

        public string GetString(string key)
        {
            JToken t = Value(key);
            if (t == null) return null;
            return t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        public int? GetInt(string key)
        {
            JToken t = Value(key);
            if (t == null) return null;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return (int)(double)t;
            int v;
            return t.Type == JTokenType.String && int.TryParse((string)t, out v) ? v : (int?)null;
        }

        public long? GetLong(string key)
        {
            // The value is read through GetInt and only then widened, so in this stub a number
            // beyond the int range does not come back as its own long value, unlike the SDK's
            // GetLong, which reads the value as a long.
            int? v = GetInt(key);
            return v.HasValue ? v.Value : (long?)null;
        }

        public bool? GetBoolean(string key)
        {
            JToken t = Value(key);
            if (t == null) return null;
            if (t.Type == JTokenType.Boolean) return (bool)t;
            bool v;
            return t.Type == JTokenType.String && bool.TryParse((string)t, out v) ? v : (bool?)null;
        }

        public GSData GetGSData(string key)
        {
            JObject o = Value(key) as JObject;
            return o == null ? null : new GSData(o);
        }

        public GSData GetObject(string key) { return GetGSData(key); }

        public List<GSData> GetGSDataList(string key)
        {
            JArray a = Value(key) as JArray;
            if (a == null) return null;
            List<GSData> list = new List<GSData>();
            foreach (JToken t in a) list.Add(new GSData(t as JObject));
            return list;
        }

        public List<int> GetIntList(string key)
        {
            JArray a = Value(key) as JArray;
            if (a == null) return null;
            List<int> list = new List<int>();
            foreach (JToken t in a) list.Add((int)t);
            return list;
        }

        public List<string> GetStringList(string key)
        {
            JArray a = Value(key) as JArray;
            if (a == null) return null;
            List<string> list = new List<string>();
            foreach (JToken t in a) list.Add((string)t);
            return list;
        }

        /// <summary>The objects of a list, each made into T (an empty list for a missing key).</summary>
        internal List<T> Rows<T>(string key, Func<GSData, T> make)
        {
            return (GetGSDataList(key) ?? new List<GSData>()).Select(make).ToList();
        }

        /// <summary>A value as JSON for a request (a GSData as its object).</summary>
        internal static JToken Token(object value)
        {
            return value is GSData ? ((GSData)value).obj.DeepClone() : (value == null ? JValue.CreateNull() : JToken.FromObject(value));
        }

        public string JSON { get { return obj.ToString(Formatting.None); } }

        public override string ToString() { return JSON; }
    }

    public class GSRequestData : GSData
    {
        public GSRequestData() { }
        public GSRequestData(string json) : base(string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json)) { }

        public GSRequestData Add(string key, object value)
        {
            obj[key] = Token(value);
            return this;
        }
    }

    /// <summary>
    /// The SDK's connection: GameSparksAvailable(true) is raised on a frame once the stand-in is
    /// connected and a listener is attached; Reset signs out and connects again.
    /// </summary>
    public static class GS
    {
        static Action<bool> available;

        public static event Action<bool> GameSparksAvailable
        {
            add { available += value; GameSparks.Backend.Hook(); }
            remove { available -= value; }
        }

        internal static void RaiseAvailable(bool ok)
        {
            if (available != null) available(ok);
        }

        internal static bool HasListener { get { return available != null; } }

        internal static void ClearListeners() { available = null; }

        public static void Reset()
        {
            GameSparks.Backend.ResetSession();
        }
    }
}
