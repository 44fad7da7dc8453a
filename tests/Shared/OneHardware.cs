using System.Collections.Generic;
using Common.Interfaces.Hardware;
using Hardware.ONEHardware;

namespace Tests.Shared
{
    /// <summary>A ONE plugged into the device stand-in under the id, as the hardware manager lists it.</summary>
    internal class OneHardware : IHardware
    {
        public OneHardware(string id)
        {
            Id = id;
            Device = new ONE(this);
        }

        public string Id { get; }
        public string HardwareId => Id;
        public IList<string> HardwareIds => null;
        public IDictionary<string, string> Options { get; } = new Dictionary<string, string>();
        public IHardwareDevice Device { get; }
        public string Name => "ONE";
    }
}
