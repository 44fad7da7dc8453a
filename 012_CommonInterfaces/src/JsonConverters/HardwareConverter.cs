using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Writes a device as its id and reads it back from the devices of the registered hardware
    /// manager; a device that is not there (unplugged) is read as its id alone, so that it is kept
    /// and found by its id when it is back.
    /// </summary>
    public class HardwareConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IHardware).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var id = reader.Value as string;
            return id == null ? null : SeldavexServiceProvider.ResolveOrDefault<IHardwareManager>()?.AvailableDevices?.FirstOrDefault(h => h.Id == id) ?? new AbsentHardware(id);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((IHardware)value).Id);
        }

        /// <summary>A device that is not there: its id, and no device object.</summary>
        private class AbsentHardware : IHardware
        {
            public AbsentHardware(string id)
            {
                Id = id;
            }

            public string Id { get; }

            public string HardwareId => Id;

            public IList<string> HardwareIds => null;

            public IDictionary<string, string> Options { get; } = new Dictionary<string, string>();

            public IHardwareDevice Device => null;

            public string Name => Id;
        }
    }
}
