// Stand-in for the Unity engine: JsonUtility over System.Text.Json, with the engine's rules: the
// fields that are public or [SerializeField] (not static, readonly or [NonSerialized]) of the
// object and its base classes; no properties; enums as numbers; arrays and List<T>; nested
// [Serializable] classes and structs; null strings, lists and nested objects written as "", []
// and an object of defaults; references to engine objects as {"instanceID":n}.
// ISerializationCallbackReceiver is called around both directions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj)
        {
            if (obj == null)
                return "";
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                    WriteObject(writer, obj, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            var instance = CreateInstance(type);
            using (var doc = Parse(json))
                ReadObject(doc.RootElement, ref instance, 0);
            return instance;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
                return;
            if (objectToOverwrite == null)
                throw new ArgumentNullException("objectToOverwrite");
            using (var doc = Parse(json))
                ReadObject(doc.RootElement, ref objectToOverwrite, 0);
        }

        static JsonDocument Parse(string json)
        {
            try
            {
                return JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        static List<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);
            var fields = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSupported(f.FieldType))
                        fields.Add(f);
            return fields;
        }

        static bool IsSupported(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            var element = ElementType(type);
            if (element != null)
                return (!type.IsArray || type.GetArrayRank() == 1) && ElementType(element) == null && IsSupported(element);
            if (type.IsAbstract || type.IsInterface || type.IsGenericType || typeof(Delegate).IsAssignableFrom(type))
                return false;
            return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Assembly == typeof(Object).Assembly);
        }

        static Type ElementType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return type.GetGenericArguments()[0];
            return null;
        }

        static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            writer.WriteStartObject();
            if (depth < MaxDepth)
            {
                // Fields come from the value's runtime type, also for nested values, while Unity
                // serializes a nested class by the field's declared type, so a subclass's extra
                // fields would not be written there.
                foreach (var field in Fields(obj.GetType()))
                {
                    writer.WritePropertyName(field.Name);
                    WriteValue(writer, field.FieldType, field.GetValue(obj), depth);
                }
            }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, Type type, object value, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            else if (type == typeof(string))
                writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool))
                writer.WriteBooleanValue((bool)value);
            else if (type == typeof(float))
                writer.WriteNumberValue((float)value);
            else if (type == typeof(double))
                writer.WriteNumberValue((double)value);
            else if (type == typeof(ulong))
                writer.WriteNumberValue((ulong)value);
            else if (type == typeof(char))
                writer.WriteNumberValue((char)value);
            else if (type.IsEnum || type.IsPrimitive)
                writer.WriteNumberValue(Convert.ToInt64(value));
            else if (ElementType(type) != null)
            {
                writer.WriteStartArray();
                if (value != null)
                    foreach (var item in (IEnumerable)value)
                        WriteValue(writer, ElementType(type), item, depth + 1);
                writer.WriteEndArray();
            }
            else
                WriteObject(writer, value ?? CreateInstance(type), depth + 1);
        }

        static void ReadObject(JsonElement element, ref object target, int depth)
        {
            if (element.ValueKind != JsonValueKind.Object)
                throw new ArgumentException("JSON must represent an object type.");
            if (depth < MaxDepth)
            {
                foreach (var field in Fields(target.GetType()))
                {
                    JsonElement value;
                    if (!element.TryGetProperty(field.Name, out value))
                        continue;
                    field.SetValue(target, ReadValue(value, field.FieldType, field.GetValue(target), depth));
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object ReadValue(JsonElement value, Type type, object existing, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return existing;
            if (value.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? existing : null;
            if (type == typeof(string))
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            if (type == typeof(bool))
                return value.ValueKind == JsonValueKind.True || (value.ValueKind == JsonValueKind.Number && value.GetDouble() != 0);
            if (type.IsEnum)
                return Enum.ToObject(type, value.ValueKind == JsonValueKind.Number ? (long)value.GetDouble() : 0L);
            if (type.IsPrimitive)
            {
                if (value.ValueKind != JsonValueKind.Number)
                    return existing;
                if (type == typeof(float) || type == typeof(double))
                    return Convert.ChangeType(value.GetDouble(), type);
                long whole;
                return Convert.ChangeType(value.TryGetInt64(out whole) ? whole : (long)value.GetDouble(), type);
            }
            var elementType = ElementType(type);
            if (elementType != null)
            {
                if (value.ValueKind != JsonValueKind.Array)
                    return existing;
                var items = new List<object>();
                foreach (var item in value.EnumerateArray())
                    items.Add(ReadValue(item, elementType, elementType.IsValueType ? Activator.CreateInstance(elementType) : null, depth + 1));
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items)
                    list.Add(item);
                return list;
            }
            var nested = existing ?? CreateInstance(type);
            ReadObject(value, ref nested, depth + 1);
            return nested;
        }
    }
}
