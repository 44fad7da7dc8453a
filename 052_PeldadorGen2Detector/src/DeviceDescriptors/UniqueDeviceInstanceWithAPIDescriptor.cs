namespace Peldador.Gen2.Detector.DeviceDescriptors
{
    using Peldador.Gen2.Core;

    /// <summary>
    /// Device descriptor case for devices with a unique serial number and API version number.
    /// </summary>
    public class UniqueDeviceInstanceWithAPIDescriptor : UniqueDeviceInstanceDescriptor
    {
        /// <summary>
        /// Gets the API version.
        /// </summary>
        public int APIVersion { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueDeviceInstanceWithAPIDescriptor"/> class.
        /// </summary>
        /// <param name="modelCode">The model code.</param>
        /// <param name="isRemote"> <c>true</c> if remote.</param>
        /// <param name="apiVersion">The API version.</param>
        /// <param name="serialNumber">The serial number.</param>
        internal UniqueDeviceInstanceWithAPIDescriptor(DeviceModelCode modelCode, bool isRemote, int apiVersion, string serialNumber)
            : base(modelCode, isRemote, serialNumber)
        {
            // The API version is not validated; zero or negative values are stored unchanged.
            this.APIVersion = apiVersion;
        }
    }
}
