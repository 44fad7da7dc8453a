using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.Interfaces;
using System.Globalization;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Identity and versions of a device or docking station; the derived manager reads the raw
    /// version reports from its device.
    /// </summary>
    internal abstract class BaseInfoManager : IDevice
    {
        protected string m_serialNumber;
        protected DeviceModelCode m_modelCode;
        protected HardwareVersion m_hardwareVersion;
        protected CustomizedSoftwareVersion m_firmwareVersion;
        protected BootloaderVersion m_bootloaderVersion;

        public DeviceModelCode ModelCode
        {
            get { return m_modelCode; }
        }

        public string SerialNumber
        {
            get { return m_serialNumber; }
        }

        public HardwareVersion HardwareVersion
        {
            get { return m_hardwareVersion; }
        }

        public CustomizedSoftwareVersion FirmwareVersion
        {
            get { return m_firmwareVersion; }
        }

        public BootloaderVersion BootloaderVersion
        {
            get { return m_bootloaderVersion; }
        }

        /// <summary>
        /// Firmware report, "major.minor,date,customization[,tag]".
        /// </summary>
        protected abstract string GetFirmwareVersion();

        /// <summary>
        /// Bootloader report, "major.minor".
        /// </summary>
        protected abstract string GetBootloaderVersion();

        /// <summary>
        /// Board revision.
        /// </summary>
        protected abstract byte GetHardwareVersion();

        /// <summary>
        /// A missing field is left empty and a missing customization is 0; a customization that is
        /// not a number throws FormatException.
        /// </summary>
        protected void ReadFirmwareVersion()
        {
            string[] parts = GetFirmwareVersion().Split(new[] { ',' }, 4);
            string[] version = parts[0].Trim().Split('.');
            m_firmwareVersion = new CustomizedSoftwareVersion(version[0], version.Length > 1 ? version[1] : string.Empty,
                parts.Length > 2 ? int.Parse(parts[2].Trim(), CultureInfo.InvariantCulture) : 0,
                parts.Length > 1 ? parts[1].Trim() : string.Empty, parts.Length > 3 ? parts[3].Trim() : string.Empty);
        }

        protected void ReadBootloaderVersion()
        {
            string[] version = GetBootloaderVersion().Trim().Split('.');
            m_bootloaderVersion = new BootloaderVersion(version[0], version.Length > 1 ? version[1] : string.Empty);
        }

        /// <summary>
        /// The device reports no BOM, so the version carries none (BOM 1).
        /// </summary>
        protected void ReadHardwareVersion()
        {
            m_hardwareVersion = new HardwareVersion(GetHardwareVersion(), 1);
        }
    }
}
