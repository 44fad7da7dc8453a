/*
 * Reads and caches identity, calibration and version data from a portable MEA device through the
 * device manager, and exposes it through the device-info and calibration-info interfaces.
 * Initialize reads the serial number first and derives the model code from its first five
 * characters. It then reads the calibration date and validity, followed by the firmware,
 * bootloader and hardware versions. Reset and the constructor put every cached value back to an
 * empty or null state. Any device read that returns something other than NO_ERRORS throws
 * PortableMEACommunicationException. Fields assigned before the failing read keep their new
 * values.
 */
using WelvoVex;
using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Provides methods and information for managing the device info of a portable MEA device.
    /// </summary>
    internal class PortableMEAInfoManager : BaseInfoManager, IDeviceInfo, ICalibrationInfo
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

        /// <summary>
        /// Both stay null until Initialize succeeds in reading them, and go back to null on Reset.
        /// </summary>
        private DateTime? m_CalibrationDate;
        private int? m_CalibrationValidity;

        #endregion

        #region Construction and destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEAInfoManager" /> class.
        /// </summary>
        /// <param name="deviceManager">Portable MEA device manager instance.</param>
        /// <exception cref="System.ArgumentNullException">deviceManager cannot be null</exception>
        internal PortableMEAInfoManager(IPortableMEADeviceManager deviceManager)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager), $"{nameof(deviceManager)} cannot be null");
            }

            m_deviceManager = deviceManager;

            m_CalibrationDate = null;
            m_CalibrationValidity = null;
            // These match the values Reset assigns, so properties read before Initialize return
            // the same empty versions as after a Reset.
            m_firmwareVersion = new CustomizedSoftwareVersion(string.Empty, string.Empty, 0, string.Empty, string.Empty);
            m_bootloaderVersion = new BootloaderVersion(string.Empty, string.Empty);
            m_hardwareVersion = new HardwareVersion(0, 1);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads all relevant device info from the device.
        /// </summary>
        internal void Initialize()
        {
            // The serial number is read first because the model code is derived from it. A serial
            // shorter than five characters makes Substring throw ArgumentOutOfRangeException,
            // which is not caught here.
            m_serialNumber = ReadSerialNumber();
            // Enum.TryParse accepts either a DeviceModelCode member name or a numeric string for
            // the five-character prefix. Any prefix it rejects leaves the model code as None.
            if (Enum.TryParse(m_serialNumber.Substring(0, 5), out DeviceModelCode modelCode))
            {
                m_modelCode = modelCode;
            }
            else
            {
                m_modelCode = DeviceModelCode.None;
            }
            
            // The date can legitimately be null, but the validity, when this line is reached,
            // always holds the byte the device returned.
            m_CalibrationDate = ReadCalibrationDate();
            m_CalibrationValidity = ReadCalibrationValidity();

            m_log.Info("Get portableMEA device info");
            // These methods are inherited from BaseInfoManager and run after the calibration
            // reads, so a calibration read failure skips them.
            ReadFirmwareVersion();
            ReadBootloaderVersion();
            ReadHardwareVersion();
        }

        /// <summary>
        /// Resets all device info.
        /// </summary>
        internal void Reset()
        {
            m_CalibrationDate = null;
            m_CalibrationValidity = null;
            m_serialNumber = string.Empty;
            m_modelCode = DeviceModelCode.None;
            m_firmwareVersion = new CustomizedSoftwareVersion(string.Empty, string.Empty, 0, string.Empty, string.Empty);
            m_bootloaderVersion = new BootloaderVersion(string.Empty, string.Empty);
            m_hardwareVersion = new HardwareVersion(0, 1);
        }
        #endregion

        #region Properties

        /// <inheritdoc />
        public DateTime? CalibrationDate
        {
            get => m_CalibrationDate;
        }

        public int? CalibrationValidity
        {
            get => m_CalibrationValidity;
        }

        #endregion

        #region Member functions

        /// <summary>
        /// Returns null in two cases: the device reports a value starting with a dash, or the text
        /// cannot be parsed as a date. A device error, or a null string with NO_ERRORS, throws
        /// instead.
        /// </summary>
        private DateTime? ReadCalibrationDate()
        {
            string cDate = null;
            ERROR_MSG em = m_deviceManager.USB_GetCalibrationdate(ref cDate);
            // A null string is treated as a failure even when the code is NO_ERRORS. In that case
            // the exception carries NO_ERRORS as its code.
            if (em != ERROR_MSG.NO_ERRORS || cDate == null)
            {
                throw new PortableMEACommunicationException("USB_GetCalibrationdate", em);
            }
            else if (cDate.StartsWith("-", StringComparison.OrdinalIgnoreCase))
            {
                // A leading dash is read as "no calibration date" and returns null without
                // attempting any parse.
                return null;
            }

            try
            {
                // The string is read as two day digits, then two month digits, then four year
                // digits, starting at index 0.
                int year = int.Parse(cDate.Substring(4, 4), CultureInfo.InvariantCulture);
                int month = int.Parse(cDate.Substring(2, 2), CultureInfo.InvariantCulture);
                int day = int.Parse(cDate.Substring(0, 2), CultureInfo.InvariantCulture);

                return new DateTime(year, month, day);
            }
            catch
            {
                // Any failure here returns null: the string is too short, a part is not numeric,
                // or the day or month is out of range for DateTime.
                return null;
            }
        }

        private int ReadCalibrationValidity()
        {
            byte validity = 0;
            // The device fills a single byte, so the validity is always between 0 and 255.
            ERROR_MSG em = m_deviceManager.USB_CalibrationExpiryDate(false, ref validity);
            if (em != ERROR_MSG.NO_ERRORS)
            {
                // nameof gives just the member name, USB_CalibrationExpiryDate, as the exception
                // source.
                throw new PortableMEACommunicationException(nameof(m_deviceManager.USB_CalibrationExpiryDate), em);
            }
            return validity;
        }

        private string ReadSerialNumber()
        {
            string serialNumber = string.Empty;
            // The serial number is returned as the device supplies it, with no trimming or
            // validation.
            ERROR_MSG em = m_deviceManager.USB_GetSerialNumber(ref serialNumber);
            if (em != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException(nameof(m_deviceManager.USB_GetSerialNumber), em);
            }
            return serialNumber;
        }

        /// <inheritdoc />
        protected override string GetFirmwareVersion()
        {
            string version = string.Empty;
            ERROR_MSG em = m_deviceManager.USB_GetFirmwareRevision(ref version);
            if (em != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException("USB_GetFirmwareRevision", em);
            }
            return version;
        }

        /// <inheritdoc />
        protected override string GetBootloaderVersion()
        {
            string version = string.Empty;
            // The DFU revision string is what this class reports as the bootloader version.
            ERROR_MSG error = m_deviceManager.USB_GetDfuRevision(out version);
            if (error != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException("USB_GetDfuRevision", error);
            }
            return version;
        }

        /// <inheritdoc />
        protected override byte GetHardwareVersion()
        {
            byte revision = 0, uP_revision = 0;
            // The board model and the microprocessor revision are filled by the call but
            // discarded. Only revision is returned.
            BOARDMODEL boardModel = unchecked((BOARDMODEL)(-1));
            ERROR_MSG error = m_deviceManager.USB_GetHardwareRevision(ref boardModel, ref revision, ref uP_revision);
            if (error != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException("USB_GetHardwareRevision", error);
            }

            return revision;
        }
        #endregion
    }
}
