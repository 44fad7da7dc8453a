using System;
using System.Management;
using System.Reflection;
using System.Threading;
using Peldador.Gen2.Detector.EventArgTypes;
using Peldador.Gen2.Detector.Interfaces;
using log4net;

namespace Peldador.Gen2.Detector.Sniffers
{
    /// <summary>
    /// Includes the logic to detect the connection and disconnection of DFUs.
    /// </summary>
    internal sealed class USBStorageSniffer : BaseSniffer, IDisposable
    {
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Tracks whether Dispose has been called.
        /// </summary>
        private bool m_disposedValue;

        /// <summary>
        /// Event watcher for new usb devices.
        /// </summary>
        private ManagementEventWatcher m_usbInsertWatcher;

        /// <summary>
        /// Event watcher for removed usb devices.
        /// </summary>
        private ManagementEventWatcher m_usbRemoveWatcher;

        /// <summary>
        /// This Interface Type corresponds with the usb bus, and the devices connected to it.
        /// </summary>
        private const string DEVICE_INTERFACE_TYPE = "USB";

        internal USBStorageSniffer(object detectorLock)
            : base(detectorLock)
        {
        }

        /// <summary>
        /// Starts the WMI watchers. At least one agent must be registered first, otherwise
        /// InvalidOperationException is thrown; failures inside the watcher setup are only logged.
        /// </summary>
        public override void StartDetection()
        {
            lock (m_lock)
            {
                if (m_agents.Count == 0)
                {
                    throw new InvalidOperationException("Unable to start DFUs detection. Agents list is empty");
                }
            }

            InitUSBSense();
        }

        /// <summary>
        /// Registers an agent in the sniffer in order to receive notification of the events it listens to
        /// If the listener is already registered, the call will silently return.
        /// </summary>
        /// <param name="agent">The agent to be registered.</param>
        public override void AddAgent(ISnifferAgent agent)
        {
            lock (m_lock)
            {
                base.AddAgent(agent);
                try
                {
                    // Check if RVP is already connected otherwise it won't be aware of any previously connected DFUs.
                    m_log.Info("Detecting any DFUs already connected to the pc with the agent " + agent.GetType().Name);
                    // The lock is held for the whole enumeration, so the insert and remove
                    // handlers, which take the same lock, cannot notify any agent until the new
                    // agent has seen every drive already connected.
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType = 'USB'")) {
                        foreach (ManagementObject device in searcher.Get())
                        {
                            ((IUSBSnifferAgent)agent).ProcessConnectedDevice(device);
                        }
                    }

                    return;
                }
                catch (Exception e)
                {
                    m_log.Error("Exception enumerating DFUs", e);
                }
            }
        }

        /// <summary>
        /// Delays the base connect notification; see the sleep below.
        /// </summary>
        protected override void OnDeviceConnected(object sender, DeviceInstanceEventArgs e)
        {
            // Every connect notification reaches the base handler 2 seconds late, and the calling
            // thread is blocked for that time.
            System.Threading.Thread.Sleep(2000);
            base.OnDeviceConnected(sender, e);
        }

        /// <summary>
        /// Initializes and starts the USBSense functionality.
        /// </summary>
        /// <remarks>Exception will be swallowed after logging its occurrence in the log file because there is
        /// no reason to interrupt the process of checking the connection/disconnection of the device</remarks>
        private void InitUSBSense()
        {
            m_log.Info("Starting to listen for changes in the DFUs connected to the bus");
            // EnablePrivileges is set on the scope shared by both watchers.
            var scope = new ManagementScope("root\\CIMV2") {Options = {EnablePrivileges = true}};

            try
            {
                // WMI is polled every second for any Win32_DiskDrive creation; non-USB drives also
                // raise this event and are filtered out in the handler.
                var insertQuery = new WqlEventQuery
                {
                    EventClassName = "__InstanceCreationEvent",
                    WithinInterval = new TimeSpan(0, 0, 1),
                    Condition = @"TargetInstance ISA 'Win32_DiskDrive'"
                };

                m_usbInsertWatcher = new ManagementEventWatcher(scope, insertQuery);
                // The handler is attached before Start so that no early event is missed.
                m_usbInsertWatcher.EventArrived += DeviceInsertedEvent;
                m_usbInsertWatcher.Start();

                var removeQuery = new WqlEventQuery
                {
                    EventClassName = "__InstanceDeletionEvent",
                    WithinInterval = new TimeSpan(0, 0, 1),
                    Condition = @"TargetInstance ISA 'Win32_DiskDrive'"
                };

                m_usbRemoveWatcher = new ManagementEventWatcher(scope, removeQuery);
                m_usbRemoveWatcher.EventArrived += DeviceRemovedEvent;
                m_usbRemoveWatcher.Start();
            }
            catch(Exception e)
            {
                m_log.Warn("Error initializing USB sense. Users will not be notified of dis/connection events for the DFUs.", e);
            }
        }

        /// <summary>
        /// Manages the 'on insert' event for USB devices.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>Exceptions will be swallowed after logging its occurrence in the log file
        /// because there is no reason to interrupt the process of checking the connection/disconnection of the device</remarks>
        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            //A new event has arrived so there might be a DFU connected.
            lock (m_lock)
            {
                // Any failure is logged and swallowed so that the WMI watcher keeps delivering
                // later events.
                try
                {
                    var instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                    // A drive without an InterfaceType throws here; the catch logs it and this
                    // event is dropped.
                    var interfaceType = instance["InterfaceType"].ToString();
                    if (string.Equals(interfaceType, DEVICE_INTERFACE_TYPE, StringComparison.OrdinalIgnoreCase))
                    {
                        // All USB disk drives are enumerated again, not just the inserted one, so
                        // each agent is handed every connected USB drive on every insertion and
                        // must tolerate devices it has already seen.
                        using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType = 'USB'")) {
                            //A new device connected to the usb bus. We check if it is a DFU by enumerating all the devices currently connected.
                            foreach (ManagementObject device in searcher.Get())
                            {
                                //Push the processing to all the agents which might be interested.
                                foreach (var agent in m_agents)
                                {
                                    ((IUSBSnifferAgent)agent).ProcessConnectedDevice(device);
                                }
                            }
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    m_log.Error("Unexpected exception:", ex);
                }
            }
        }

        /// <summary>
        /// Manages the 'on remove' event for USB devices.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>Exceptions will be swallowed after logging its occurrence in the log file
        /// because there is no reason to interrupt the process of checking the connection/disconnection of the device</remarks>
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            //A device was disconnected from the usb bus, we have to notify the agents if it is a DFU.
            lock (m_lock)
            {
                // Same rule as for insertion: a failure is logged and later events are still
                // handled.
                try
                {
                    // On a deletion event the drive can no longer be queried, so the
                    // TargetInstance snapshot carried by the event is what the agents receive.
                    var instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                    var interfaceType = instance["InterfaceType"].ToString();
                    if (string.Equals(interfaceType, DEVICE_INTERFACE_TYPE, StringComparison.OrdinalIgnoreCase))
                    {
                        //Push the processing to all the agents which might be interested.
                        foreach (var agent in m_agents)
                        {
                            ((IUSBSnifferAgent)agent).ProcessDisconnectedDevice(instance);
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    m_log.Error("Unexpected exception:", ex);
                }
            }
        }

        /// <summary>
        /// Stops the USBSense functionality.
        /// </summary>
        private void StopUSBSense()
        {
            m_log.Info("Stopping to listen for changes in the DFUs connected to the bus");
            // Each watcher is stopped in its own try, so a failure on one does not leave the other
            // running. Each field is nulled afterwards, so a second call does nothing.
            if (m_usbInsertWatcher != null)
            {
                try
                {
                    // The watcher is stopped before the handler is detached and the watcher
                    // disposed.
                    m_usbInsertWatcher.Stop();
                    m_usbInsertWatcher.EventArrived -= DeviceInsertedEvent;
                    m_usbInsertWatcher.Dispose();
                    m_usbInsertWatcher = null;
                }
                catch (Exception e)
                {
                    m_log.Error("Error trying to stop usb insertion sense: " + e.Message, e);
                }
            }
            
            if (m_usbRemoveWatcher != null)
            {
                try
                {
                    m_usbRemoveWatcher.Stop();
                    m_usbRemoveWatcher.EventArrived -= DeviceRemovedEvent;
                    m_usbRemoveWatcher.Dispose();
                    m_usbRemoveWatcher = null;
                }
                catch (Exception e)
                {
                    m_log.Error("Error trying to stop usb removal sense: " + e.Message, e);
                }
            }
        }

        private void Dispose(bool disposing)
        {
            // The flag makes StopUSBSense run at most once, however many times Dispose is called.
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects)
                    StopUSBSense();
                }

                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
