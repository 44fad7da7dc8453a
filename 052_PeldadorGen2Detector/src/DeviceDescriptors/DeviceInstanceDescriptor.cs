namespace Peldador.Gen2.Detector.DeviceDescriptors
{
    using System;
    using Peldador.Gen2.Core;

    /// <summary>
    /// Device descriptor base class.
    /// </summary>
    public abstract class DeviceInstanceDescriptor
    {
        /// <summary>
        /// Gets the device model code.
        /// </summary>
        public DeviceModelCode ModelCode { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is a remote device.
        /// </summary>
        public bool IsRemote { get; private set; }

        /// <summary>
        /// Guid that identifies the device instance.
        /// </summary>
        public Guid Instance { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInstanceDescriptor"/> class.
        /// </summary>
        /// <param name="modelCode">
        /// The model code.
        /// </param>
        /// <param name="isRemote">
        /// <c>true</c> if remote, <c>false</c> if local.
        /// </param>
        protected DeviceInstanceDescriptor(DeviceModelCode modelCode, bool isRemote)
        {
            // All three values are fixed at construction; subclasses add their own checks before
            // storing further fields.
            this.ModelCode = modelCode;
            this.IsRemote = isRemote;
            // A fresh Guid per construction means two descriptors for the same physical device
            // never share an Instance, so reconnecting yields a new identity.
            this.Instance = Guid.NewGuid();
        }
    }
}
