/*
 * Tracks USB devices through WMI and hands them to the registered agents, each treated as an
 * IUSBSnifferAgent. Adding an agent first feeds it every Win32_USBControllerDevice already
 * present. StartDetection then subscribes two WMI event watchers, one for creation and one for
 * deletion of those instances, and their handlers forward the affected instance to all agents. All
 * agent traffic is serialized on the shared detector lock, and Dispose stops and releases both
 * watchers.
 */
using Peldador.Gen2.Detector.EventArgTypes;
using Peldador.Gen2.Detector.Interfaces;
using log4net;
using System;
using System.Management;
using System.Reflection;
using System.Threading;

namespace Peldador.Gen2.Detector.Sniffers
{
    internal sealed class USBDevicesSniffer : BaseSniffer, IDisposable
    {
        private static readonly ILog m_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private bool m_disposedValue;

        private ManagementEventWatcher m_usbInsertWatcher;
        private ManagementEventWatcher m_usbRemoveWatcher;

        internal USBDevicesSniffer(object detectorLock) : base(detectorLock)
        {
        }

        public override void StartDetection()
        {
            lock (m_lock)
            {
                // Detection needs at least one agent, so AddAgent must be called before
                // StartDetection; otherwise InvalidOperationException is thrown and no watcher is
                // created.
                if (m_agents.Count == 0)
                {
                    throw new InvalidOperationException("Unable to start USB device detection. Agents list is empty");
                }
            }

            InitUSBSense();
        }

        public override void AddAgent(ISnifferAgent agent)
        {
            lock (m_lock)
            {
                base.AddAgent(agent);

                // Only the agent just added is given the current devices, so an agent added later
                // still learns about devices plugged in before it; an enumeration failure is
                // logged and the agent stays registered.
                try
                {
                    m_log.Info("Detecting any USB device already connected to the pc with the agent " + agent.GetType().Name);

                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice"))
                    {
                        // Query instances of USB devices
                        foreach (ManagementObject instance in searcher.Get())
                        {
                            ((IUSBSnifferAgent)agent).ProcessConnectedDevice(instance);
                        }
                    }
                }
                catch (Exception ep)
                {
                    m_log.Error("Exception enumerating USB devices", ep);
                }
            }
        }

        protected override void OnDeviceConnected(object sender, DeviceInstanceEventArgs e)
        {
            // Blocks the calling thread for 2 seconds before the base class handles the
            // connection.
            Thread.Sleep(2000);

            base.OnDeviceConnected(sender, e);
        }

        private void InitUSBSense()
        {
            m_log.Info("Starting to listen for changes in the USB peripherals connected to the bus");

            // Both watchers share this root\CIMV2 scope with privileges enabled.
            var scope = new ManagementScope(@"root\CIMV2");
            scope.Options.EnablePrivileges = true;

            try
            {
                WqlEventQuery q = new WqlEventQuery();
                q.EventClassName = "__InstanceCreationEvent";
                // A WithinInterval of one second makes WMI poll for new instances, so an insertion
                // may be reported up to about a second late; the removal query below works the
                // same way.
                q.WithinInterval = new TimeSpan(0, 0, 1);
                q.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                m_usbInsertWatcher = new ManagementEventWatcher(scope, q);
                m_usbInsertWatcher.EventArrived += new EventArrivedEventHandler(DeviceInsertedEvent);
                m_usbInsertWatcher.Start();

                WqlEventQuery q2 = new WqlEventQuery();
                q2.EventClassName = "__InstanceDeletionEvent";
                q2.WithinInterval = new TimeSpan(0, 0, 1);
                q2.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                m_usbRemoveWatcher = new ManagementEventWatcher(scope, q2);
                m_usbRemoveWatcher.EventArrived += new EventArrivedEventHandler(DeviceRemovedEvent);
                m_usbRemoveWatcher.Start();
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the insert watcher may already be running
                // while the remove watcher stays null, and detection carries on without removal
                // events.
                m_log.Warn(
                    "Error initializing USB sense. Users will not be notified of dis/connection events for the instruments.",
                    ex);
            }
        }

        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            lock (m_lock)
            {
                try
                {
                    // TargetInstance holds the Win32_USBControllerDevice instance that was
                    // created; because the try encloses the loop, an exception from one agent
                    // stops delivery of this event to the agents after it.
                    ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];

                    foreach (var agent in m_agents)
                    {
                        ((IUSBSnifferAgent)agent).ProcessConnectedDevice(instance);
                    }
                }
                catch (Exception ex)
                {
                    m_log.Error("Unexpected exception:", ex);
                }
            }
        }

        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            lock (m_lock)
            {
                try
                {
                    // Same delivery as for insertions, but with the deleted instance and
                    // ProcessDisconnectedDevice.
                    ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];

                    foreach (var agent in m_agents)
                    {
                        ((IUSBSnifferAgent)agent).ProcessDisconnectedDevice(instance);
                    }
                }
                catch (Exception ex)
                {
                    m_log.Error("Unexpected exception:", ex);
                }
            }
        }

        private void StopUSBSense()
        {
            m_log.Info("Stopping to listen for changes in the USB peripherals connected to the bus");

            // Each watcher is stopped, unsubscribed, disposed and nulled on its own, so a failure
            // with the first does not keep the second from being stopped; a watcher that was never
            // created is skipped.
            if (m_usbInsertWatcher != null)
            {
                try
                {
                    m_usbInsertWatcher.Stop();
                    m_usbInsertWatcher.EventArrived -= new EventArrivedEventHandler(DeviceInsertedEvent);
                    m_usbInsertWatcher.Dispose();
                    m_usbInsertWatcher = null;
                }
                catch (Exception ex)
                {
                    m_log.Error("Error trying to stop usb insertion sense: " + ex.Message, ex);
                }
            }

            if (m_usbRemoveWatcher != null)
            {
                try
                {
                    m_usbRemoveWatcher.Stop();
                    m_usbRemoveWatcher.EventArrived -= new EventArrivedEventHandler(DeviceRemovedEvent);
                    m_usbRemoveWatcher.Dispose();
                    m_usbRemoveWatcher = null;
                }
                catch (Exception ex)
                {
                    m_log.Error("Error trying to stop usb removal sense: " + ex.Message, ex);
                }
            }
        }

        private void Dispose(bool disposing)
        {
            // Releasing the WMI watchers is the only cleanup; m_disposedValue makes any later call
            // do nothing.
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    StopUSBSense();
                }

                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
