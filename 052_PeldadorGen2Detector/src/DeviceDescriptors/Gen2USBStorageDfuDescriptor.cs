namespace Peldador.Gen2.Detector.DeviceDescriptors
{
    using System;
    using Peldador.Gen2.Core;

    /// <summary>
    /// Device descriptor class.
    /// </summary>
    public class Gen2USBStorageDfuDescriptor : Gen2DfuDescriptor
    {
        /// <summary>
        /// Gets a value indicating the USB port ID where the device is connected to.
        /// </summary>
        internal string USBPortId { get; private set; }

        /// <summary>
        /// Gets a value indicating the path where the device is mounted.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gen2USBStorageDfuDescriptor"/> class.
        /// </summary>
        /// <param name="modelCode"> Model code this descriptor refers to.</param>
        /// <param name="isRemote"> <c>true</c> if remote, <c>false</c> if local.</param>
        /// <param name="serialNumber">The serial number of the device.</param>
        /// <param name="dfuVersion">The DFU version.</param>
        /// <param name="fwVersion">The firmware version.</param>
        /// <param name="usbPortId">The USB port identifier.</param>
        /// <param name="path">The device path.</param>
        internal Gen2USBStorageDfuDescriptor(DeviceModelCode modelCode, bool isRemote, string serialNumber, string dfuVersion, string fwVersion, string usbPortId, string path)
            : base(modelCode, isRemote, serialNumber, dfuVersion, fwVersion)
        {
            // The port id and mount path must both be non-empty; the serial number and version
            // strings are validated earlier by the base constructors.
            if (string.IsNullOrEmpty(usbPortId))
            {
                throw new ArgumentException("USB port id cannot be null or empty", "usbPortId");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path cannot be null or empty", "path");
            }

            // The port id is internal, so only code in this assembly can read it, while the mount
            // path is public.
            this.USBPortId = usbPortId;
            this.Path = path;
        }
    }
}
