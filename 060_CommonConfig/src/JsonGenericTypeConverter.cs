using System;
using Newtonsoft.Json;

namespace Common.Config
{
    /// <summary>
    /// Reads a value declared as <typeparamref name="TInterface"/> as a <typeparamref name="TImplementation"/>;
    /// writing is left to the serializer.
    /// </summary>
    public class JsonGenericTypeConverter<TInterface, TImplementation> : JsonConverter where TImplementation : TInterface
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(TInterface);

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<TImplementation>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
