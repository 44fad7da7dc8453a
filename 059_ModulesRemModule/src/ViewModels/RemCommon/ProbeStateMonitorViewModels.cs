/*
 * Shows each ear's probe state from one shared probe state monitor. The outer class builds one
 * view model per ear over the same monitor. Through IsActive it subscribes to the monitor's
 * StateChanged event, and each event refreshes the panel of every ear it names. The per-ear class
 * keeps no copies of the state: its properties ask the monitor on every read, so a refresh only
 * raises change notifications that make bindings read again.
 */
using System;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The probe states of both ears, read from the probe state monitor of the REM hardware while
    /// active.
    /// </summary>
    public class ProbeStateMonitorViewModels : PropertyChangeHelper
    {
        private readonly IRemProbeStateMonitor m_monitor;
        private bool m_isActive;

        public ProbeStateMonitorViewModels(IRemProbeStateMonitor monitor)
        {
            m_monitor = monitor;
            LeftProbeStateMonitor = new ProbeStateMonitorViewModel(monitor, Earside.Left);
            RightProbeStateMonitor = new ProbeStateMonitorViewModel(monitor, Earside.Right);
        }

        public ProbeStateMonitorViewModel LeftProbeStateMonitor { get; }
        public ProbeStateMonitorViewModel RightProbeStateMonitor { get; }

        /// <summary>While active, the states follow the monitor's changes.</summary>
        public bool IsActive
        {
            get => m_isActive;
            set
            {
                if (!SetProperty(value, ref m_isActive)) return;
                // The handler is removed before the inactive check so there is never more than one
                // subscription. Turning off drops it, and turning on first drops any earlier one,
                // since removing a handler that is not attached does nothing. When SetProperty
                // returns false for an unchanged value, all of this is skipped.
                m_monitor.StateChanged -= OnStateChanged;
                if (!m_isActive) return;
                m_monitor.StateChanged += OnStateChanged;
                // Changes made while inactive were not followed, so both ears are read once on
                // activation.
                LeftProbeStateMonitor.Update();
                RightProbeStateMonitor.Update();
            }
        }

        private void OnStateChanged(IRemProbeStateMonitor.StateChange state, Earside earside, IRemProbeStateMonitor monitor)
        {
            // An earside that includes both ears refreshes both panels from one event.
            if (earside.Includes(Earside.Left)) LeftProbeStateMonitor.Update();
            if (earside.Includes(Earside.Right)) RightProbeStateMonitor.Update();
        }
    }

    /// <summary>
    /// The state of one ear's probe: connection, readiness, calibration, serial and battery.
    /// </summary>
    public class ProbeStateMonitorViewModel : PropertyChangeHelper
    {
        private readonly IRemProbeStateMonitor m_monitor;
        private bool m_isDisabled;

        public ProbeStateMonitorViewModel(IRemProbeStateMonitor monitor, Earside earside)
        {
            m_monitor = monitor;
            Earside = earside;
        }

        public Earside Earside { get; }
        public bool IsConnected => m_monitor.IsConnected(Earside);
        public bool IsReady => m_monitor.IsReady(Earside);
        public bool? IsCalibrated => m_monitor.IsCalibrated(Earside);
        public string Serial => m_monitor.GetSerial(Earside);
        public int? BatteryCharge => m_monitor.GetBatteryCharge(Earside);

        /// <summary>Set while a test uses the other probe only.</summary>
        public bool IsDisabled
        {
            get => m_isDisabled;
            set => SetProperty(value, ref m_isDisabled);
        }

        /// <summary>Reads the probe's state again.</summary>
        public void Update()
        {
            // The getters query the monitor directly, so these notifications make bindings pick up
            // the current state without storing anything here.
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(IsReady));
            OnPropertyChanged(nameof(IsCalibrated));
            OnPropertyChanged(nameof(Serial));
            OnPropertyChanged(nameof(BatteryCharge));
        }
    }
}
