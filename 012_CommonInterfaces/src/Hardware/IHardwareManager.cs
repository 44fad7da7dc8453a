using System.Collections.Generic;

namespace Common.Interfaces.Hardware
{
    /// <summary>Finds the devices and holds the ones chosen for use.</summary>
    public interface IHardwareManager
    {
        /// <summary>The devices found</summary>
        IList<IHardware> AvailableDevices { get; }

        /// <summary>The devices chosen for use</summary>
        IList<IHardware> SelectedDevices { get; }

        /// <summary>The device in use now</summary>
        IHardware GetActiveHardware();

        /// <summary>The device chosen for <paramref name="moduleId"/>; with <paramref name="anyIfNone"/> another device when none is</summary>
        IHardware GetHardware(Enums.ModuleId moduleId, bool anyIfNone);

        bool IsCdRomAvailable { get; }
    }
}
