/*
 * Connects to a docking station by serial number and exposes the station's features, and those of
 * any device sitting in it, as manager objects looked up by interface type. Connect finds and
 * opens the station, registers its docking info, and then runs the same docked-device setup that
 * the docked event handler runs. Dock and undock events add or remove the docked-device managers
 * in a shared type-to-object dictionary, and a read-only snapshot of its keys is republished after
 * each change. Three locks are nested in the order connection, docked status, features, and public
 * events are raised only after they are released.
 */
using WelvoVex;
using Peldador.Gen2.Core;
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.Detector;
using Peldador.Gen2.PortableMEA.DTO;
using Peldador.Gen2.PortableMEA.EventArgsTypes;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.FeatureManagers;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using log4net;
using System.Linq;

namespace Peldador.Gen2.PortableMEA.Devices
{
    /// <summary>
    /// Callers find a feature by passing its interface type to GetFeatureInterface or by checking
    /// SupportedFeatures. The set of registered features grows on Connect and on docking, and
    /// shrinks on undocking and Disconnect.
    /// </summary>
    internal class PortableMEADockingDevice : IPortableMEADockingDevice
    {
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IPortableMEADeviceManager m_deviceManager;
        /// <summary>
        /// Serializes Connect and Disconnect with each other, including the docked-device setup and
        /// reset they perform.
        /// </summary>
        private readonly object m_connectionLock;
        /// <summary>
        /// Held while docked-device features are initialized or reset, so a dock or undock event
        /// cannot interleave with Connect, Disconnect or the other event handler.
        /// </summary>
        private readonly object m_deviceDockedStatusLock;
        /// <summary>
        /// Guards m_supportedFeatures and the replacement of m_roSupportedFeatures.
        /// </summary>
        private readonly object m_featuresLock;
        /// <summary>
        /// The docked device must report exactly this API version; any other value, higher or
        /// lower, makes InitializeDockedDeviceFeatures throw DeviceAPIException.
        /// </summary>
        private readonly int m_supportedApiVersion;

        private string m_serialNumber;
        private DeviceModelCode m_modelCode;
        /// <summary>
        /// Set only at the end of a successful Connect and cleared by Disconnect just before the
        /// device manager disconnects.
        /// </summary>
        private bool m_isConnected;
        private bool m_disposedValue;

        /// <summary>
        /// Maps each feature interface type to the manager that implements it. Docking info is
        /// added on Connect, and docked-device managers are added on docking and removed on
        /// undocking.
        /// </summary>
        private Dictionary<Type, object> m_supportedFeatures;
        /// <summary>
        /// Replaced as a whole object rather than changed in place, so a caller holding an older
        /// snapshot keeps seeing the old list.
        /// </summary>
        private ReadOnlyCollection<Type> m_roSupportedFeatures;

        //Features managers
        private PortableMEAInfoManager m_deviceInfo;
        private PortableMEABatteryManager m_batteryManager;
        private DockingInfoManager m_dockingInfoManager;
        private DataTransferManager m_dataTransferManager;
        private AsyncDataTransferManager m_asyncDataTransferManager;
        private DeviceLockManager m_deviceLockManager;
        private TympanometrySettingsManager m_settingsManager;

        /// <summary>
        /// One instance is passed to both data transfer managers and re-read from the device each
        /// time a device is docked.
        /// </summary>
        private AdmittanceConversionFactorsDTO m_admittanceConversionFactorsDTO;
        /// <summary>
        /// True only between a successful docked-device initialization and the next reset. An
        /// undock that follows a failed or skipped initialization therefore does nothing and raises
        /// no event.
        /// </summary>
        private bool m_dockedDeviceFeaturesInitialized;

        public event EventHandler DeviceDocked;
        public event EventHandler DeviceUnDocked;
        public event EventHandler<DeviceApiUnsupportedEventArgs> DeviceAPIUnsupported;

        public bool IsConnected { get { return m_isConnected; } }

        public ReadOnlyCollection<Type> SupportedFeatures
        {
            get
            {
                lock (m_featuresLock)
                {
                    // Returns whatever snapshot was last published, so callers must read this
                    // property again after a dock or undock event to see the change.
                    return m_roSupportedFeatures;
                }
            }
        }

        /// <summary>
        /// Read live from the device manager on every call, not cached.
        /// </summary>
        public bool IsDeviceDocked { get { return m_deviceManager.IsDocked; } }
        public DeviceModelCode ModelCode { get { return m_modelCode; } }
        public string SerialNumber { get { return m_serialNumber; } }

        /// <summary>
        /// Rejects a null, empty or whitespace serial number, and also the None model code. Nothing
        /// talks to the hardware until Connect is called.
        /// </summary>
        internal PortableMEADockingDevice(IPortableMEADeviceManager deviceManager, DeviceModelCode modelCode, string serialnumber, int apiVersion)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }

            if (string.IsNullOrWhiteSpace(serialnumber))
            {
                throw new ArgumentNullException("serialnumber");
            }

            if (modelCode == DeviceModelCode.None)
            {
                throw new ArgumentException("Invalid model code", "modelCode");
            }

            this.m_connectionLock = new object();
            this.m_deviceDockedStatusLock = new object();
            this.m_featuresLock = new object();
            this.m_serialNumber = serialnumber;
            this.m_modelCode = modelCode;
            this.m_deviceManager = deviceManager;
            this.m_supportedApiVersion = apiVersion;

            //Attach Event Handlers
            this.m_deviceManager.TimpaniDocked += this.OnDeviceDocked;
            this.m_deviceManager.TimpaniUndocked += this.OnDeviceUndocked;

            m_supportedFeatures = new Dictionary<Type, object>();

            // Publishes the still-empty dictionary, so SupportedFeatures returns an empty list
            // rather than null before Connect.
            PublishFeatures();

            // Built before the transfer managers because both of them take this same instance.
            m_admittanceConversionFactorsDTO = new AdmittanceConversionFactorsDTO(m_deviceManager);

            //Initialize Feature managers
            m_dockingInfoManager = new DockingInfoManager(deviceManager);
            m_deviceInfo = new PortableMEAInfoManager(deviceManager);
            m_batteryManager = new PortableMEABatteryManager(deviceManager);
            m_dataTransferManager = new DataTransferManager(deviceManager, m_admittanceConversionFactorsDTO);
            m_asyncDataTransferManager = new AsyncDataTransferManager(deviceManager, m_admittanceConversionFactorsDTO);
            m_deviceLockManager = new DeviceLockManager(deviceManager);
            m_settingsManager = new TympanometrySettingsManager(deviceManager);

            m_isConnected = false;
            m_dockedDeviceFeaturesInitialized = false;
        }

        /// <summary>
        /// Runs when the device manager reports a docking. On success it raises DeviceDocked. An
        /// API mismatch raises DeviceAPIUnsupported with the version taken from the exception.
        /// Compatibility failures and any other failure are only logged, leave the docked features
        /// unregistered, and raise no event.
        /// </summary>
        private void OnDeviceDocked(object sender, EventArgs e)
        {
            bool deviceDocked = false;
            bool deviceApiUnsupported = false;
            int supportedSoftwareApi = 0;

            lock (this.m_deviceDockedStatusLock)
            {
                try
                {
                    this.InitializeDockedDevice();
                    deviceDocked = true;
                }
                catch (DeviceAPIException ex)
                {
                    m_log.ErrorFormat("Docked device API v.{0} not supported", ex.APIVersionRequested);
                    supportedSoftwareApi = ex.APIVersionRequested;
                    deviceApiUnsupported = true;
                }
                catch (DeviceCompatibilityException ex)
                {
                    m_log.WarnFormat("Docked device not compatible with docking station. Detected customization: {0}, Supported customization: {1}",
                        ex.DetectedCustomization, ex.SupportedCustomization);
                }
                catch (Exception ex)
                {
                    m_log.Error("Error initializing docked device", ex);
                }
            }

            //Dispatch events outside of the device lock scope
            if (deviceDocked)
            {
                DeviceDocked?.Invoke(this, EventArgs.Empty);
            }
            else if (deviceApiUnsupported)
            {
                DeviceAPIUnsupported?.Invoke(this, new DeviceApiUnsupportedEventArgs(supportedSoftwareApi));
            }
        }

        /// <summary>
        /// Runs when the device manager reports an undocking. Only if docked features were
        /// initialized does it reset the managers, drop their feature entries, republish the
        /// snapshot and raise DeviceUnDocked. IDockingInfo stays registered.
        /// </summary>
        private void OnDeviceUndocked(object sender, EventArgs e)
        {
            bool dispatchUndockEvent = false;

            lock (m_deviceDockedStatusLock)
            {
                if(m_dockedDeviceFeaturesInitialized)
                {
                    ResetDockedDeviceFeatures();
                    RemoveDockedDeviceFeatures();
                    PublishFeatures();
                    dispatchUndockEvent = true;
                }
            }

            if (dispatchUndockEvent)
            {
                DeviceUnDocked?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the firmware revision report and takes its third comma-separated field as an
        /// integer customization value. When the report has fewer than three fields, the value is
        /// 0. The value is compared with the docking station's own customization, which is only
        /// known after Connect has initialized m_dockingInfoManager.
        /// </summary>
        private void InitializeDockedDevice()
        {
            string reportString = string.Empty;
            ERROR_MSG msg = m_deviceManager.USB_GetFirmwareRevision(ref reportString);

            if (msg != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException("USB_GetFirmwareRevision", msg);
            }

            string[] parts = reportString.Split(',');

            int detectedCustomization = 0;
            if (parts.Length > 2)
            {
                // A non-numeric field makes int.Parse throw FormatException. Both callers catch
                // that in their general catch block and only log it.
                detectedCustomization = int.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
            }

            // The device is accepted when both values are below 2, or when they are equal. For
            // example, station 1 with device 0 passes, and station 3 with device 3 passes. Station
            // 2 with device 0 fails, as does station 3 with device 4.
            if((m_dockingInfoManager.FirmwareVersion.Customization < 2 && detectedCustomization < 2)
                || m_dockingInfoManager.FirmwareVersion.Customization == detectedCustomization)
            {
                InitializeDockedDeviceFeatures();
                // Republished here because InitializeDockedDeviceFeatures has just added entries
                // to the dictionary.
                PublishFeatures();
                return;
            }

            m_log.Warn("Docked device not compatible with docking");
            throw new DeviceCompatibilityException(m_dockingInfoManager.FirmwareVersion.Customization, detectedCustomization);
        }

        /// <summary>
        /// Only the docking info manager is reset here; Disconnect calls this before resetting the
        /// docked-device managers.
        /// </summary>
        private void ResetDockingFeatures()
        {
            m_dockingInfoManager.Reset();
        }

        /// <summary>
        /// Resets four of the docked-device managers and clears the initialized flag before any
        /// device I/O, so the flag is false even if the transfer-mode call below fails. The data
        /// transfer managers and the conversion factors are not reset here.
        /// </summary>
        private void ResetDockedDeviceFeatures()
        {
            m_deviceInfo.Reset();
            m_batteryManager.Reset();
            m_deviceLockManager.Reset();
            m_settingsManager.Reset();
            m_dockedDeviceFeaturesInitialized = false;

            //Only communicate with the device if it is still docked
            if(IsDeviceDocked)
            {
                ERROR_MSG error = m_deviceManager.SetTransferMode(false);
                if (error != ERROR_MSG.NO_ERRORS)
                {
                    m_log.ErrorFormat("Error resetting transfer mode of docked device: {0}", error);
                }
            }
        }

        /// <summary>
        /// Works in a fixed order: check the API version, turn transfer mode on, initialize the
        /// managers, then register them as features. A version or transfer-mode failure throws
        /// before any manager is touched. A manager failure resets the docked state, which turns
        /// transfer mode back off, and rethrows with nothing registered.
        /// </summary>
        private void InitializeDockedDeviceFeatures()
        {
            //Check if the device supports our API level
            ERROR_MSG eResult = m_deviceManager.GetPortableMEAApiVersion(out int apiVersion);
            if (eResult == ERROR_MSG.NO_ERRORS)
            {
                // For example, a device reporting 5 against a supported version of 4 throws, and
                // so does one reporting 3.
                if (apiVersion != m_supportedApiVersion)
                {
                    throw new DeviceAPIException(new List<int>() { m_supportedApiVersion }, apiVersion,
                        "API version mismatch", true);
                }
            }
            else
            {
                m_log.ErrorFormat("Error retrieving API version of the docked device: {0}", eResult);
                throw new PortableMEACommunicationException("GetPortableMEAApiVersion", eResult);
            }

            ERROR_MSG deviceError = m_deviceManager.SetTransferMode(true);
            if (deviceError != ERROR_MSG.NO_ERRORS)
            {
                m_log.ErrorFormat("Error setting transfer mode of docked device: {0}", deviceError);
                throw new PortableMEACommunicationException("SetTransferMode", deviceError);
            }

            //Initialize common features and create instances used during this session
            bool settingsInitialized;
            try
            {
                m_admittanceConversionFactorsDTO.Initialize();
                m_deviceInfo.Initialize();
                m_batteryManager.Initialize(m_modelCode, m_serialNumber);
                m_deviceLockManager.Initialize();
                // The settings manager reports through its return value whether settings are
                // available, instead of throwing.
                settingsInitialized = m_settingsManager.Initialize();
                m_dockedDeviceFeaturesInitialized = true;
            }
            catch (Exception)
            {
                m_log.Error("Error initializing docked device features, attempting to reset docked device state");
                this.ResetDockedDeviceFeatures();
                throw;
            }

            lock (this.m_featuresLock)
            {
                // ITympanometrySettings is registered only when its manager initialized
                // successfully; the other five features are always registered on success.
                if (settingsInitialized)
                {
                    m_supportedFeatures.Add(typeof(ITympanometrySettings), this.m_settingsManager);
                }
                m_supportedFeatures.Add(typeof(IDeviceInfo), this.m_deviceInfo);
                m_supportedFeatures.Add(typeof(IBatteryInfo), this.m_batteryManager);
                m_supportedFeatures.Add(typeof(IDataTransfer), this.m_dataTransferManager);
                m_supportedFeatures.Add(typeof(IAsyncDataTransfer), this.m_asyncDataTransferManager);
                m_supportedFeatures.Add(typeof(IDeviceLock), this.m_deviceLockManager);
            }

            m_log.Info("Docked device features initialized");
        }

        /// <summary>
        /// Removing a key that is not present has no effect, so this is harmless when the settings
        /// feature was never registered. IDockingInfo is left in place because it belongs to the
        /// connection, not to the docked device.
        /// </summary>
        private void RemoveDockedDeviceFeatures()
        {
            lock (m_featuresLock)
            {
                m_supportedFeatures.Remove(typeof(IDeviceInfo));
                m_supportedFeatures.Remove(typeof(IBatteryInfo));
                m_supportedFeatures.Remove(typeof(IDataTransfer));
                m_supportedFeatures.Remove(typeof(IAsyncDataTransfer));
                m_supportedFeatures.Remove(typeof(IDeviceLock));
                m_supportedFeatures.Remove(typeof(ITympanometrySettings));
            }
        }

        private void PublishFeatures()
        {
            lock (m_featuresLock)
            {
                // Copies the keys into a new list, so later changes to the dictionary do not show
                // up in a snapshot already handed out.
                m_roSupportedFeatures = new ReadOnlyCollection<Type>(m_supportedFeatures.Keys.ToList());
            }
        }

        /// <summary>
        /// Opens the station, registers IDockingInfo, and then sets up any device already in the
        /// dock. If docking info fails, it disconnects again. A communication exception is rethrown
        /// as it is, and any other exception is wrapped in ConnectionFailureException. Failures in
        /// docked-device setup do not fail Connect; the station stays connected.
        /// </summary>
        public void Connect()
        {
            bool deviceApiUnsupported = false;
            int supportedSoftwareApi = 0;

            lock (m_connectionLock)
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("PortableMEADockingDevice",
                        "Cannot use a disposed PortableMEADockingDevice object");
                }

                if (m_isConnected)
                {
                    throw new InvalidOperationException("Device is already connected");
                }

                //Get a list of USB devices that the device manager can see
                List<USBDevice> deviceList = new List<USBDevice>();
                ERROR_MSG error = m_deviceManager.GetUSBDeviceList(ref deviceList);
                if (error != ERROR_MSG.NO_ERRORS)
                {
                    throw new PortableMEACommunicationException("GetUSBDeviceList", error);
                }

                //Try to find the device with the given serial number
                int serialNumberDeviceIndex = -1;
                for (int deviceIndex = 0; deviceIndex < deviceList.Count; deviceIndex++)
                {
                    // The match is a case-insensitive prefix test, and the first match in list
                    // order wins. For example, a stored serial "ab12" matches a listed "AB1234".
                    if (deviceList[deviceIndex].SerialNumber.StartsWith(m_serialNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        serialNumberDeviceIndex = deviceIndex;
                        break;
                    }
                }

                //Did we find the device?  If not then we're done
                if (-1 == serialNumberDeviceIndex)
                {
                    throw new PortableMEANotFoundException(m_serialNumber);
                }

                //Tell the device manager to talk to this device
                error = m_deviceManager.ConnectTo(serialNumberDeviceIndex);
                if (error != ERROR_MSG.NO_ERRORS)
                {
                    throw new PortableMEACommunicationException("ConnectTo", error);
                }

                try
                {
                    // Docking info must be initialized before docked-device setup, because
                    // InitializeDockedDevice reads its firmware customization.
                    m_dockingInfoManager.Initialize(this.m_modelCode, this.m_serialNumber);
                    lock(m_featuresLock)
                    {
                        m_supportedFeatures.Add(typeof(IDockingInfo), m_dockingInfoManager);
                    }
                    PublishFeatures();
                    m_log.Info("Docking features initialized");
                    m_isConnected = true;
                    m_log.Info("Connected to " + m_serialNumber);
                }
                catch (PortableMEACommunicationException)
                {
                    m_log.Error("Error initializing docking features");
                    m_log.Error("Attempting to disconnect the docking device");
                    m_deviceManager.DisconnectCurrent();
                    throw;
                }
                catch (Exception ex)
                {
                    m_log.Error("Error initializing docking features");
                    m_log.Error("Attempting to disconnect the docking device");
                    m_deviceManager.DisconnectCurrent();
                    throw new ConnectionFailureException("Exception caught during Connection attempt", ex, true);
                }

                // Covers a device that is already in the dock when Connect runs. It is handled
                // like OnDeviceDocked, except that no DeviceDocked event is raised here.
                if (IsDeviceDocked)
                {
                    lock (this.m_deviceDockedStatusLock)
                    {
                        try
                        {
                            this.InitializeDockedDevice();
                            m_log.Info("Docked device features initialized successfully");
                        }
                        catch (DeviceAPIException ex)
                        {
                            m_log.ErrorFormat("Docked device API v.{0} not supported", ex.APIVersionRequested);
                            supportedSoftwareApi = ex.APIVersionRequested;
                            deviceApiUnsupported = true;
                        }
                        catch (DeviceCompatibilityException ex)
                        {
                            m_log.WarnFormat("Docked device not compatible with docking station. Detected customization: {0}, Supported customization: {1}",
                                ex.DetectedCustomization, ex.SupportedCustomization);
                        }
                        catch (Exception ex)
                        {
                            m_log.Error("Error initializing docked device", ex);
                        }
                    }
                }
            }

            //Dispatch events outside of the device lock scope
            if (deviceApiUnsupported)
            {
                DeviceAPIUnsupported?.Invoke(this, new DeviceApiUnsupportedEventArgs(supportedSoftwareApi));
            }
        }

        /// <summary>
        /// Undoes Connect in reverse order. It resets docking info, resets the docked-device
        /// managers when a device is present, clears every registered feature including
        /// IDockingInfo, and publishes an empty snapshot before closing the connection.
        /// </summary>
        public void Disconnect()
        {
            lock (m_connectionLock)
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("PortableMEADockingDevice",
                        "Cannot use a disposed PortableMEADockingDevice object");
                }

                if (!m_isConnected)
                {
                    throw new InvalidOperationException("Device is already disconnected");
                }

                this.ResetDockingFeatures();

                if (IsDeviceDocked)
                {
                    lock (this.m_deviceDockedStatusLock)
                    {
                        this.ResetDockedDeviceFeatures();
                    }
                }

                lock(m_featuresLock)
                {
                    this.m_supportedFeatures.Clear();
                }

                PublishFeatures();

                //Disconnect from the device
                m_isConnected = false;
                ERROR_MSG error = this.m_deviceManager.DisconnectCurrent();
                if (error != ERROR_MSG.NO_ERRORS)
                {
                    //throw an exception to the client so that they know
                    //there were issues disconnecting - this doesn't mean
                    //we didn't disconnect, but we should ask the user to
                    //exit the app if they see this since we might have
                    //issues if they try to reconnect
                    throw new PortableMEACommunicationException("DisconnectCurrent", error);
                }

                m_log.Info("Disconnected from device");
            }
        }

        /// <summary>
        /// Finds a feature by exact type equality, so asking for a base or derived interface of a
        /// registered key returns null. It also returns null when the feature is not currently
        /// registered, and when the stored object does not implement T. Apart from the disposed
        /// check, it takes only the features lock.
        /// </summary>
        public T GetFeatureInterface<T>() where T : class
        {
            if (m_disposedValue)
            {
                throw new ObjectDisposedException("PortableMEADockingDevice",
                    "Cannot use a disposed PortableMEADockingDevice object");
            }

            Type requestedFeature = typeof(T);

            T returnInterface = null;

            lock (m_featuresLock)
            {
                foreach (Type key in this.m_supportedFeatures.Keys)
                {
                    if (requestedFeature == key)
                    {
                        returnInterface = this.m_supportedFeatures[key] as T;
                        break;
                    }
                }
            }

            return returnInterface;
        }

        #region IDisposable Members

        /// <summary>
        /// Runs its cleanup only once, guarded by m_disposedValue. With disposing false, it only
        /// sets the flag. It detaches the dock handlers, disposes the battery manager, and disposes
        /// the device manager if that implements IDisposable. It does not call Disconnect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state
                    if (null != this.m_deviceManager)
                    {
                        this.m_deviceManager.TimpaniDocked -= this.OnDeviceDocked;
                        this.m_deviceManager.TimpaniUndocked -= this.OnDeviceUndocked;
                    }

                    //Dispose feature managers
                    this.m_batteryManager.Dispose();

                    if (this.m_deviceManager is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                    
                }

                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Put cleanup code in Dispose(Boolean disposing) above.
            Dispose(true);
            // Cleanup has already run, so the runtime is told not to finalize this object.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
