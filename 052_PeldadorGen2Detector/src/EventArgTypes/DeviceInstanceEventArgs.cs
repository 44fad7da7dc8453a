namespace Peldador.Gen2.Detector.EventArgTypes
{
    using System;
    using Peldador.Gen2.Detector.DeviceDescriptors;

    /// <summary>
    /// Provides information about detected device.
    /// </summary>
    public class DeviceInstanceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the device descriptor.
        /// </summary>
        public DeviceInstanceDescriptor DeviceDescriptor { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInstanceEventArgs"/> class.
        /// </summary>
        /// <param name="deviceDescriptor"> The device descriptor. </param>
        internal DeviceInstanceEventArgs(DeviceInstanceDescriptor deviceDescriptor)
        {
            // The descriptor is passed through unchecked, so a null descriptor reaches handlers as
            // a null property.
            this.DeviceDescriptor = deviceDescriptor;
        }
    }
}
