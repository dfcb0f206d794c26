// Stand-in for the game engine, written for this project: the engine's serialization rules (what a new component's
// fields hold, what Instantiate copies) and JsonUtility, which follows the same rules and hands the text to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class Serial
    {
        /// <summary>
        /// Nested [Serializable] records are filled, copied and written only to this depth, which
        /// is shallower than Unity's serializer, which stops at ten levels.
        /// </summary>
        const int MaxDepth = 7;
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Serialized fields: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.</summary>
        internal static IEnumerable<FieldInfo> Fields(Type t, Type stop)
        {
            var list = new List<FieldInfo>();
            for (var x = t; x != null && x != stop && x != typeof(object); x = x.BaseType)
                list.InsertRange(0, x.GetFields(All).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Supported(f.FieldType)));
            return list;
        }

        static bool IsEngineObject(Type t) => typeof(Object).IsAssignableFrom(t);

        static bool IsValue(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        /// <summary>A [Serializable] class or struct of the game or the engine (not a system collection).</summary>
        static bool IsRecord(Type t) => !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
            && t.Assembly != typeof(object).Assembly && !IsEngineObject(t);

        static Type Element(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Supported(Type t)
        {
            var e = Element(t);
            if (e != null) return Element(e) == null && Supported(e);
            return IsValue(t) || IsEngineObject(t) || IsRecord(t);
        }

        static object Empty(Type t) => t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);

        /// <summary>What a scene gives a new component: "" strings, empty lists and arrays, new instances of [Serializable] classes.</summary>
        internal static void Defaults(object o, int depth)
        {
            if (o is Component && !(o is MonoBehaviour)) return;
            foreach (var f in Fields(o.GetType(), typeof(MonoBehaviour)))
            {
                var t = f.FieldType;
                var v = f.GetValue(o);
                if (v == null && t == typeof(string)) f.SetValue(o, "");
                else if (v == null && Element(t) != null) f.SetValue(o, Empty(t));
                else if (IsRecord(t) && !t.IsValueType && depth < MaxDepth)
                {
                    if (v == null) f.SetValue(o, v = Activator.CreateInstance(t, true));
                    Defaults(v, depth + 1);
                }
            }
        }

        /// <summary>Copies a component's state into its copy; engine object references inside the copy are remapped.</summary>
        internal static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Transform ts)
            {
                var td = (Transform)dst;
                td.localPosition = ts.localPosition; td.localScale = ts.localScale;
                if (ts is RectTransform rs && td is RectTransform rd) { rd.sizeDelta = rs.sizeDelta; rd.pivot = rs.pivot; }
                return;
            }
            ((Behaviour)dst).enabled = (src as Behaviour)?.enabled ?? true;
            if (src is MonoBehaviour)
                foreach (var f in Fields(src.GetType(), typeof(MonoBehaviour))) f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, 0));
            else // engine parts: every field that is not [NonSerialized]
                for (var x = src.GetType(); x != typeof(Behaviour); x = x.BaseType)
                    foreach (var f in x.GetFields(All).Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly))
                        f.SetValue(dst, Supported(f.FieldType) ? Copy(f.GetValue(src), f.FieldType, map, 0) : f.GetValue(src));
        }

        static object Copy(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (IsEngineObject(t)) return v is Object o && map.TryGetValue(o, out var m) ? m : v;
            if (IsValue(t)) return v ?? (t == typeof(string) ? "" : null);
            var e = Element(t);
            if (e != null)
            {
                var items = v == null ? new object[0] : ((IEnumerable)v).Cast<object>().Select(x => Copy(x, e, map, depth)).ToArray();
                return t.IsArray ? CopyArray(items, e) : CopyList(items, t);
            }
            if (depth >= MaxDepth) return null;
            var r = Activator.CreateInstance(t, true);
            foreach (var f in Fields(t, null)) f.SetValue(r, Copy(v == null ? null : f.GetValue(v), f.FieldType, map, depth + 1));
            return r;
        }

        internal static JToken ToToken(object v, Type t, int depth)
        {
            if (IsEngineObject(t)) return new JObject { ["instanceID"] = v is Object o && o ? o.GetInstanceID() : 0 };
            if (t.IsEnum) return new JValue(Convert.ToInt64(v));
            if (IsValue(t)) return v == null ? new JValue("") : new JValue(v);
            var e = Element(t);
            if (e != null) return new JArray(v == null ? new JToken[0] : ((IEnumerable)v).Cast<object>().Select(x => ToToken(x, e, depth)).ToArray());
            var obj = new JObject();
            if (v == null) v = Activator.CreateInstance(t, true);
            if (depth < MaxDepth)
                foreach (var f in Fields(t, typeof(MonoBehaviour))) obj[f.Name] = ToToken(v == null ? null : f.GetValue(v), f.FieldType, depth + 1);
            return obj;
        }

        internal static object FromToken(JToken j, Type t, object into)
        {
            if (IsEngineObject(t)) return j is JObject jo && jo["instanceID"] != null ? Object.FromId((int)jo["instanceID"]) : null;
            if (t.IsEnum) return Enum.ToObject(t, j.Value<long>());
            if (IsValue(t)) return j.Type == JTokenType.Null ? null : j.ToObject(t);
            var e = Element(t);
            if (e != null)
            {
                var items = j is JArray a ? a.Select(x => FromToken(x, e, null)).ToArray() : new object[0];
                return t.IsArray ? CopyArray(items, e) : CopyList(items, t);
            }
            var r = into ?? Activator.CreateInstance(t, true);
            if (j is JObject o)
                foreach (var f in Fields(t, typeof(MonoBehaviour)))
                    if (o.TryGetValue(f.Name, out var fj))
                        try { f.SetValue(r, FromToken(fj, f.FieldType, f.FieldType.IsValueType ? null : f.GetValue(r))); }
                        catch (Exception) { }
            return r;
        }

        static object CopyArray(object[] items, Type e) { var a = Array.CreateInstance(e, items.Length); for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i); return a; }
        static object CopyList(object[] items, Type t) { var l = (IList)Activator.CreateInstance(t); foreach (var x in items) l.Add(x); return l; }
    }

    public static partial class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>
        /// An engine object passed here, such as a MonoBehaviour, comes out as only its instanceID,
        /// because ToToken checks for engine objects first; Unity's ToJson writes the serialized
        /// fields of such an object.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : Serial.ToToken(obj, obj.GetType(), 0).ToString(prettyPrint ? Formatting.Indented : Formatting.None);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            JToken j;
            try { j = JToken.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            return Serial.FromToken(j, type, null);
        }
    }
}
