// Stand-in for the HearingBI hardware cache (see HBIControl.cs): it keeps the device data a program
// reports until they are taken as packets.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using HearingBI.DTO;
using Newtonsoft.Json;

namespace HearingBI
{
    public static class HBIHardwareData
    {
        private static readonly List<HardwareDTO> s_cache = new List<HardwareDTO>();

        public static HardwareDTO MakeHardwareDTO(ModuleId moduleId, string id, string name, string serial, System.DateTime? calibrationTime) =>
            new HardwareDTO { ModuleId = moduleId.ToString(), Id = id, Name = name, Serial = serial, CalibrationTime = calibrationTime };

        public static HardwareDTO MakeHardwareDTO(ModuleId moduleId, IHardware hardware, IEnumerable<ITransducer> transducers)
        {
            var dto = MakeHardwareDTO(moduleId, hardware);
            dto.Transducers = transducers?.Select(t => t?.ToString()).ToList();
            return dto;
        }

        public static HardwareDTO MakeHardwareDTO(ModuleId moduleId, IHardware hardware, IRemHitCalibration calibration) => MakeHardwareDTO(moduleId, hardware);

        private static HardwareDTO MakeHardwareDTO(ModuleId moduleId, IHardware hardware) =>
            MakeHardwareDTO(moduleId, hardware?.HardwareId, hardware?.Name, hardware?.Device?.LongSerial, null);

        /// <summary>Keeps the data; a device already kept is replaced only when <paramref name="force"/> is set.</summary>
        public static void CacheHardwareDTO(HardwareDTO dto, bool force)
        {
            lock (s_cache)
            {
                var index = s_cache.FindIndex(d => d.ModuleId == dto.ModuleId && d.Id == dto.Id && d.Serial == dto.Serial);
                if (index < 0)
                    s_cache.Add(dto);
                else if (force)
                    s_cache[index] = dto;
            }
        }

        /// <summary>The kept device data as Hardware packets (taking them out of the cache); null when none.</summary>
        public static IList<BinaryPacket> CreateDataPackets()
        {
            lock (s_cache)
            {
                if (s_cache.Count == 0)
                    return null;
                var packets = s_cache.Select(d => new BinaryPacket { DataType = DataTypes.Hardware, Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(d)) }).ToList();
                s_cache.Clear();
                return packets;
            }
        }
    }
}
