using WelvoVex;
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using log4net;
using System;
using System.Reflection;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Provides methods and information for managing the lock of a portable MEA device.
    /// </summary>
    /// <seealso cref="IDeviceLock" />
    internal class DeviceLockManager : IDeviceLock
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
        /// Value of the Timpani device lock status.
        /// </summary>
        private bool? m_isDeviceLocked;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceLockManager" /> class.
        /// </summary>
        /// <param name="deviceManager">Portable MEA device manager instance.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public DeviceLockManager(IPortableMEADeviceManager deviceManager)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }

            m_deviceManager = deviceManager;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public bool IsDeviceLocked
        {
            // Throws InvalidOperationException until Initialize or UnlockDevice has set a value,
            // and again after Reset.
            get => m_isDeviceLocked.Value;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the lock status (locked/unlocked) of a portable MEA device.
        /// </summary>
        /// <returns><c>true</c> if the device is locked; otherwise <c>false</c>.</returns>
        private bool GetLockStatus()
        {
            // The device's locked state is probed indirectly: a patient list read that answers
            // LOCKED means locked, success means unlocked. The list itself is ignored.
            ERROR_MSG em = m_deviceManager.GetPatientIdList(out int[] patients);
            if (em == ERROR_MSG.LOCKED)
            {
                return true;
            }

            if (em != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException("GetPatientIdList", em);
            }

            return false;
        }

        /// <inheritdoc />
        public void UnlockDevice(string pin)
        {
            ERROR_MSG em = m_deviceManager.USB_UnlockDevice(pin);
            // A wrong PIN gets its own exception and is not logged, unlike other failures; the
            // cached state stays as it was.
            if (em == ERROR_MSG.LOCKED)
            {
                throw new PortableMEADeviceUnlockFailedException("Invalid PIN provided.");
            }
            else if (em != ERROR_MSG.NO_ERRORS)
            {
                m_log.Error($"Error unlocking device with provided PIN: {em}");
                throw new PortableMEACommunicationException("USB_UnlockDevice", em);
            }

            // Set only after a successful unlock, so IsDeviceLocked becomes readable even if
            // Initialize was never called.
            m_isDeviceLocked = false;
            m_log.Info("Device successfully unlocked.");
        }

        /// <inheritdoc />
        public void Initialize()
        {
            m_isDeviceLocked = GetLockStatus();
        }

        /// <inheritdoc />
        public void Reset()
        {
            // Returns to the unknown state; IsDeviceLocked throws until the next Initialize.
            m_isDeviceLocked = null;
        }

        #endregion
    }
}
