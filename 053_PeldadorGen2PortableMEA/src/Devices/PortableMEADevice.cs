/*
 * Represents one portable MEA unit identified by its serial number. On Connect it finds the unit
 * in the USB device list, opens it, switches it into transfer mode and initializes its feature
 * managers, which all share the single IPortableMEADeviceManager passed in. Features are handed
 * out by interface type through GetFeatureInterface and the SupportedFeatures snapshot; both are
 * empty until Connect succeeds and are emptied again by Disconnect. Connect and Disconnect run
 * under one lock and must alternate, since each throws InvalidOperationException when called in
 * the wrong state. After Dispose, Connect, Disconnect and GetFeatureInterface throw
 * ObjectDisposedException.
 */
using WelvoVex;
using Peldador.Gen2.Core;
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.PortableMEA.DTO;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Extensions;
using Peldador.Gen2.PortableMEA.FeatureManagers;
using Peldador.Gen2.PortableMEA.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Peldador.Gen2.PortableMEA.Devices
{
    internal class PortableMEADevice : IPortableMEADevice, IPortableMEAConnectionHandler, IFeaturesCollection, IDisposable
    {
        #region -- private fields --

        private IPortableMEADeviceManager m_deviceManager;
        private bool m_isConnected;
        private bool m_disposedValue;
        /// <summary>
        /// Serializes Connect and Disconnect, so the m_isConnected checks and the device calls that
        /// follow them cannot interleave between threads.
        /// </summary>
        private object m_connectionLock;
        /// <summary>
        /// Maps each supported feature interface type to the manager object behind it; empty until
        /// Connect finishes InitializeFeatures, and cleared again by Disconnect.
        /// </summary>
        private Dictionary<Type, object> m_supportedFeatures;
        /// <summary>
        /// Snapshot of the m_supportedFeatures keys returned by SupportedFeatures; PublishFeatures
        /// rebuilds it instead of it tracking the dictionary, so it has to be republished after
        /// every change.
        /// </summary>
        private ReadOnlyCollection<Type> m_roSupportedFeatures;

        private PortableMEAInfoManager m_infoManager;
        private PortableMEABatteryManager m_batteryManager;
        private DataTransferManager m_dataTransferManager;
        private AsyncDataTransferManager m_asyncDataTransferManager;
        private DeviceLockManager m_deviceLockManager;
        private TympanometrySettingsManager m_settingsManager;

        private string m_serialNumber;
        private DeviceModelCode m_modelCode;

        /// <summary>
        /// One conversion-factor object shared by both data transfer managers; InitializeFeatures
        /// initializes it before any other manager.
        /// </summary>
        private AdmittanceConversionFactorsDTO m_admittanceConversionFactorsDTO;

        #endregion

        #region -- ctor and setup --

        /// <summary>
        /// Only validates and builds objects; nothing here talks to the device, so the managers
        /// stay uninitialized until Connect. A whitespace-only serial number is rejected with
        /// ArgumentNullException, the same as a null one.
        /// </summary>
        internal PortableMEADevice(IPortableMEADeviceManager deviceManager, DeviceModelCode modelCode, string serialnumber)
        {
            if (deviceManager == null)
                throw new ArgumentNullException("deviceManager");
            if (string.IsNullOrWhiteSpace(serialnumber))
                throw new ArgumentNullException("serialnumber");
            if (modelCode == DeviceModelCode.None)
                throw new ArgumentException("Invalid model code", nameof(modelCode));

            m_serialNumber = serialnumber;
            m_modelCode = modelCode;
            m_deviceManager = deviceManager;
            m_connectionLock = new object();

            m_admittanceConversionFactorsDTO = new AdmittanceConversionFactorsDTO(deviceManager);

            m_supportedFeatures = new Dictionary<Type, object>();
            // Publishing the still-empty dictionary here makes SupportedFeatures an empty
            // collection rather than null before the first Connect.
            PublishFeatures();

            m_infoManager = new PortableMEAInfoManager(deviceManager);
            m_batteryManager = new PortableMEABatteryManager(deviceManager);
            m_dataTransferManager = new DataTransferManager(deviceManager, m_admittanceConversionFactorsDTO);
            m_asyncDataTransferManager = new AsyncDataTransferManager(deviceManager, m_admittanceConversionFactorsDTO);
            m_deviceLockManager = new DeviceLockManager(deviceManager);
            m_settingsManager = new TympanometrySettingsManager(deviceManager);
        }

        public bool IsConnected
        {
            get { return m_isConnected; }
        }

        public ReadOnlyCollection<Type> SupportedFeatures
        {
            get { return m_roSupportedFeatures; }
        }

        public DeviceModelCode ModelCode
        {
            get { return m_modelCode; }
        }

        public string SerialNumber
        {
            get { return m_serialNumber; }
        }

        public HardwareVersion HardwareVersion
        {
            // Comes from m_infoManager, whose Initialize call happens only inside Connect.
            get { return m_infoManager.HardwareVersion; }
        }

        public CustomizedSoftwareVersion FirmwareVersion
        {
            get { return m_infoManager.FirmwareVersion; }
        }

        public BootloaderVersion BootloaderVersion
        {
            get { return m_infoManager.BootloaderVersion; }
        }

        /// <summary>
        /// Runs the initializers in a fixed order, starting with the conversion factors that the
        /// two data transfer managers hold. The settings manager's return value decides whether
        /// ITympanometrySettings is offered. Any failure resets the managers and rethrows so that
        /// Connect can undo the connection, and in that case nothing is added to the dictionary.
        /// The two data transfer managers get no Initialize call here and are registered whenever
        /// initialization succeeds.
        /// </summary>
        private void InitializeFeatures()
        {
            var supportSettings = false;
            try
            {
                //Initialize all other managers with the needed dependencies
                m_admittanceConversionFactorsDTO.Initialize();
                m_infoManager.Initialize();
                m_batteryManager.Initialize(m_modelCode, m_serialNumber);
                m_deviceLockManager.Initialize();
                supportSettings = m_settingsManager.Initialize();
            }
            catch (Exception)
            {
                m_log.Error("Error initializing device features.");
                ResetFeatures();
                throw;
            }

            //update the dictionary of supported features
            //If the device supports settings, then add that feature
            if (supportSettings)
                m_supportedFeatures.Add(typeof(ITympanometrySettings), m_settingsManager);
            //add all other feature managers. They must all be supported
            m_supportedFeatures.Add(typeof(IDeviceInfo), m_infoManager);
            m_supportedFeatures.Add(typeof(IBatteryInfo), m_batteryManager);
            m_supportedFeatures.Add(typeof(IDeviceLock), m_deviceLockManager);
            m_supportedFeatures.Add(typeof(IDataTransfer), m_dataTransferManager);
            m_supportedFeatures.Add(typeof(IAsyncDataTransfer), m_asyncDataTransferManager);

            m_log.Info("Device features initialized successfully");
        }

        /// <summary>
        /// Resets four managers; the conversion factors and the two data transfer managers are not
        /// touched here.
        /// </summary>
        private void ResetFeatures()
        {
            //reset all features
            //this will clear all access information that the manager got upon initialization
            m_infoManager.Reset();
            m_batteryManager.Reset();
            m_deviceLockManager.Reset();
            m_settingsManager.Reset();
        }

        /// <summary>
        /// Copies the current keys into a new list, so a caller holding an older SupportedFeatures
        /// collection keeps seeing the set from that moment.
        /// </summary>
        private void PublishFeatures()
        {
            //Update the readonlycollection with all supported features (feature interfaces)
            m_roSupportedFeatures = new ReadOnlyCollection<Type>(m_supportedFeatures.Keys.ToList());
        }

        #endregion

        #region -- public methods --

        public void Connect()
        {
            lock (m_connectionLock)
            {
                if (m_disposedValue)
                    throw new ObjectDisposedException("PortableMEADevice", "Cannot use a disposed PortableMEADevice object");
                if (m_isConnected)
                    throw new InvalidOperationException("Device is already connected");

                List<USBDevice> lstDevices = new List<USBDevice>();
                var e = m_deviceManager.GetUSBDeviceList(ref lstDevices);
                // Any library result other than NO_ERRORS becomes a
                // PortableMEACommunicationException that carries the name of the failed call.
                if (e != WelvoVex.ERROR_MSG.NO_ERRORS)
                {
                    throw new PortableMEACommunicationException("GetUSBDeviceList", e);
                }
                var index = -1;
                for (int i = 0; i < lstDevices.Count; i++)
                {
                    // Matches by prefix and ignores case: with a stored serial of "X1", a listed
                    // device reporting "x1-07" is selected. The first match in list order wins,
                    // and its list index is what ConnectTo takes.
                    if (lstDevices[i].SerialNumber.StartsWith(m_serialNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        index = i;
                        break;
                    }
                }

                // No matching entry, including an empty list, ends here before any device is
                // opened.
                if (index == -1)
                    throw new PortableMEANotFoundException(m_serialNumber);

                e = m_deviceManager.ConnectTo(index);
                if (e != WelvoVex.ERROR_MSG.NO_ERRORS)
                    throw new PortableMEACommunicationException("ConnectTo", e);

                // Once the device is open, every later failure disconnects it before throwing, so
                // the library is not left holding a connection while m_isConnected stays false.
                e = m_deviceManager.SetTransferMode(true);
                if (e != WelvoVex.ERROR_MSG.NO_ERRORS)
                {
                    m_log.Error("Error setting transfer mode, attempting to disconnect");
                    m_deviceManager.DisconnectCurrent();
                    throw new PortableMEACommunicationException("SetTransferMode", e);
                }

                //Now initialize (or make sure they are initialized) the feature managers
                try
                {
                    InitializeFeatures();
                    PublishFeatures();
                    // Set only after the features are published, so a failure in either step
                    // leaves the object disconnected and Connect can be retried.
                    m_isConnected = true;
                    m_log.Debug("Connected to " + m_serialNumber);
                }
                catch (PortableMEACommunicationException)
                {
                    // Communication errors are rethrown unchanged after transfer mode is switched
                    // off and the device is disconnected; the return codes of these cleanup calls
                    // are ignored.
                    m_log.Error("Attempting to disconnect the device");
                    //if exception occurres, try to safely disconnect
                    m_deviceManager.SetTransferMode(false);
                    m_deviceManager.DisconnectCurrent();
                    throw;
                }
                catch (Exception err)
                {
                    // Any other exception gets the same cleanup and is then wrapped in
                    // ConnectionFailureException, with the original exception as the inner one.
                    m_log.Error("Attempting to disconnect the device", err);
                    m_deviceManager.SetTransferMode(false);
                    m_deviceManager.DisconnectCurrent();
                    throw new ConnectionFailureException("Exception caught during Connection attempt", err, true);
                }
            }
        }
        /// <summary>
        /// Local state is cleared before the device calls. If SetTransferMode or DisconnectCurrent
        /// then fails, the object already reports disconnected and offers no features, and a failed
        /// SetTransferMode means DisconnectCurrent is never reached.
        /// </summary>
        public void Disconnect()
        {
            lock (m_connectionLock)
            {
                if (m_disposedValue)
                    throw new ObjectDisposedException("PortableMEADevice", "Cannot use a disposed PortableMEADevice object");
                if (!m_isConnected)
                    throw new InvalidOperationException("Device is already disconnected");

                ResetFeatures();
                m_supportedFeatures.Clear();
                PublishFeatures();
                m_isConnected = false;

                var e = m_deviceManager.SetTransferMode(false);
                if (e != WelvoVex.ERROR_MSG.NO_ERRORS)
                {
                    throw new PortableMEACommunicationException("SetTransferMode", e);
                }
                e = m_deviceManager.DisconnectCurrent();
                if (e != WelvoVex.ERROR_MSG.NO_ERRORS)
                {
                    throw new PortableMEACommunicationException("DisconnectCurrent", e);
                }

                m_log.Debug("Disconnected from device.");
            }
        }

        /// <summary>
        /// Looks up by exact type, so a request for a base or derived interface of a registered key
        /// returns null. Null is also returned before Connect, after Disconnect, and for
        /// ITympanometrySettings when the device reported no settings support.
        /// </summary>
        public T GetFeatureInterface<T>() where T : class
        {
            if (m_disposedValue)
                throw new ObjectDisposedException("PortableMEADevice", "Cannot use a disposed PortableMEADevice object");

            var t = typeof(T);
            T result = null;
            foreach (var key in m_supportedFeatures.Keys)
            {
                if (t == key)
                {
                    result = m_supportedFeatures[key] as T;
                    break;
                }
            }
            
            return result;
        }

        #endregion

        #region -- IDispose implementation --

        /// <summary>
        /// Disposes the battery manager and, when it is disposable, the shared device manager; no
        /// disconnect is sent to the device. The flag makes repeated calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    if (m_batteryManager != null)
                        m_batteryManager.Dispose();

                    if (m_deviceManager is IDisposable)
                    {
                        (m_deviceManager as IDisposable).Dispose();
                    }
                }
                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Logger named after the declaring type and shared by all instances.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
