using System;
using System.Linq;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Writes a device as its id and reads it back from the devices of the registered hardware
    /// manager (null when there is none or the device is not there).
    /// </summary>
    public class HardwareConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IHardware).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var id = reader.Value as string;
            return id == null ? null : SeldavexServiceProvider.ResolveOrDefault<IHardwareManager>()?.AvailableDevices?.FirstOrDefault(h => h.Id == id);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((IHardware)value).Id);
        }
    }
}
