/*
 * Is used only for a declared type listed exactly, not for its subtypes; it fills an object of the
 * paired concrete type from the JSON object.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Reads a value declared as an interface (or base) type into the concrete type given for it.
    /// Writing is left to the serializer.
    /// </summary>
    public class JsonTypeConverter : JsonConverter
    {
        private readonly (Type declared, Type concrete)[] m_types;

        public JsonTypeConverter(params (Type declared, Type concrete)[] types)
        {
            m_types = types;
        }

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => m_types.Any(t => t.declared == objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // The first pair for the type wins; CanConvert ensures that one exists.
            var concrete = m_types.First(t => t.declared == objectType).concrete;
            // An existing value of the concrete type is filled in place; otherwise the concrete
            // type needs a parameterless constructor.
            var target = existingValue != null && concrete.IsInstanceOfType(existingValue) ? existingValue : Activator.CreateInstance(concrete);
            // JObject.Load throws unless the token is a JSON object.
            serializer.Populate(JObject.Load(reader).CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
