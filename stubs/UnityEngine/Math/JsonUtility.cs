// Stand-in for UnityEngine (JsonUtility): Unity's field rules (public or [SerializeField], not static, readonly or [NonSerialized]) over System.Text.Json text; nested [Serializable] types, lists, arrays, enums as numbers.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var buffer = new ArrayBufferWriter<byte>();
            var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(buffer, options)) WriteObject(writer, obj, 0);
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                // A T derived from Object is created with Activator here; Unity's FromJson does
                // not support such types and points to FromJsonOverwrite for them.
                return (T)ReadObject(doc.RootElement, typeof(T), null);
            }
        }

        // The serialized fields of t, base classes first; the stand-in engine classes contribute none.
        static FieldInfo[] Fields(Type t) => fieldCache.GetOrAdd(t, type =>
        {
            var chain = new List<Type>();
            for (Type c = type; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
            {
                if (c.Assembly == typeof(JsonUtility).Assembly && typeof(Object).IsAssignableFrom(c)) break;
                chain.Insert(0, c);
            }
            return chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Supported(f.FieldType))
                .ToArray();
        });

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool IsComposite(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && !t.IsAbstract
            && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t);

        static bool Supported(Type t)
        {
            Type e = ElementType(t);
            if (e != null) return ElementType(e) == null && Supported(e);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || IsComposite(t);
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (depth >= MaxDepth && IsComposite(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        // Unity writes no nulls: a null string is "", a null list [], a null class its default object.
        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            Type e = ElementType(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IList)v) WriteValue(w, item, e, depth);
                w.WriteEndArray();
            }
            else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else WriteObject(w, v ?? Activator.CreateInstance(t, true), depth + 1);
        }

        static object ReadObject(JsonElement el, Type t, object target)
        {
            target ??= Activator.CreateInstance(t, true);
            foreach (FieldInfo f in Fields(t))
                if (el.TryGetProperty(f.Name, out JsonElement p)) f.SetValue(target, ReadValue(p, f.FieldType, f.GetValue(target)));
            return target;
        }

        // A value of the wrong JSON kind leaves the field as it was.
        static object ReadValue(JsonElement el, Type t, object current)
        {
            Type e = ElementType(t);
            JsonValueKind k = el.ValueKind;
            if (e != null)
            {
                if (k != JsonValueKind.Array) return current;
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (JsonElement item in el.EnumerateArray()) list.Add(ReadValue(item, e, e.IsValueType ? Activator.CreateInstance(e) : null));
                if (!t.IsArray) return list;
                Array array = Array.CreateInstance(e, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (t == typeof(string)) return k == JsonValueKind.String ? el.GetString() : current;
            if (t == typeof(bool)) return k == JsonValueKind.True || k == JsonValueKind.False ? el.GetBoolean() : current;
            if (t.IsEnum || t.IsPrimitive)
            {
                if (k != JsonValueKind.Number) return current;
                if (t == typeof(float) || t == typeof(double)) return Convert.ChangeType(el.GetDouble(), t);
                if (t == typeof(ulong)) return el.GetUInt64();
                long n = el.TryGetInt64(out long l) ? l : (long)el.GetDouble();
                return t.IsEnum ? Enum.ToObject(t, n) : t == typeof(char) ? (char)n : Convert.ChangeType(n, t);
            }
            return k == JsonValueKind.Object ? ReadObject(el, t, current) : current;
        }
    }
}
