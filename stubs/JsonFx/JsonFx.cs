// Stand-in for the JsonFx serializer bundled as Pathfinding.Serialization.JsonFx (JsonReader, JsonWriter,
// JsonWriterSettings), handing on to Newtonsoft.Json with JsonFx's rules: public fields and public read-write
// properties, enums written as names (read from names or numbers), each value read replacing the member's default,
// and untyped values read as Dictionary<string, object>, arrays (typed when all items share a type), int, long,
// double, string, bool or null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Pathfinding.Serialization.JsonFx
{
    /// <summary>
    /// Only PrettyPrint is held here, whereas JsonFx's own settings class also carries other
    /// writing options, such as a maximum depth and the indent and line-break strings, so none of
    /// those can be set through this stub.
    /// </summary>
    public class JsonWriterSettings
    {
        public bool PrettyPrint { get; set; }
    }

    /// <summary>
    /// Only typed reads are offered here, and the reader is built from the string alone. JsonFx's
    /// reader also has an untyped Deserialize() with no arguments and accepts reader settings, and
    /// this stub has neither.
    /// </summary>
    public class JsonReader
    {
        private readonly string m_input;

        public JsonReader(string in_input)
        {
            m_input = in_input;
        }

        public object Deserialize(Type in_type)
        {
            JsonSerializer serializer = JsonFxRules.CreateSerializer(false);
            using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(m_input ?? string.Empty)))
            {
                return serializer.Deserialize(reader, in_type);
            }
        }

        public T Deserialize<T>()
        {
            return (T)Deserialize(typeof(T));
        }
    }

    public class JsonWriter
    {
        private readonly StringBuilder m_output;
        private readonly JsonWriterSettings m_settings;

        public JsonWriter(StringBuilder in_output, JsonWriterSettings in_settings)
        {
            m_output = in_output;
            m_settings = in_settings ?? new JsonWriterSettings();
        }

        public void Write(object in_value)
        {
            JsonSerializer serializer = JsonFxRules.CreateSerializer(m_settings.PrettyPrint);
            using (System.IO.StringWriter writer = new System.IO.StringWriter(m_output))
            {
                serializer.Serialize(writer, in_value);
            }
        }
    }

    internal static class JsonFxRules
    {
        public static JsonSerializer CreateSerializer(bool in_prettyPrint)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ContractResolver = new MemberRules(),
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
                Formatting = in_prettyPrint ? Formatting.Indented : Formatting.None
            };
            settings.Converters.Add(new StringEnumConverter());
            settings.Converters.Add(new UntypedValueConverter());
            return JsonSerializer.Create(settings);
        }

        /// <summary>Public instance fields and public read-write, non-indexed properties, as JsonFx maps them.</summary>
        private class MemberRules : DefaultContractResolver
        {
            public MemberRules()
            {
                IgnoreSerializableInterface = true;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type in_type)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                members.AddRange(in_type.GetFields(BindingFlags.Public | BindingFlags.Instance));
                members.AddRange(in_type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p =>
                    p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null));
                return members;
            }
        }

        /// <summary>Reads a value whose declared type is object into plain dictionaries, arrays and primitives.</summary>
        private class UntypedValueConverter : JsonConverter
        {
            public override bool CanWrite { get { return false; } }

            public override bool CanConvert(Type in_type)
            {
                return in_type == typeof(object);
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader in_reader, Type in_type, object in_existing, JsonSerializer in_serializer)
            {
                return ToPlain(JToken.ReadFrom(in_reader));
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter in_writer, object in_value, JsonSerializer in_serializer)
            {
                throw new NotSupportedException();
            }

            private static object ToPlain(JToken in_token)
            {
                switch (in_token.Type)
                {
                    case JTokenType.Object:
                        Dictionary<string, object> dictionary = new Dictionary<string, object>();
                        foreach (JProperty property in ((JObject)in_token).Properties())
                        {
                            dictionary[property.Name] = ToPlain(property.Value);
                        }
                        return dictionary;
                    case JTokenType.Array:
                        object[] items = in_token.Select(ToPlain).ToArray();
                        Type itemType = items.Length > 0 && items[0] != null ? items[0].GetType() : null;
                        if (itemType == null || items.Any(i => i == null || i.GetType() != itemType))
                        {
                            return items;
                        }
                        Array typed = Array.CreateInstance(itemType, items.Length);
                        Array.Copy(items, typed, items.Length);
                        return typed;
                    case JTokenType.Integer:
                        object number = ((JValue)in_token).Value;
                        if (number is long && (long)number >= int.MinValue && (long)number <= int.MaxValue)
                        {
                            return (int)(long)number;
                        }
                        return number;
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return null;
                    default:
                        return ((JValue)in_token).Value;
                }
            }
        }
    }
}
