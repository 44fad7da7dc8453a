using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Cores.Core.Aud
{
    /// <summary>
    /// Which transducer each output of a device has, stored in the device's calibration storage:
    /// per output the id, type, subtype and flags of its transducer (JSON, file and binary form
    /// alike). Reading it creates the transducers through the transducer manager of the program's
    /// audiometry core (registered then if no one has yet).
    /// </summary>
    public class TransducerOutputMap : ITransducerOutputMap
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IDictionary<OutputType, ITransducer> OutputMap { get; private set; } = new Dictionary<OutputType, ITransducer>();

        public byte[] ToBinary() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(
            OutputMap.Select(o => new Entry { Output = o.Key, Id = o.Value.Id, Type = o.Value.Type, SubType = o.Value.SubType, Flags = o.Value.Flags }).ToList()));

        public bool FromBinary(byte[] data)
        {
            var manager = AudCore.Register().TransducerManager;
            List<Entry> entries;
            try
            {
                entries = JsonConvert.DeserializeObject<List<Entry>>(Encoding.UTF8.GetString(data));
            }
            catch (JsonException)
            {
                return false;
            }
            if (entries == null)
                return false;
            OutputMap = entries.ToDictionary(e => e.Output, e => manager.CreateTransducer(e.Id, e.Type, e.SubType, e.Flags));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OutputMap)));
            return true;
        }

        public void Export(string path) => File.WriteAllBytes(path, ToBinary());

        public bool Import(string path) => File.Exists(path) && FromBinary(File.ReadAllBytes(path));

        private class Entry
        {
            public OutputType Output { get; set; }
            public string Id { get; set; }
            public TransducerType Type { get; set; }
            public TransducerSubType SubType { get; set; }
            public TransducerFlags Flags { get; set; }
        }
    }
}
