namespace Peldador.Gen2.Detector.Agents
{
    using System;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using Peldador.Gen2.Core;
    using Peldador.Gen2.Detector.DeviceDescriptors;
    using Peldador.Gen2.Detector.Interfaces;
    using log4net;

    /// <summary>
    /// Base class for USB-CDC Gen2 detection agents.
    /// This class implements the IUSBSnifferAgent interface.
    /// </summary>
    internal abstract class Gen2DeviceUSBAgent : BaseAgent, IUSBSnifferAgent
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The device model code this agent refers to.
        /// </summary>
        private DeviceModelCode m_deviceModel;

        /// <summary>
        /// The device detection strategy.
        /// Used to determine how we retrieve the device information for mounted devices.
        /// </summary>
        private IUSBDeviceDetectionStrategy m_deviceDetectionStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="Gen2DeviceUSBAgent"/> class.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="deviceDetectionStrategy">The device detection strategy.</param>
        protected Gen2DeviceUSBAgent(DeviceModelCode deviceModel, IUSBDeviceDetectionStrategy deviceDetectionStrategy)
        {
            // An undefined model is rejected because its description is used as the substring
            // filter on device identifiers.
            if (deviceModel == DeviceModelCode.None)
            {
                throw new ArgumentException("Invalid device model: " + deviceModel.ToDescription(), "deviceModel");
            }

            if (deviceDetectionStrategy == null)
            {
                throw new ArgumentNullException("deviceDetectionStrategy", "Device detection strategy cannot be null");
            }

            this.m_deviceModel = deviceModel;
            this.m_deviceDetectionStrategy = deviceDetectionStrategy;
        }

        /// <summary>
        /// Processes the connected device.
        /// </summary>
        /// <param name="obj">The <see cref="ManagementBaseObject"/> containing the connected device information.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="obj"/> is <c>null</c>.</exception>
        public void ProcessConnectedDevice(ManagementBaseObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj", "ManagementBaseObject cannot be null");
            }

            // The argument check throws, but a missing Dependent property fails here outside the
            // try block and is not logged.
            string dependent = obj["Dependent"].ToString();

            try
            {
                // A device must match both the model description and one of the VID_PID strings,
                // each by case-insensitive substring.
                if (dependent.IndexOf(this.m_deviceModel.ToDescription(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    foreach (string vidPid in this.m_deviceDetectionStrategy.VidPid)
                    {
                        // Check if this VID_PID match the one we're expecting
                        if (dependent.IndexOf(vidPid, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            lock (this.m_detectorLock)
                            {
                                // The descriptor is created before the duplicate check, so a
                                // duplicate is still parsed and then discarded with a warning.
                                UniqueDeviceInstanceDescriptor deviceDescriptor = this.m_deviceDetectionStrategy.CreateDeviceDescriptor(dependent);

                                // The cast assumes every connected entry has a serial number; a
                                // non-unique descriptor in the list would throw and be logged
                                // below.
                                if (this.m_connectedDevices.Cast<UniqueDeviceInstanceDescriptor>().ToList().FindAll(x => x.SerialNumber.Equals(deviceDescriptor.SerialNumber, StringComparison.OrdinalIgnoreCase)).Count != 0)
                                {
                                    m_log.Warn("Device with serial number " + deviceDescriptor.SerialNumber + " seems already connected");
                                }
                                else
                                {
                                    this.m_connectedDevices.Add(deviceDescriptor);

                                    this.NotifyConnectedDevice(deviceDescriptor);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Error("Exception while scanning for " + this.m_deviceModel.ToDescription() + ":", ex);
            }
        }

        /// <summary>
        /// Processes the disconnected device.
        /// </summary>
        /// <param name="obj">The <see cref="ManagementBaseObject"/> containing the disconnected device information.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="obj"/> is <c>null</c>.</exception>
        public void ProcessDisconnectedDevice(ManagementBaseObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj", "ManagementBaseObject cannot be null");
            }

            string dependent = obj["Dependent"].ToString();

            try
            {
                if (dependent.IndexOf(this.m_deviceModel.ToDescription(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    foreach (string vidPid in this.m_deviceDetectionStrategy.VidPid)
                    {
                        // Check if this VID_PID match the one we're expecting
                        if (dependent.IndexOf(vidPid, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // If the identifier contains more than one listed VID_PID, the block
                            // runs once per match, and the second pass finds no device and logs a
                            // consistency error.
                            lock (this.m_detectorLock)
                            {
                                // Get the serial number
                                string serialNumber = this.m_deviceDetectionStrategy.GetDeviceSerialNumber(dependent);

                                m_log.Info("Device " + this.m_deviceModel.ToDescription() + " with serial number " + serialNumber + " disconnected");

                                // Find the device
                                var deviceToDisconnect = this.m_connectedDevices.Cast<UniqueDeviceInstanceDescriptor>().ToList().FindAll(x => x.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase));
                                // Exactly one match is required; zero or several throw, which the
                                // catch below only logs, leaving the list unchanged.
                                if (deviceToDisconnect.Count != 1)
                                {
                                    throw new InvalidOperationException(string.Format("Consistency error: found {0} devices connected with the serial number {1}", deviceToDisconnect.Count, serialNumber));
                                }

                                // Subscribers hear of the disconnect before cleanup, while the
                                // device is still in the connected list.
                                this.NotifyDisconnectedDevice(deviceToDisconnect[0]);

                                this.CleanupResources(deviceToDisconnect[0]);

                                this.m_connectedDevices.Remove(deviceToDisconnect[0]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Error("Exception while scanning for " + this.m_deviceModel.ToDescription() + ":", ex);
            }
        }

        /// <summary>
        /// Cleans up the resources.
        /// </summary>
        /// <param name="deviceDescriptor">The device descriptor.</param>
        protected virtual void CleanupResources(UniqueDeviceInstanceDescriptor deviceDescriptor)
        {
        }
    }
}
