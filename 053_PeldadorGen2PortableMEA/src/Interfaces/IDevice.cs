using Peldador.Gen2.Core;

namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// The PortableMEA device with serial number, firmware and bootloader versions
    /// </summary>
    public interface IDevice {
        /// <summary>
        /// Gets the model code.
        /// </summary>
        /// <value>
        /// The model code.
        /// </value>
        DeviceModelCode ModelCode { get; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the hardware version.
        /// </summary>
        /// <value>
        /// The hardware version.
        /// </value>
        HardwareVersion HardwareVersion { get; }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        CustomizedSoftwareVersion FirmwareVersion { get; }

        /// <summary>
        /// Gets the bootloader version.
        /// </summary>
        /// <value>
        /// The bootloader version.
        /// </value>
        BootloaderVersion BootloaderVersion { get; }
    }
}
