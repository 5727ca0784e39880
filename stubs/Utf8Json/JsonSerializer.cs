// Stand-in for Utf8Json's JsonSerializer: System.Text.Json over public fields and properties, honouring [DataMember(Name)] and [IgnoreDataMember].
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Utf8Json
{
    public static class JsonSerializer
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { DataMemberNames } },
        };

        private static void DataMemberNames(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            foreach (var p in info.Properties.ToList())
            {
                var member = p.AttributeProvider as MemberInfo;
                if (member == null) continue;
                if (member.IsDefined(typeof(IgnoreDataMemberAttribute), true)) { info.Properties.Remove(p); continue; }
                var name = member.GetCustomAttribute<DataMemberAttribute>(true)?.Name;
                if (!string.IsNullOrEmpty(name)) p.Name = name;
            }
        }

        public static T Deserialize<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, Options);
        public static T Deserialize<T>(byte[] bytes) => System.Text.Json.JsonSerializer.Deserialize<T>(bytes, Options);
        public static byte[] Serialize<T>(T value) => System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(value, Options);
    }
}
