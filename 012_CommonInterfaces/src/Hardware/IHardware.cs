using System.Collections.Generic;

namespace Common.Interfaces.Hardware
{
    /// <summary>A connected device with its identification and options.</summary>
    public interface IHardware
    {
        /// <summary>Id of the device in the hardware list (e.g. the name given on the command line)</summary>
        string Id { get; }

        /// <summary>Id of the device</summary>
        string HardwareId { get; }

        /// <summary>All ids the device answers to; null when it has only <see cref="HardwareId"/></summary>
        IList<string> HardwareIds { get; }

        /// <summary>Options of the device by name</summary>
        IDictionary<string, string> Options { get; }

        /// <summary>The device object</summary>
        IHardwareDevice Device { get; }

        /// <summary>Name of the device</summary>
        string Name { get; }
    }
}
