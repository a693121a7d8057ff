// Stand-in for the Unity engine: JsonUtility, the engine's own JSON serializer. As there, it reads
// and writes the serialized fields (public or [SerializeField], not properties), case-sensitive,
// enums as numbers, arrays and lists, nested [Serializable] classes; a null string or array is
// written as "" or []. Text that is not JSON throws an ArgumentException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream))
            {
                WriteObject(writer, obj, obj.GetType());
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json ?? string.Empty);
            }
            catch (JsonException)
            {
                throw new ArgumentException(string.IsNullOrWhiteSpace(json) ? "JSON parse error: The document is empty." : "JSON parse error: Invalid value.");
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                return ReadObject(doc.RootElement, type);
            }
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Supported(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Supported(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Supported(t.GetGenericArguments()[0]);
            }
            // Types that derive from Object are never serialized here, and neither is a struct
            // that is not marked [Serializable], such as Vector3 in this stub; such fields are
            // left out of the JSON. Unity writes an Object reference as its instanceID and writes
            // a Vector3 as an object with x, y and z.
            return !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, Type type)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(type))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object value, Type type)
        {
            if (type == typeof(string))
            {
                w.WriteStringValue((string)value ?? string.Empty);
            }
            else if (type == typeof(bool))
            {
                w.WriteBooleanValue((bool)value);
            }
            else if (type.IsEnum)
            {
                w.WriteNumberValue(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                w.WriteNumberValue(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                w.WriteNumberValue(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IList)value)
                    {
                        WriteValue(w, item, element);
                    }
                }
                w.WriteEndArray();
            }
            else
            {
                WriteObject(w, value ?? Activator.CreateInstance(type, true), type);
            }
        }

        private static object ReadObject(JsonElement e, Type type)
        {
            object obj = Activator.CreateInstance(type, true);
            foreach (FieldInfo f in Fields(type))
            {
                if (e.TryGetProperty(f.Name, out JsonElement v) && v.ValueKind != JsonValueKind.Null)
                {
                    f.SetValue(obj, ReadValue(v, f.FieldType));
                }
            }
            return obj;
        }

        private static object ReadValue(JsonElement e, Type type)
        {
            if (type == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (type == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.True;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, e.GetInt64());
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                if (e.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        items.Add(ReadValue(item, element));
                    }
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                {
                    list.Add(item);
                }
                return list;
            }
            return e.ValueKind == JsonValueKind.Object ? ReadObject(e, type) : Activator.CreateInstance(type, true);
        }
    }
}
