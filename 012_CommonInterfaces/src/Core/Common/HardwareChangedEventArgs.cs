using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    /// <summary>Tells what changed in the hardware: the module, and the id, name and serial of the device now in use.</summary>
    public class HardwareChangedEventArgs : EventArgs
    {
        public HardwareChangedEventArgs(ModuleId moduleId, string id, string name, string serial)
        {
            ModuleId = moduleId;
            Id = id;
            Name = name;
            Serial = serial;
        }

        public ModuleId ModuleId { get; }
        public string Id { get; }
        public string Name { get; }
        public string Serial { get; }
    }
}
