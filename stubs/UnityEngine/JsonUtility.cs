// Stand-in for Unity's JsonUtility over System.Text.Json: reads and writes the public and [SerializeField] fields, not properties.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Compact = Options(false), Pretty = Options(true);

        private static JsonSerializerOptions Options(bool indented) => new JsonSerializerOptions
        {
            WriteIndented = indented,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SerializedFieldsOnly } },
        };

        private static void SerializedFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                    var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    // A null field of a serializable class type is still written as null here,
                    // whereas Unity writes a default instance of that class.
                    p.Get = o => f.GetValue(o) ?? Empty(f.FieldType);
                    p.Set = f.SetValue;
                    info.Properties.Add(p);
                }
        }

        // Unity writes no nulls: a null string is "", a null array or list is [].
        private static object Empty(Type t) =>
            t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
            : typeof(System.Collections.IList).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Compact);
        public static T FromJson<T>(string json) => FromJson(json, typeof(T)) is T value ? value : default;
        public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, Compact);
    }
}
