/*
 * Turns device-detector connect and disconnect notifications into typed events for one handheld
 * model code and one docking model code. A caller builds a DetectorSubscriber with the two codes,
 * attaches handlers to its four events and hands it to a detector, which then calls the Notify
 * methods. Each call wraps the descriptor in a DeviceUpdatedEventArgs and raises the event that
 * matches its model code. The two codes are fixed at construction and are the only state the
 * methods share.
 */
using Peldador.Gen2.Core;
using System;
using Peldador.Gen2.Detector.Interfaces;
using Peldador.Gen2.Detector.DeviceDescriptors;
using log4net;
using System.Reflection;

namespace PortableMEADetectorTestProject
{
    /// <summary>
    /// Carries the descriptor of the device whose presence changed; it is never null, since the
    /// constructor rejects null and the setter is private.
    /// </summary>
    public class DeviceUpdatedEventArgs : EventArgs
    {
        public DeviceInstanceDescriptor DeviceDescriptor
        {
            get;
            private set;
        }

        public DeviceUpdatedEventArgs(DeviceInstanceDescriptor descriptor)
        {
            if(descriptor == null)
            {
                throw new ArgumentNullException("descriptor", "Device descriptor cannot be null");
            }
            DeviceDescriptor = descriptor;
        }
    }

    public class DetectorSubscriber : IDetectorSubscriber
    {
        public event EventHandler<DeviceUpdatedEventArgs> DeviceFound;
        public event EventHandler<DeviceUpdatedEventArgs> DeviceLost;
        public event EventHandler<DeviceUpdatedEventArgs> DockingFound;
        public event EventHandler<DeviceUpdatedEventArgs> DockingLost;

        private readonly DeviceModelCode m_deviceModelCode;
        private readonly DeviceModelCode m_dockingModelCode;
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DetectorSubscriber(DeviceModelCode deviceModelCode, DeviceModelCode dockingModelCode)
        {
            m_deviceModelCode = deviceModelCode;
            m_dockingModelCode = dockingModelCode;
        }

        public void NotifyConnectedDevice(DeviceInstanceDescriptor deviceDescriptor)
        {
            if (deviceDescriptor == null)
            {
                throw new ArgumentNullException("deviceDescriptor", "Device descriptor cannot be null");
            }
            DeviceModelCode modelCode = deviceDescriptor.ModelCode;
            m_log.Debug($"Device {modelCode} connected");
            DeviceUpdatedEventArgs eventArgs = new DeviceUpdatedEventArgs(deviceDescriptor);

            // The handheld code is tested first, so if both constructor codes are equal only
            // DeviceFound is raised. Example: a subscriber built with (IM1PM, IM1PN) receiving a
            // descriptor coded IM1PN raises DockingFound.
            if (modelCode == m_deviceModelCode)
            {
                DeviceFound?.Invoke(this, eventArgs);
            }
            else if (modelCode == m_dockingModelCode)
            {
                DockingFound?.Invoke(this, eventArgs);
            }
            else
            {
                // An unmatched code throws even when no handlers are attached, and the exception
                // goes back to whoever called this method.
                throw new InvalidOperationException($"Device model code {modelCode} not supported");
            }
        }

        /// <summary>
        /// Uses the same routing and failure rules as NotifyConnectedDevice, raising the Lost
        /// events instead.
        /// </summary>
        public void NotifyDisconnectedDevice(DeviceInstanceDescriptor deviceDescriptor)
        {
            if (deviceDescriptor == null)
            {
                throw new ArgumentNullException("deviceDescriptor", "Device descriptor cannot be null");
            }
            DeviceModelCode modelCode = deviceDescriptor.ModelCode;
            m_log.Debug($"Device {modelCode} disconnected");
            DeviceUpdatedEventArgs eventArgs = new DeviceUpdatedEventArgs(deviceDescriptor);

            if (modelCode == m_deviceModelCode)
            {
                DeviceLost?.Invoke(this, eventArgs);
            }
            else if (modelCode == m_dockingModelCode)
            {
                DockingLost?.Invoke(this, eventArgs);
            }
            else
            {
                throw new InvalidOperationException($"Device model code {modelCode} not supported");
            }
        }
    }
}
