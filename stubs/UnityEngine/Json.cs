// Stand-in for UnityEngine.JsonUtility (JSONSerializeModule): Unity's field rules ([Serializable] types, public or [SerializeField] fields, enums as numbers) over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Unity also offers ToJson(object, bool prettyPrint) for indented output; this stub writes
        /// compact JSON only.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsArray || obj is IList) return "{}";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Unity also has a FromJson(string, Type) overload, absent here.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(Object).IsAssignableFrom(typeof(T))) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            var obj = Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, obj);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: the root must be an object.");
            ReadInto(objectToOverwrite, doc.RootElement, 0);
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);
            var list = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((World.IsSerializedField(f) || IsUnityStruct(type)) && !f.IsStatic && !f.IsNotSerialized && Supported(f.FieldType)) list.Add(f);
            cached = list.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        static bool IsUnityStruct(Type t) => t.IsValueType && t.Namespace == "UnityEngine";
        static bool IsSerializableType(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0 || IsUnityStruct(t);

        static bool Supported(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            var elem = ElementType(t);
            if (elem != null) return ElementType(elem) == null && Supported(elem);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            if (t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            return IsSerializableType(t) && !t.IsPrimitive && t != typeof(decimal) && t != typeof(DateTime);
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj), depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type type, object value, int depth)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (type == typeof(float) || type == typeof(double))
            {
                double d = Convert.ToDouble(value);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteStringValue(d.ToString(System.Globalization.CultureInfo.InvariantCulture));
                else if (type == typeof(float)) w.WriteNumberValue((float)value);
                else w.WriteNumberValue(d);
                return;
            }
            if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
            if (type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            var elem = ElementType(type);
            if (elem != null)
            {
                w.WriteStartArray();
                if (value is IEnumerable items) foreach (var item in items) WriteValue(w, elem, item, depth);
                w.WriteEndArray();
                return;
            }
            if (depth > MaxDepth) { w.WriteStartObject(); w.WriteEndObject(); return; }
            WriteObject(w, value ?? Activator.CreateInstance(type, true), depth);
        }

        static void ReadInto(object target, JsonElement el, int depth)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (!TryProperty(el, f, out var prop)) continue;
                f.SetValue(target, ReadValue(f.FieldType, prop, f.GetValue(target), depth + 1));
            }
        }

        static bool TryProperty(JsonElement el, FieldInfo f, out JsonElement prop)
        {
            if (el.TryGetProperty(f.Name, out prop)) return true;
            foreach (var a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
                if (el.TryGetProperty(((Serialization.FormerlySerializedAsAttribute)a).oldName, out prop)) return true;
            return false;
        }

        static object ReadValue(Type type, JsonElement el, object existing, int depth)
        {
            switch (el.ValueKind)
            {
                case JsonValueKind.String when type == typeof(string): return el.GetString();
                case JsonValueKind.True when type == typeof(bool): return true;
                case JsonValueKind.False when type == typeof(bool): return false;
                case JsonValueKind.Number when type.IsEnum: return Enum.ToObject(type, el.TryGetInt64(out var e) ? e : (long)el.GetDouble());
                case JsonValueKind.Number when type == typeof(float): return (float)el.GetDouble();
                case JsonValueKind.Number when type == typeof(double): return el.GetDouble();
                case JsonValueKind.Number when type == typeof(bool): return el.GetDouble() != 0;
                case JsonValueKind.Number when type.IsPrimitive:
                    return el.TryGetInt64(out var n) ? Convert.ChangeType(type == typeof(ulong) ? (object)el.GetUInt64() : n, type) : Convert.ChangeType(Math.Round(el.GetDouble()), type);
                case JsonValueKind.String when type == typeof(float) || type == typeof(double):
                    return double.TryParse(el.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d)
                        ? Convert.ChangeType(d, type) : existing;
            }
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || typeof(Object).IsAssignableFrom(type)) return existing;
            var elem = ElementType(type);
            if (elem != null)
            {
                if (el.ValueKind != JsonValueKind.Array) return existing;
                var items = new List<object>();
                foreach (var item in el.EnumerateArray()) items.Add(ReadValue(elem, item, DefaultOf(elem), depth));
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (el.ValueKind != JsonValueKind.Object || depth > MaxDepth) return existing;
            var target = existing ?? Activator.CreateInstance(type, true);
            ReadInto(target, el, depth);
            return target;
        }

        static object DefaultOf(Type t)
        {
            if (t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return null;
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : null;
        }
    }
}
