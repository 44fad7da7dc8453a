/*
 * Watches WMI for modifications of Win32_LogicalDisk instances whose DriveType is 5, and raises
 * CdInserted with the disk's volume name. The constructor builds the query and starts the watcher
 * at once, so events can arrive before any handler subscribes. Dispose stops the watcher.
 */
using System;
using System.Management;
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class CdHelper : IDisposable
    {
        private readonly ManagementEventWatcher m_watcher;

        public CdHelper()
        {
            ConnectionOptions connectionOptions = new ConnectionOptions 
            {EnablePrivileges = true};
            ManagementScope managementScope = new ManagementScope(@"root\CIMV2", connectionOptions);
            // WithinInterval makes WMI poll for changes once per second, so an event can lag the
            // change by up to a second.
            WqlEventQuery wqlEventQuery = new WqlEventQuery
            {
                EventClassName = "__InstanceModificationEvent",
                WithinInterval = new TimeSpan(0, 0, 1),
                Condition = "TargetInstance ISA 'Win32_LogicalDisk' and TargetInstance.DriveType = 5"
            };
            m_watcher = new ManagementEventWatcher(managementScope, wqlEventQuery);
            m_watcher.EventArrived += CDREventArrived;
            m_watcher.Start();
        }

        private void CDREventArrived(object sender, EventArrivedEventArgs e)
        {
            PropertyData targetInstance = e.NewEvent.Properties["TargetInstance"];
            if (targetInstance != null)
            {
                ManagementBaseObject managementBaseObject = targetInstance.Value as ManagementBaseObject;
                // A modification that leaves VolumeName null raises nothing, so handlers always
                // receive a non-null name.
                if (managementBaseObject != null && managementBaseObject.Properties["VolumeName"].Value != null)
                {
                    // This runs on the watcher's background thread, so handlers that touch UI must
                    // marshal to the dispatcher.
                    CdInserted?.Invoke((string)managementBaseObject.Properties["VolumeName"].Value);
                }
            }
        }

        public event Action<string> CdInserted;
        #region Implementation of IDisposable

        public void Dispose()
        {
            // Stopping ends the subscription, so CdInserted no longer fires.
            m_watcher?.Stop();
        }

        #endregion
    }
}
