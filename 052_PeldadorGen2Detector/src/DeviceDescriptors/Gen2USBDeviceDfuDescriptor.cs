namespace Peldador.Gen2.Detector.DeviceDescriptors
{
    using Peldador.Gen2.Core;
    using Peldador.Gen2.Core.Interfaces;

    /// <summary>
    /// DFU descriptor class for USB-CDC devices.
    /// </summary>
    public class Gen2USBDeviceDfuDescriptor : Gen2DfuDescriptor
    {
        /// <summary>
        /// Gets a value indicating the hardware revision of the device.
        /// </summary>
        public int HwRevision { get; private set; }

        /// <summary>
        /// Gets a value indicating the COM port where the device is connected to.
        /// </summary>
        public ushort COMPort { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gen2USBDeviceDfuDescriptor"/> class.
        /// </summary>
        /// <param name="modelCode"> Model code this descriptor refers to.</param>
        /// <param name="isRemote"> <c>true</c> if remote, <c>false</c> if local.</param>
        /// <param name="serialNumber">The serial number of the device.</param>
        /// <param name="dfuVersion">The DFU version.</param>
        /// <param name="fwVersion">The firmware version.</param>
        /// <param name="hwRevision">The hardware revision.</param>
        /// <param name="comPort">The COM port.</param>
        internal Gen2USBDeviceDfuDescriptor(DeviceModelCode modelCode, bool isRemote, string serialNumber, string dfuVersion, string fwVersion, int hwRevision, ushort comPort)
            : base(modelCode, isRemote, serialNumber, dfuVersion, fwVersion)
        {
            // Neither value is range-checked here; a COM port of zero or any hardware revision is
            // stored as given.
            this.HwRevision = hwRevision;
            this.COMPort = comPort;
        }
    }
}
