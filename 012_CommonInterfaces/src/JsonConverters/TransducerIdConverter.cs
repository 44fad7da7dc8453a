using System;
using Common.Interfaces.Core.Aud;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Writes a transducer as its id and reads it back through the transducer manager of the
    /// registered audiometer core (null when there is none or it does not know the id).
    /// </summary>
    public class TransducerIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(ITransducer).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var id = reader.Value as string;
            return id == null ? null : SeldavexServiceProvider.ResolveOrDefault<IAudCore>()?.TransducerManager?.FindTransducer(id);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((ITransducer)value).Id);
        }
    }
}
