/*
 * Tracks a single portable tympanometry device, either a handheld unit or a docking station from
 * one of two product families, and exposes its feature managers and battery state to a view.
 * Activate registers one DetectorSubscriber per family, and detection events only store the
 * descriptor. A caller must then call ConnectDevice to build the instance through the matching
 * factory and fetch its feature interfaces. Dock and undock events from a connected station swap
 * the handheld's managers in and out. Removal and DisconnectDevice release the instance to its
 * factory, clear the cached managers and raise BatteryStatusChanged so listeners reread the
 * cleared state.
 */
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector;
using Peldador.Gen2.PortableMEA.Interfaces;
using Peldador.Gen2.PortableMEA.EasyTymp.Devices;
using Peldador.Gen2.PortableMEA.EasyTymp.Detector;
using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.EventArgsTypes;
using System;
using System.Collections.Generic;
using Peldador.Gen2.PortableMEA.Timpani.Devices;
using Peldador.Gen2.PortableMEA.Timpani.Detector;
using log4net;
using System.Reflection;

namespace PortableMEADetectorTestProject.Models
{
    internal class DeviceModel: IDeviceModel
    {
        public event EventHandler DeviceDetected;
        public event EventHandler DeviceRemoved;
        public event EventHandler BatteryStatusChanged;
        public event EventHandler DeviceDocked;
        public event EventHandler DeviceUndocked;

        static private readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Descriptor of the most recently detected device or docking station. Each detection from
        /// either family overwrites it, and null means nothing is available. ConnectDevice and both
        /// release methods read its model code and serial number.
        /// </summary>
        UniqueDeviceInstanceWithAPIDescriptor m_currentDescriptor;
        /// <summary>
        /// Handheld instance; set only by ConnectDevice for the handheld model codes and cleared by
        /// ReleaseDevice.
        /// </summary>
        private IPortableMEADevice m_device;
        private IDeviceInfo m_deviceInfoManager;
        private IBatteryInfo m_batteryInfoManager;
        private IDockingInfo m_dockingInfoManager;
        /// <summary>
        /// Docking-station instance; set by ConnectDevice for the docking model codes and cleared
        /// by ReleaseDockingDevice.
        /// </summary>
        private IPortableMEADockingDevice m_dockingDevice;
        private IDataTransfer m_dataTransferManager;
        private IAsyncDataTransfer m_asyncDataTransferManager;
        private IDeviceLock m_deviceLockManager;
        private ITympanometrySettings m_tympanometrySettingsManager;
        /// <summary>
        /// Last Charging flag from a battery event; reset to false whenever the battery manager is
        /// dropped.
        /// </summary>
        private bool m_isCharging;

        public bool IsDeviceCharging
        {
            get { return m_isCharging; }
        }

        public int BatteryLevel
        {
            get
            {
                // Returns 0 when no battery manager is held, so callers cannot tell an empty
                // battery from an absent, unconnected or undocked device.
                if (m_batteryInfoManager == null)
                {
                    return 0;
                }
                return m_batteryInfoManager.BatteryStatus.ChargeLevel;
            }
        }

        public bool IsDeviceAvailable 
        {
            get
            {
                // True once a descriptor has been detected, even before ConnectDevice has created
                // or connected anything.
                if(m_currentDescriptor == null)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsDeviceConnected
        {
            get
            {
                // The handheld takes precedence: when one is held its own state decides, and the
                // docking station is checked only when no handheld instance exists.
                if(m_device != null)
                {
                    return m_device.IsConnected;
                }
                return ((m_dockingDevice != null) && m_dockingDevice.IsConnected);
            }
        }

        public IDeviceInfo DeviceInfoManager 
        { 
            get { return m_deviceInfoManager; } 
        }

        public IDockingInfo DockingInfoManager 
        { 
            get { return m_dockingInfoManager; } 
        }

        public IDataTransfer DataTransferManager 
        { 
            // Unlike the other manager properties, this queries the live instances each time
            // rather than the cached field. It asks the handheld first and then the docking
            // station, and is null when neither exists.
            get { return m_device?.GetFeatureInterface<IDataTransfer>() ?? m_dockingDevice?.GetFeatureInterface<IDataTransfer>(); } 
        }

        public IAsyncDataTransfer AsyncDataTransferManager 
        { 
            get { return m_asyncDataTransferManager; } 
        }
        
        public IDeviceLock DeviceLockManager 
        { 
            get { return m_deviceLockManager; } 
        }

        public ITympanometrySettings TympanometrySettingsManager 
        { 
            get { return m_tympanometrySettingsManager; } 
        }

        public DeviceModel()
        {
            m_currentDescriptor = null;
            m_isCharging = false;
        }

        private void OnDeviceDetected(object sender, DeviceUpdatedEventArgs e)
        {
            // The cast requires the detector to supply a UniqueDeviceInstanceWithAPIDescriptor;
            // any other descriptor type throws InvalidCastException here.
            m_currentDescriptor = (UniqueDeviceInstanceWithAPIDescriptor)e.DeviceDescriptor;

            m_log.Debug($"Device found. Modelcode: {m_currentDescriptor.ModelCode}, SerialNumber: {m_currentDescriptor.SerialNumber}, APIVersion: {m_currentDescriptor.APIVersion}");

            DeviceDetected?.Invoke(this, EventArgs.Empty);
        }

        private void OnDeviceRemoved(object sender, DeviceUpdatedEventArgs e)
        {
            UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor = (UniqueDeviceInstanceWithAPIDescriptor)e.DeviceDescriptor;

            m_log.Debug($"Device lost. Modelcode: {deviceDescriptor.ModelCode}, SerialNumber: {deviceDescriptor.SerialNumber}, APIVersion: {deviceDescriptor.APIVersion}");

            // The release must come before the descriptor is cleared, because ReleaseDevice reads
            // its model code and serial number to choose the factory and the instance to dispose.
            if (m_device != null)
            {
                ReleaseDevice();
            }
            m_currentDescriptor = null;
            // Raised before DeviceRemoved so listeners can reread BatteryLevel and
            // IsDeviceCharging after the release above.
            BatteryStatusChanged?.Invoke(this, EventArgs.Empty);
            DeviceRemoved?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Runs when a handheld is placed in the connected docking station. The station's
        /// interfaces for the handheld features are fetched without checking SupportedFeatures and
        /// replace whatever was cached. Battery events are hooked so the charging state follows the
        /// docked unit.
        /// </summary>
        private void OnDeviceDocked(object sender, EventArgs e)
        {
            m_deviceInfoManager = m_dockingDevice.GetFeatureInterface<IDeviceInfo>();
            m_batteryInfoManager = m_dockingDevice.GetFeatureInterface<IBatteryInfo>();
            m_batteryInfoManager.BatteryStatusChanged += OnBatteryStatusChanged;

            m_dataTransferManager = m_dockingDevice.GetFeatureInterface<IDataTransfer>();
            m_asyncDataTransferManager = m_dockingDevice.GetFeatureInterface<IAsyncDataTransfer>();
            m_deviceLockManager = m_dockingDevice.GetFeatureInterface<IDeviceLock>();
            m_tympanometrySettingsManager = m_dockingDevice.GetFeatureInterface<ITympanometrySettings>();

            DeviceDocked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Drops the handheld-related managers but keeps m_dockingInfoManager, which ConnectDevice
        /// obtained for the station itself.
        /// </summary>
        private void OnDeviceUnDocked(object sender, EventArgs e)
        {
            // Unhooking comes before nulling the field; once the reference is gone, the old
            // manager could no longer be detached from OnBatteryStatusChanged.
            m_batteryInfoManager.BatteryStatusChanged -= OnBatteryStatusChanged;
            m_isCharging = false;
            m_batteryInfoManager = null;
            m_deviceInfoManager = null;
            m_dataTransferManager = null;
            m_asyncDataTransferManager = null;
            m_deviceLockManager = null;
            m_tympanometrySettingsManager = null;
            DeviceUndocked?.Invoke(this, EventArgs.Empty);
        }

        private void OnDockingDetected(object sender, DeviceUpdatedEventArgs e)
        {
            m_currentDescriptor = (UniqueDeviceInstanceWithAPIDescriptor)e.DeviceDescriptor;

            m_log.Debug($"Docking found. Modelcode: {m_currentDescriptor.ModelCode}, SerialNumber: {m_currentDescriptor.SerialNumber}, APIVersion: {m_currentDescriptor.APIVersion}");

            // Raises the same DeviceDetected event as a handheld detection, so the event itself
            // does not say which kind was found.
            DeviceDetected?.Invoke(this, EventArgs.Empty);
        }

        private void OnDockingRemoved(object sender, DeviceUpdatedEventArgs e)
        {
            UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor = (UniqueDeviceInstanceWithAPIDescriptor)e.DeviceDescriptor;

            m_log.Debug($"Docking lost. Modelcode: {deviceDescriptor.ModelCode}, SerialNumber: {deviceDescriptor.SerialNumber}, APIVersion: {deviceDescriptor.APIVersion}");
            // As in OnDeviceRemoved, the release uses the descriptor, so it runs before the
            // descriptor is cleared.
            if (m_dockingDevice != null)
            {
                ReleaseDockingDevice();
            }
            m_currentDescriptor = null;

            BatteryStatusChanged?.Invoke(this, EventArgs.Empty);
            DeviceRemoved?.Invoke(this, EventArgs.Empty);
        }

        private void OnBatteryStatusChanged(object sender, BatteryStatusChangedEventArgs e)
        {
            // Only the charging flag is cached. BatteryLevel reads the charge level live from the
            // manager, so the plain event tells listeners to reread both properties.
            m_isCharging = e.BatteryStatus.Charging;
            BatteryStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ReleaseDevice()
        {
            // The factory is picked from the stored descriptor: IM1PA goes to TimpaniFactory and
            // every other code to EasyTympFactory, with the serial number naming the instance to
            // dispose.
            if (m_currentDescriptor.ModelCode == DeviceModelCode.IM1PA)
            {
                TimpaniFactory.Instance.DisposeDevice(m_currentDescriptor.SerialNumber);
            }
            else
            {
                EasyTympFactory.Instance.DisposeDevice(m_currentDescriptor.SerialNumber);
            }

            m_device = null;
            // The battery manager may be null when no battery feature was obtained, hence the
            // check before unhooking.
            if (m_batteryInfoManager != null)
            {
                m_batteryInfoManager.BatteryStatusChanged -= OnBatteryStatusChanged;
            }
            m_batteryInfoManager = null;
            m_deviceInfoManager = null;
            m_dataTransferManager = null;
            m_asyncDataTransferManager = null;
            m_deviceLockManager = null;
            m_tympanometrySettingsManager = null;
            m_isCharging = false;
        }

        private void ReleaseDockingDevice()
        {
            // Dock events are unhooked before disposal, so this model stops receiving them from
            // the released station.
            m_dockingDevice.DeviceDocked -= OnDeviceDocked;
            m_dockingDevice.DeviceUnDocked -= OnDeviceUnDocked;
            m_dockingDevice.DeviceAPIUnsupported -= OnDeviceAPIUnsupported;
            // IM1PB goes to TimpaniFactory and every other code to EasyTympFactory, using the
            // stored serial number.
            if (m_currentDescriptor.ModelCode == DeviceModelCode.IM1PB)
            {
                TimpaniFactory.Instance.DisposeDockingDevice(m_currentDescriptor.SerialNumber);
            }
            else
            {
                EasyTympFactory.Instance.DisposeDockingDevice(m_currentDescriptor.SerialNumber);
            }
            m_dockingDevice = null;

            // The charging flag is reset only together with a battery manager; when none was held
            // it keeps its value.
            if (m_batteryInfoManager != null)
            {
                m_batteryInfoManager.BatteryStatusChanged -= OnBatteryStatusChanged;
                m_batteryInfoManager = null;
                m_isCharging = false;
            }

            m_dockingInfoManager = null;
            m_deviceInfoManager = null;
            m_dataTransferManager = null;
            m_asyncDataTransferManager = null;
            m_deviceLockManager = null;
            m_tympanometrySettingsManager = null;
        }

        private void OnDeviceAPIUnsupported(object sender, DeviceApiUnsupportedEventArgs e)
        {
            m_log.Warn($"Docked device API version {e.ApiVersion} not supported by SDK");
        }

        public void Activate()
        {
            // Each family's detector proxy is limited to USB sniffing before its subscriber is
            // registered.
            EasyTympDetectorProxy.Instance.ConfigureDeviceDetection(new List<DeviceSnifferType> {DeviceSnifferType.USBDevice});

            // The subscriber pairs the family's handheld code with its docking code. All four of
            // its events feed the same handlers as the other family's, so the model follows
            // whichever device was reported last.
            DetectorSubscriber easyTymSubscriber = new DetectorSubscriber(DeviceModelCode.IM1PM, DeviceModelCode.IM1PN);
            easyTymSubscriber.DeviceFound += OnDeviceDetected;
            easyTymSubscriber.DeviceLost += OnDeviceRemoved;
            easyTymSubscriber.DockingFound += OnDockingDetected;
            easyTymSubscriber.DockingLost += OnDockingRemoved;

            EasyTympDetectorProxy.Instance.Subscribe(easyTymSubscriber);

            m_log.Debug("EasyTymp devices detection started");

            TimpaniDetectorProxy.Instance.ConfigureDeviceDetection(new List<DeviceSnifferType> {DeviceSnifferType.USBDevice});

            // IM1PA and IM1PB select the Timpani branches in ConnectDevice and in the release
            // methods.
            DetectorSubscriber timpSubscriber = new DetectorSubscriber(DeviceModelCode.IM1PA, DeviceModelCode.IM1PB);
            timpSubscriber.DeviceFound += OnDeviceDetected;
            timpSubscriber.DeviceLost += OnDeviceRemoved;
            timpSubscriber.DockingFound += OnDockingDetected;
            timpSubscriber.DockingLost += OnDockingRemoved;

            TimpaniDetectorProxy.Instance.Subscribe(timpSubscriber);

            m_log.Debug("Timpani devices detection started");
        }

        public void Deactivate()
        {
            // disconnect any device that remains connected
            if (m_device != null && m_device.IsConnected)
            {
                // Only a connected instance is disconnected and released here; one that is held
                // but no longer connected is left in place, and no events are raised.
                m_device.Disconnect();
                ReleaseDevice();
            }
            if (m_dockingDevice != null && m_dockingDevice.IsConnected)
            {
                m_dockingDevice.Disconnect();
                ReleaseDockingDevice();
            }
        }

        public void ConnectDevice()
        {
            // Requires a detected descriptor; with none, reading its model code throws
            // NullReferenceException. IM1PA and IM1PM create a handheld, IM1PB and IM1PN a docking
            // station, and any other code throws.
            switch (m_currentDescriptor.ModelCode)
            {
                case DeviceModelCode.IM1PA:
                    m_device = TimpaniFactory.Instance.GetDevice(m_currentDescriptor);
                    break;
                case DeviceModelCode.IM1PB:
                    m_dockingDevice = TimpaniFactory.Instance.GetDockingDevice(m_currentDescriptor);
                    break;
                case DeviceModelCode.IM1PM:
                    m_device = EasyTympFactory.Instance.GetDevice(m_currentDescriptor);
                    break;
                case DeviceModelCode.IM1PN:
                    m_dockingDevice = EasyTympFactory.Instance.GetDockingDevice(m_currentDescriptor);
                    break;
                default:
                    throw new InvalidOperationException("Unsupported device model code");
            }

            m_log.Debug("Device instance created");
            // The handheld branch runs whenever a handheld instance is held; otherwise the docking
            // instance is used.
            if (m_device != null)
            {
                try
                {
                    // A failure in Connect or in any feature lookup ends the sequence without an
                    // exception reaching the caller. The instance stays held, and only the
                    // managers fetched before the failure are set.
                    m_device.Connect();
                
                    // Each manager is fetched only when the device lists its interface in
                    // SupportedFeatures; an unlisted feature leaves its field unchanged, which is
                    // null after a release.
                    if (m_device.SupportedFeatures.Contains(typeof(IDeviceInfo)))
                    {
                        m_deviceInfoManager = m_device.GetFeatureInterface<IDeviceInfo>();
                    }
                    if (m_device.SupportedFeatures.Contains(typeof(IBatteryInfo)))
                    {
                        m_batteryInfoManager = m_device.GetFeatureInterface<IBatteryInfo>();
                        // Hooked here and unhooked in ReleaseDevice or ReleaseDockingDevice, so
                        // the model's charging flag tracks this device.
                        m_batteryInfoManager.BatteryStatusChanged += OnBatteryStatusChanged;
                    }
                    if (m_device.SupportedFeatures.Contains(typeof(IDataTransfer)))
                    {
                        m_dataTransferManager = m_device.GetFeatureInterface<IDataTransfer>();
                    }
                    if (m_device.SupportedFeatures.Contains(typeof(IAsyncDataTransfer)))
                    {
                        m_asyncDataTransferManager = m_device.GetFeatureInterface<IAsyncDataTransfer>();
                    }
                    if (m_device.SupportedFeatures.Contains(typeof(IDeviceLock)))
                    {
                        m_deviceLockManager = m_device.GetFeatureInterface<IDeviceLock>();
                    }
                    if (m_device.SupportedFeatures.Contains(typeof(ITympanometrySettings)))
                    {
                        m_tympanometrySettingsManager = m_device.GetFeatureInterface<ITympanometrySettings>();
                    }

                    m_log.Debug("Device connected");

                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Dock events are hooked before Connect. If Connect or a lookup throws, the catch
                // unhooks them, but the docking instance stays held for DisconnectDevice to
                // release.
                m_dockingDevice.DeviceDocked += OnDeviceDocked;
                m_dockingDevice.DeviceUnDocked += OnDeviceUnDocked;
                m_dockingDevice.DeviceAPIUnsupported += OnDeviceAPIUnsupported;
                try
                {
                    m_dockingDevice.Connect();

                    // Obtaining managers for all docking device features
                    if (m_dockingDevice.SupportedFeatures.Contains(typeof(IDockingInfo)))
                    {
                        m_dockingInfoManager = m_dockingDevice.GetFeatureInterface<IDockingInfo>();
                    }
                    if (m_dockingDevice.SupportedFeatures.Contains(typeof(IDeviceInfo)))
                    {
                        m_deviceInfoManager = m_dockingDevice.GetFeatureInterface<IDeviceInfo>();
                    }
                    if (m_dockingDevice.SupportedFeatures.Contains(typeof(IDataTransfer)))
                    {
                        m_dataTransferManager = m_dockingDevice.GetFeatureInterface<IDataTransfer>();
                    }
                    if (m_dockingDevice.SupportedFeatures.Contains(typeof(IAsyncDataTransfer)))
                    {
                        m_asyncDataTransferManager = m_dockingDevice.GetFeatureInterface<IAsyncDataTransfer>();
                    }
                    if (m_dockingDevice.SupportedFeatures.Contains(typeof(IDeviceLock)))
                    {
                        m_deviceLockManager = m_dockingDevice.GetFeatureInterface<IDeviceLock>();
                    }
                    if (m_dockingDevice.SupportedFeatures.Contains(typeof(ITympanometrySettings)))
                    {
                        m_tympanometrySettingsManager = m_dockingDevice.GetFeatureInterface<ITympanometrySettings>();
                    }
                    if (m_dockingDevice.SupportedFeatures.Contains(typeof(IBatteryInfo)))
                    {
                        m_batteryInfoManager = m_dockingDevice.GetFeatureInterface<IBatteryInfo>();
                        m_batteryInfoManager.BatteryStatusChanged += OnBatteryStatusChanged;
                    }
                    m_log.Debug("Docking device connected");
                }
                catch (Exception)
                {
                    m_dockingDevice.DeviceDocked -= OnDeviceDocked;
                    m_dockingDevice.DeviceUnDocked -= OnDeviceUnDocked;
                    m_dockingDevice.DeviceAPIUnsupported -= OnDeviceAPIUnsupported;
                }
            }
        }

        public void DisconnectDevice()
        {
            if(m_device != null)
            {
                try
                {
                    // Errors from Disconnect are swallowed, and the finally block runs the release
                    // anyway, so a failed disconnect still hands the instance back to its factory.
                    m_device.Disconnect();
                }
                catch (Exception)
                {
                }
                finally
                {
                    ReleaseDevice();              
                }
            }
            // Both kinds are handled in one call, so a handheld and a docking station held
            // together are both released.
            if(m_dockingDevice != null)
            {
                try
                {
                    m_dockingDevice.Disconnect();
                }
                catch (Exception)
                {
                }
                finally
                {
                    ReleaseDockingDevice();
                }
            }
            // Raised once after both releases so listeners reread BatteryLevel and
            // IsDeviceCharging, which report 0 and false once the battery manager has been
            // dropped.
            BatteryStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
