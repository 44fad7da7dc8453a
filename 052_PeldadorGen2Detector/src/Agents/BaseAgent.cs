namespace Peldador.Gen2.Detector.Agents
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Peldador.Gen2.Detector.DeviceDescriptors;
    using Peldador.Gen2.Detector.EventArgTypes;
    using Peldador.Gen2.Detector.Interfaces;

    /// <summary>
    /// Base class for detection agents.
    /// </summary>
    internal abstract class BaseAgent : ISnifferAgent
    {
        /// <summary>
        /// The detector lock.
        /// </summary>
        protected object m_detectorLock;

        /// <summary>
        /// The connected devices.
        /// </summary>
        protected List<DeviceInstanceDescriptor> m_connectedDevices;

        /// <summary>
        /// Handles detected connected device events.
        /// </summary>
        public event EventHandler<DeviceInstanceEventArgs> DeviceConnected;

        /// <summary>
        /// Handles detected disconnected device events.
        /// </summary>
        public event EventHandler<DeviceInstanceEventArgs> DeviceDisconnected;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseAgent"/> class.
        /// </summary>
        protected BaseAgent()
        {
            // The list is shared with subclasses, which add and remove entries only while holding
            // the detector lock.
            this.m_connectedDevices = new List<DeviceInstanceDescriptor>();
        }

        /// <summary>
        /// Initializes the specified detector lock.
        /// </summary>
        /// <param name="detectorLock">The detector lock.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="detectorLock"/> is <c>null</c>.</exception>
        public void Initialize(object detectorLock)
        {
            // Initialize must be called before any detection, because subclasses lock on this
            // object and a null lock would throw there.
            if (detectorLock == null)
            {
                throw new ArgumentNullException("detectorLock", "Detector lock cannot be null");
            }

            this.m_detectorLock = detectorLock;
        }

        /// <summary>
        /// Retrieves the connected devices.
        /// </summary>
        /// <returns>An enumeration containing connected device descriptors. </returns>
        public ReadOnlyCollection<DeviceInstanceDescriptor> RetrieveConnectedDevices()
        {
            // The wrapper reflects later changes to the list rather than a snapshot, and reading
            // it takes no lock.
            return new ReadOnlyCollection<DeviceInstanceDescriptor>(this.m_connectedDevices);
        }

        /// <summary>
        /// Notifies a connected device.
        /// </summary>
        /// <param name="deviceDescriptor">The device descriptor.</param>
        protected void NotifyConnectedDevice(DeviceInstanceDescriptor deviceDescriptor)
        {
            // Handlers run synchronously on the caller's thread, inside whatever lock the caller
            // holds.
            this.DeviceConnected?.Invoke(this, new DeviceInstanceEventArgs(deviceDescriptor));
        }

        /// <summary>
        /// Notifies a disconnected device.
        /// </summary>
        /// <param name="deviceDescriptor">The device descriptor.</param>
        protected void NotifyDisconnectedDevice(DeviceInstanceDescriptor deviceDescriptor)
        {
            this.DeviceDisconnected?.Invoke(this, new DeviceInstanceEventArgs(deviceDescriptor));
        }
    }
}
