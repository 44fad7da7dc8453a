using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.HardwareManager
{
    /// <summary>
    /// The devices the program knows and the ones chosen for each module (the hardware settings'
    /// defaults, else any known device when automatic assignment is on). The tree holds no device
    /// discovery (the drivers' enumeration), so no device is found: "no device connected".
    /// </summary>
    public class HardwareManager : IHardwareManager
    {
        private readonly IConfiguration m_configuration;
        private readonly List<IHardware> m_availableDevices = new List<IHardware>();

        public HardwareManager(IConfiguration configuration)
        {
            m_configuration = configuration;
        }

        /// <summary>The devices found.</summary>
        public IList<IHardware> AvailableDevices => m_availableDevices;

        private HardwareSettings Settings => m_configuration.SettingsManager?.GetSetting<HardwareSettings>();

        /// <summary>The devices in use: those found, which the settings may name.</summary>
        public IList<IHardware> SelectedDevices => m_availableDevices;

        public IHardware GetActiveHardware() => GetHardware(ModuleId.Aud, true);

        public IHardware GetHardware(ModuleId moduleId, bool anyIfNone)
        {
            var settings = Settings;
            var hardware = settings?.GetDefaultHardware(moduleId.HardwareNeeded());
            if (hardware != null && m_availableDevices.Contains(hardware))
                return hardware;
            return anyIfNone && (settings?.AutoAssignHardware ?? true) ? m_availableDevices.FirstOrDefault() : null;
        }

        /// <summary>True when the CD drive of the settings holds a disc.</summary>
        public bool IsCdRomAvailable
        {
            get
            {
                var name = Settings?.CdDriveName;
                return !string.IsNullOrEmpty(name) && DriveInfo.GetDrives().Any(d => d.DriveType == DriveType.CDRom && d.Name.StartsWith(name) && d.IsReady);
            }
        }
    }
}
