using WelvoVex;
using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using log4net;
using System;
using System.Reflection;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Provides methods and information for managing the docking info of a portable MEA device.
    /// </summary>
    internal class DockingInfoManager : BaseInfoManager, IDockingInfo
    {
        #region Member Variables

        /// <summary>
        /// Logs messages
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Portable MEA device manager instance
        /// </summary>
        private IPortableMEADeviceManager m_deviceManager;

        #endregion

        #region Construction and destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingInfoManager" /> class.
        /// </summary>
        /// <param name="deviceManager">Portable MEA device manager instance.</param>
        /// <exception cref="System.ArgumentNullException">deviceManager cannot be null</exception>
        public DockingInfoManager(IPortableMEADeviceManager deviceManager)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager), $"{nameof(deviceManager)} cannot be null");
            }
            m_deviceManager = deviceManager;
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc />
        protected override string GetFirmwareVersion()
        {
            string version = string.Empty;
            ERROR_MSG em = m_deviceManager.USB_GetTimpaniDockingFirmwareRevisionAndDate(ref version);
            if (em != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException("USB_GetTimpaniDockingFirmwareRevisionAndDate", em);
            }
            return version;
        }

        /// <inheritdoc />
        protected override string GetBootloaderVersion()
        {
            string version = string.Empty;
            ERROR_MSG error = m_deviceManager.USB_GetTimpaniDockingBootloaderRevsion(out version);
            if (error != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException("USB_GetTimpaniDockingBootloaderRevsion", error);
            }
            return version;
        }

        /// <inheritdoc />
        protected override byte GetHardwareVersion()
        {
            byte revision = 0;
            // Sentinel filled in by the call; only the revision byte is returned and the board
            // model is discarded.
            BOARDMODEL boardModel = unchecked((BOARDMODEL)(-1));
            ERROR_MSG error = m_deviceManager.USB_GetTimpaniDockingHardwareRevision(ref boardModel, ref revision);
            if (error != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException("USB_GetTimpaniDockingHardwareRevision", error);
            }

            return revision;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads all relevant docking station info from the device.
        /// </summary>
        /// <param name="modelCode">Docking station model code.</param>
        /// <param name="serialNumber">Docking station serial number.</param>
        /// <exception cref="System.ArgumentException">serialNumber cannot be null or empty</exception>
        /// <exception cref="System.ArgumentException">modelCode cannot be None</exception>
        internal void Initialize(DeviceModelCode modelCode, string serialNumber)
        {
            // Whitespace-only serial numbers are rejected too, although the exception type is
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                throw new ArgumentNullException(nameof(serialNumber), $"{nameof(serialNumber)} cannot be null or empty");
            }
            if (modelCode == DeviceModelCode.None)
            {
                throw new ArgumentException($"{nameof(modelCode)} cannot be None", nameof(modelCode));
            }

            // Serial and model must be stored before the Read calls below, which run in the base
            // class.
            m_serialNumber = serialNumber;
            m_modelCode = modelCode;

            m_log.Info("Get docking station info");
            // Each read throws on a communication error, which leaves the fields set so far partly
            // filled.
            ReadFirmwareVersion();
            ReadBootloaderVersion();
            ReadHardwareVersion();
        }

        /// <summary>
        /// Resets all device info.
        /// </summary>
        internal void Reset()
        {
            m_serialNumber = string.Empty;
            m_modelCode = DeviceModelCode.None;
            // Placeholder values stand in for "not read" rather than nulls, so readers of the
            // version properties need no null check.
            m_firmwareVersion = new CustomizedSoftwareVersion(string.Empty, string.Empty, 0, string.Empty, string.Empty);
            m_bootloaderVersion = new BootloaderVersion(string.Empty, string.Empty);
            m_hardwareVersion = new HardwareVersion(0, 1);
        }
        #endregion
    }
}
