/*
 * Lets stored values keep reading after enum members are renamed. The constructor fills a
 * case-insensitive table of old name to new value. Reading tries JSON null, then a number, then
 * that table, then the member names, and throws on anything else.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Reads an enum by name or number and maps renamed members: the constructor takes pairs of
    /// old name and new value. Writes the name.
    /// </summary>
    public class JsonEnumCompatibilityConverter<T> : JsonConverter where T : struct, Enum
    {
        readonly Dictionary<string, T> m_renames = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        public JsonEnumCompatibilityConverter(object[] renames)
        {
            // Reads the array two at a time as name, value; a trailing unpaired name is ignored
            // and a repeated name keeps its last value.
            for (int i = 0; i + 1 < renames.Length; i += 2)
                m_renames[(string)renames[i]] = (T)renames[i + 1];
        }

        public JsonEnumCompatibilityConverter(string oldName, T newValue)
            : this(new object[] { oldName, newValue })
        {
        }

        public override bool CanConvert(Type objectType) => objectType == typeof(T) || Nullable.GetUnderlyingType(objectType) == typeof(T);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            // A null becomes the enum's default for a plain T and null for T?.
            if (token.Type == JTokenType.Null)
                return objectType == typeof(T) ? default(T) : (object)null;
            if (token.Type == JTokenType.Integer)
                return (T)Enum.ToObject(typeof(T), token.ToObject<long>());
            string name = token.ToObject<string>();
            // Renames are tried before the current names, so an old name that is also a current
            // member reads as its rename; e.g. with ("Old", T.New), "old" reads as T.New.
            if (m_renames.TryGetValue(name, out T renamed))
                return renamed;
            if (Enum.TryParse(name, true, out T value))
                return value;
            throw new JsonSerializationException($"Unknown value '{name}' for {typeof(T).Name}");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes the member name; a value with no member is written as its number in text,
            // which Enum.TryParse above reads back.
            writer.WriteValue(value.ToString());
        }
    }
}
