namespace Peldador.Gen2.Detector.DeviceDescriptors
{
    using System;
    using Peldador.Gen2.Core;
    using Peldador.Gen2.Core.Interfaces;

    /// <summary>
    /// DFU descriptor class.
    /// </summary>
    public abstract class Gen2DfuDescriptor : UniqueDeviceInstanceDescriptor
    {
        /// <summary>
        /// Gets a value indicating the DFU version.
        /// </summary>
        public string DFUVersion { get; private set; }

        /// <summary>
        /// Gets a value indicating the firmware version.
        /// </summary>
        public string FwVersion { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gen2DfuDescriptor"/> class.
        /// </summary>
        /// <param name="modelCode"> Model code this descriptor refers to.</param>
        /// <param name="isRemote"> <c>true</c> if remote, <c>false</c> if local.</param>
        /// <param name="serialNumber">The serial number of the device.</param>
        /// <param name="dfuVersion">The DFU version.</param>
        /// <param name="fwVersion">The firmware version.</param>
        protected Gen2DfuDescriptor(DeviceModelCode modelCode, bool isRemote, string serialNumber, string dfuVersion, string fwVersion)
            : base(modelCode, isRemote, serialNumber)
        {
            // Both version strings are required; an empty string is rejected the same as null, and
            // the serial number has already been validated by the base constructor.
            if (string.IsNullOrEmpty(dfuVersion))
            {
                throw new ArgumentException("DFU version cannot be null or empty", "dfuVersion");
            }

            if (string.IsNullOrEmpty(fwVersion))
            {
                throw new ArgumentException("Firmware version cannot be null or empty", "fwVersion");
            }

            // The versions are stored as given, without parsing, so any non-empty text is
            // accepted.
            this.DFUVersion = dfuVersion;
            this.FwVersion = fwVersion;
        }
    }
}
