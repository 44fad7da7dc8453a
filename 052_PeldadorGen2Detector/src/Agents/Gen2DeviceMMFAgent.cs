/*
 * Polls a folder under the machine-wide application data directory for ".txt" files whose names
 * begin with a subclass-set prefix, and treats each one as a simulated device. Each pass compares
 * the files with the devices of this agent's model already held in the inherited list, adding and
 * announcing new ones and announcing, cleaning up and removing vanished ones. Subclasses set the
 * model and prefix fields and build the link and descriptor. Initialize must have set the lock
 * before a device change is handled, since locking on null throws.
 */
namespace Peldador.Gen2.Detector.Agents
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Peldador.Gen2.Core;
    using Peldador.Gen2.Core.Interfaces;
    using Peldador.Gen2.Detector.DeviceDescriptors;
    using Peldador.Gen2.Detector.Interfaces;
    using log4net;

    /// <summary>
    /// Base class for Gen2 detection agents.
    /// </summary>
    internal abstract class Gen2DeviceMMFAgent : BaseAgent, ITimerBasedSnifferAgent
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The folder scanned on every pass; it is fixed at construction and may not exist yet.
        /// </summary>
        private DirectoryInfo m_fwSimulatorDirectory;

        /// <summary>
        /// The device model code
        /// </summary>
        protected DeviceModelCode m_deviceModel;

        /// <summary>
        /// The partial file name of the MMF files required.
        /// </summary>
        protected string m_partialFileName;

        /// <summary>
        /// The endpoint for device connection.
        /// </summary>
        private const string ENDPOINT = "43d0c5d1-52e4-4e32-8dac-6fd32bd6c75b";

        /// <summary>
        /// The first API version number.
        /// </summary>
        private const int FIRST_API_VERSION = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="Gen2DeviceMMFAgent"/> class.
        /// </summary>
        protected Gen2DeviceMMFAgent()
        {
            this.m_fwSimulatorDirectory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Peldador\FirmwareSimulator"));
        }

        /// <summary>
        /// Searches for devices.
        /// </summary>
        public void SearchDevices()
        {
            // When the folder is missing the whole pass is skipped, so devices already tracked
            // raise no disconnect event.
            if (Directory.Exists(this.m_fwSimulatorDirectory.FullName))
            {
                // A snapshot of the devices of this model taken before scanning. Devices added
                // later in this pass are not in it, so the disconnect loop cannot drop them. The
                // cast throws if a descriptor of this model is not a Gen2DeviceDescriptor.
                var connectedDevices = this.m_connectedDevices.FindAll(x => x.ModelCode == this.m_deviceModel).Cast<Gen2DeviceDescriptor>().ToList();

                // The pattern is the prefix, then anything, then ".txt", so the prefix itself is
                // the only part of the name checked here.
                FileInfo[] files = this.m_fwSimulatorDirectory.GetFiles(string.Format("{0}*.txt", this.m_partialFileName));
                foreach (FileInfo file in files)
                {
                    // Determine the serial number and API version of the file
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file.FullName);
                    string[] fileNameTokens = fileNameWithoutExtension.Split(new[] { '_' });

                    string serialNumber;
                    int apiVersion;
                    // Names are split on underscores. "P_SN01" gives serial SN01 with API version
                    // 1, "P_SN01_3" gives serial SN01 with version 3, and "P_SN01_x" or "P_a_b_c"
                    // is logged and skipped.
                    switch (fileNameTokens.Length)
                    {
                        case 2:
                            serialNumber = fileNameTokens[1];
                            apiVersion = FIRST_API_VERSION;
                            break;
                        case 3:
                            serialNumber = fileNameTokens[1];
                            try
                            {
                                apiVersion = int.Parse(fileNameTokens[2], CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                m_log.Warn(string.Format("Unable to retrieve the API version from the file named '{0}'", fileNameWithoutExtension), ex);
                                // Inside a switch, continue moves on to the next file of the
                                // foreach loop.
                                continue;
                            }

                            break;
                        default:
                            m_log.Warn(string.Format("File named '{0}' does not match the expected format for the device simulator detection", fileNameWithoutExtension));
                            continue;
                    }

                    // A new device was detected
                    if (connectedDevices.FindAll(x => x.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase)).Count == 0)
                    {
                        // The shared lock keeps the list change and the connect event together.
                        // Handlers run while the lock is held.
                        lock (this.m_detectorLock)
                        {
                            m_log.Info(string.Format("Device {0} with serial number {1} and API version {2} connected", this.m_deviceModel.ToDescription(), serialNumber, apiVersion));
                            // The link is opened as a non-master process, using the file name and
                            // the mutex name built from it.
                            ILinkLayer mmfLink = this.GetMMFLink(fileNameWithoutExtension, GetMutexId(fileNameWithoutExtension), false);
                            Gen2DeviceDescriptor deviceDescriptor = this.GetDeviceDescriptor(mmfLink, serialNumber, apiVersion);
                            this.m_connectedDevices.Add(deviceDescriptor);
                            this.NotifyConnectedDevice(deviceDescriptor);
                        }
                    }
                }

                // Find all the disconnected devices
                foreach (Gen2DeviceDescriptor connectedDevice in connectedDevices)
                {
                    var deviceFound = false;
                    for (var idx = 0; idx < files.Length; idx++)
                    {
                        // The file names are parsed again here with only the token count checked.
                        // A file skipped above for a bad version number still counts as present,
                        // so its serial stays tracked.
                        string[] fileNameTokens = Path.GetFileNameWithoutExtension(files[idx].FullName).Split(new[] { '_' });
                        string serialNumber;

                        switch (fileNameTokens.Length)
                        {
                            case 2:
                            case 3:
                                serialNumber = fileNameTokens[1];
                                if (connectedDevice.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase))
                                {
                                    deviceFound = true;
                                    // This break leaves only the switch, so the loop goes on
                                    // through the remaining files with deviceFound already true.
                                    break;
                                }

                                break;
                        }
                    }

                    if (!deviceFound)
                    {
                        // Listeners are told first, then the subclass releases the device's
                        // resources, and only then is the descriptor removed from the list.
                        lock (this.m_detectorLock)
                        {
                            m_log.Info(string.Format("Device {0} with serial number {1} and API version {2} disconnected", this.m_deviceModel.ToDescription(), connectedDevice.SerialNumber, connectedDevice.APIVersion));
                            this.NotifyDisconnectedDevice(connectedDevice);

                            this.CleanupResources(connectedDevice);

                            foreach (DeviceInstanceDescriptor device in this.m_connectedDevices)
                            {
                                // Every tracked descriptor is cast here, not only those of this
                                // model.
                                if (((Gen2DeviceDescriptor)device).SerialNumber.Equals(connectedDevice.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                {
                                    this.m_connectedDevices.Remove(device);
                                    // Leaving the loop straight after Remove means the enumerator
                                    // is never advanced over the changed list.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the MMF link.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="mutexId">The mutex identifier.</param>
        /// <param name="isMasterProcess">If set to <c>true</c> [is master process].</param>
        /// <returns>The MMF link.</returns>
        protected abstract ILinkLayer GetMMFLink(string fileName, string mutexId, bool isMasterProcess);

        /// <summary>
        /// Gets the device descriptor.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="apiVersion">The API version.</param>
        /// <returns>The device descriptor.</returns>
        protected abstract Gen2DeviceDescriptor GetDeviceDescriptor(ILinkLayer link, string serialNumber, int apiVersion);

        /// <summary>
        /// Cleans the up resources.
        /// </summary>
        /// <param name="gen2DeviceDescriptor">The Gen2 device descriptor.</param>
        protected virtual void CleanupResources(Gen2DeviceDescriptor gen2DeviceDescriptor)
        {
        }

        /// <summary>
        /// Gets the mutex identifier.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>The mutex identifier.</returns>
        protected string GetMutexId(string fileName)
        {
            // The prefix puts the mutex in the Windows global namespace, so it is visible across
            // sessions, and the doubled braces put literal braces around the endpoint. For
            // example, "P_SN01" becomes "Global\P_SN01_{" followed by the endpoint and "}".
            return string.Format(CultureInfo.InvariantCulture, @"Global\{0}_{{{1}}}", fileName, ENDPOINT);
        }
    }
}
