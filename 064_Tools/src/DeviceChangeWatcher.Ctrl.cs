/*
 * Watches Plug and Play devices through WMI and batches their changes: two event watchers, for
 * created and for deleted Win32_PnPEntity instances, add each device to a shared control object
 * and restart a one-shot timer, so the timer handler runs only once the check interval passes with
 * no new change. Destroy stops the watchers, then the timer. MatchDevices compares device ids by
 * USB vendor, product and interface.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;
using System.Timers;

namespace Tools
{
    /// <summary>
    /// Rest of DeviceChangeWatcher: WMI reports plug and unplug of devices; the changes are
    /// collected and reported together once no further change came for the check interval.
    /// </summary>
    public unsafe partial class DeviceChangeWatcher
    {
        /// <summary>
        /// The WMI handlers and Destroy lock on this object before touching the timer or the lists.
        /// </summary>
        private class DeviceChangeCtrl
        {
            public Timer m_timer;
            /// <summary>
            /// Whether the latest change was an arrival (true) or a removal (false).
            /// </summary>
            public bool m_state;
            public List<Device> m_inserted = new List<Device>();
            public List<Device> m_removed = new List<Device>();
            public ManagementEventWatcher m_insertWatcher;
            public ManagementEventWatcher m_removeWatcher;
        }

        private void Init(int checkIntervalMs)
        {
            DeviceChangeCtrl ctrl = new DeviceChangeCtrl();
            // With AutoReset off the timer fires once per quiet interval rather than repeatedly.
            ctrl.m_timer = new Timer(checkIntervalMs) { AutoReset = false };
            ctrl.m_timer.Elapsed += OnTimerEvent;
            m_ctrl = ctrl;

            ctrl.m_insertWatcher = Watch(ctrl, "__InstanceCreationEvent", true);
            ctrl.m_removeWatcher = Watch(ctrl, "__InstanceDeletionEvent", false);
        }

        private ManagementEventWatcher Watch(DeviceChangeCtrl ctrl, string eventClass, bool arrived)
        {
            // WITHIN 1 makes WMI poll for the instances once a second, so a change can arrive up
            // to a second late.
            ManagementEventWatcher watcher = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM " + eventClass + " WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'"));
            watcher.EventArrived += (sender, e) =>
            {
                ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                Device device = new Device { Name = instance["Name"] as string, Id = instance["DeviceID"] as string };
                lock (ctrl)
                {
                    (arrived ? ctrl.m_inserted : ctrl.m_removed).Add(device);
                    ctrl.m_state = arrived;
                    // Each change starts the interval again, so a burst is reported once.
                    ctrl.m_timer.Stop();
                    ctrl.m_timer.Start();
                }
            };
            watcher.Start();
            return watcher;
        }

        private void Destroy()
        {
            DeviceChangeCtrl ctrl = (DeviceChangeCtrl)m_ctrl;
            if (ctrl == null)
                return;
            // Cleared first, so a second Destroy returns at once.
            m_ctrl = null;

            foreach (ManagementEventWatcher watcher in new[] { ctrl.m_insertWatcher, ctrl.m_removeWatcher })
            {
                if (watcher != null)
                {
                    watcher.Stop();
                    watcher.Dispose();
                }
            }
            // The lock waits out a handler that is restarting the timer before the timer is
            // disposed.
            lock (ctrl)
            {
                ctrl.m_timer.Stop();
                ctrl.m_timer.Dispose();
            }
        }

        /// <summary>
        /// Identical ids (also two nulls) match. Otherwise both must name the same USB vendor and
        /// product; an interface number is compared only when both ids have one.
        /// </summary>
        public static bool MatchDevices(string deviceId1, string deviceId2)
        {
            if (string.Equals(deviceId1, deviceId2, StringComparison.OrdinalIgnoreCase))
                return true;
            // Past the equality check, a null id never matches a non-null one.
            if (deviceId1 == null || deviceId2 == null)
                return false;

            Match match1 = s_usbId.Match(deviceId1);
            Match match2 = s_usbId.Match(deviceId2);
            if (!match1.Success || !match2.Success)
                return false;

            // Example: USB\VID_1234&PID_ABCD&MI_00 and USB\VID_1234&PID_ABCD match, since only one
            // has an interface number; MI_00 against MI_01 would not.
            return string.Equals(match1.Groups[1].Value, match2.Groups[1].Value, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(match1.Groups[2].Value, match2.Groups[2].Value, StringComparison.OrdinalIgnoreCase) &&
                   (!match1.Groups[3].Success || !match2.Groups[3].Success ||
                    string.Equals(match1.Groups[3].Value, match2.Groups[3].Value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Groups 1 and 2 take the four hex digits of vendor and product, group 3 the optional
        /// interface; the match may start anywhere in the id and ignores case.
        /// </summary>
        private static readonly Regex s_usbId = new Regex(@"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})(?:&MI_([0-9A-F]{2}))?", RegexOptions.IgnoreCase);
    }
}
