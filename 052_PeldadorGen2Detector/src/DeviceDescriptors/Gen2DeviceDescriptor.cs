namespace Peldador.Gen2.Detector.DeviceDescriptors
{
    using System;
    using Peldador.Gen2.Core;
    using Peldador.Gen2.Core.Interfaces;

    /// <summary>
    /// Device descriptor class.
    /// </summary>
    public class Gen2DeviceDescriptor : UniqueDeviceInstanceWithAPIDescriptor
    {
        /// <summary>
        /// Gets the Link layer.
        /// </summary>
        internal ILinkLayer LinkLayer { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gen2DeviceDescriptor"/> class.
        /// </summary>
        /// <param name="modelCode">The model code this descriptor refers to.</param>
        /// <param name="isRemote"> <c>true</c> if remote, <c>false</c> if local.</param>
        /// <param name="apiVersion">The APIVersion.</param>
        /// <param name="linkLayer">The link.</param>
        /// <param name="serialNumber">The serial number.</param>
        internal Gen2DeviceDescriptor(DeviceModelCode modelCode, bool isRemote, int apiVersion, ILinkLayer linkLayer, string serialNumber)
            : base(modelCode, isRemote, apiVersion, serialNumber)
        {
            // The base constructors run first, so an empty serial number is rejected before the
            // link is checked.
            if (linkLayer == null)
            {
                throw new ArgumentNullException("linkLayer", "Link cannot be null");
            }

            // The link is kept for the lifetime of the descriptor; agents that own it release it
            // through their cleanup hook after the disconnect event.
            this.LinkLayer = linkLayer;
        }
    }
}
