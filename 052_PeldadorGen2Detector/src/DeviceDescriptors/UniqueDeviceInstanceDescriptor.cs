namespace Peldador.Gen2.Detector.DeviceDescriptors
{
    using System;
    using Peldador.Gen2.Core;

    /// <summary>
    /// Device descriptor case for devices with a unique serial number.
    /// </summary>
    public class UniqueDeviceInstanceDescriptor : DeviceInstanceDescriptor
    {
        /// <summary>
        /// Gets the serial number.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueDeviceInstanceDescriptor"/> class.
        /// </summary>
        /// <param name="modelCode">The model code.</param>
        /// <param name="isRemote"> <c>true</c> if remote.</param>
        /// <param name="serialNumber">The serial number.</param>
        internal UniqueDeviceInstanceDescriptor(DeviceModelCode modelCode, bool isRemote, string serialNumber)
            : base(modelCode, isRemote)
        {
            // Agents match devices by this serial number case-insensitively, so it must be
            // present; null and empty are both rejected.
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentException("Device serial number cannot be null or empty", "serialNumber");
            }

            this.SerialNumber = serialNumber;
        }
    }
}
