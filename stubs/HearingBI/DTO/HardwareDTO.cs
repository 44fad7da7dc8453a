// Stand-in for the HearingBI hardware data types (see HBIControl.cs).
using System;
using System.Collections.Generic;

namespace HearingBI.DTO
{
    /// <summary>A device and its calibration as reported to the server.</summary>
    public class HardwareDTO
    {
        public string ModuleId;
        public string Id;
        public string Name;
        public string Serial;
        public DateTime? CalibrationTime;
        public List<string> Transducers;
    }

    /// <summary>The payload of a Hardware packet: the serialized device data.</summary>
    public class HardwarePacketDTO : BinaryPacketHeader
    {
        public byte[] HardwareDTO;
    }
}
