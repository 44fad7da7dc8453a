using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Common.Config.TestSettings.Aud.Common;
using Common.Icons;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudModule.Views.AudCommon;
using IAudCore = Common.Interfaces.Core.Aud.IAudCore;
using SuspendUpdate = Common.Interfaces.Core.Common.SuspendUpdate;

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// Dialog for monitor settings; keeps the hardware monitor in sync with the shared
    /// MonitorSettings and, on devices without linked levels, switches a monitor on when its level
    /// changes.
    /// </summary>
    public class MonitorsViewModel : BaseDialogViewModel
    {
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        private readonly MonitorSettings m_settings;
        private IHardwareMonitor m_monitor;

        public MonitorsViewModel(MonitorSettings settings, IHardwareMonitor monitor = null)
        {
            m_settings = settings;
            Settings.PropertyChanged += OnSettingsPropertyChanged;

            m_title = Resources.Montors_String;
            m_icon = new TransducerIcon();

            // Goes through the setter so a monitor passed in is loaded with the current settings
            // straight away.
            Monitor = monitor;
        }

        public IHardwareMonitor Monitor
        {
            get
            {
                return m_monitor;
            }
            set
            {
                // Assigning the same monitor again does not re-push the settings.
                if (value == m_monitor) return;
                m_monitor = value;
                if (m_monitor != null)
                {
                    // All six values are pushed as one suspended update so the device does not
                    // apply a partial configuration.
                    using (new SuspendUpdate(m_monitor))
                    {
                        m_monitor.IsSignalEnabled = Settings.IsMonitoringSignal;
                        m_monitor.SignalLevel = m_settings.SignalLevel;
                        m_monitor.IsMaskingEnabled = Settings.IsMonitoringMasking;
                        m_monitor.MaskingLevel = m_settings.MaskingLevel;
                        m_monitor.IsTalkBackEnabled = Settings.IsMonitoringTalkBack;
                        m_monitor.TalkBackLevel = m_settings.TalkBackLevel;
                    }
                }
                OnPropertyChanged("Monitor");
            }
        }

        [SuppressMessage("ReSharper", "ConvertSwitchToExpression")]
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Changes made while there is no monitor are only kept in the settings; they reach the
            // device when a monitor is assigned.
            if (m_monitor == null) return;
            switch (args.PropertyName)
            {
                case nameof(MonitorSettings.IsMonitoringSignal):
                    m_monitor.IsSignalEnabled = Settings.IsMonitoringSignal;
                    // Without linked levels, masking monitoring cannot stay on once signal
                    // monitoring is off. Setting it here raises another settings change that is
                    // handled by the masking case.
                    if (!HaveLinkedLevels && !Settings.IsMonitoringSignal) Settings.IsMonitoringMasking = false;
                    break;
                case nameof(MonitorSettings.IsMonitoringMasking):
                    m_monitor.IsMaskingEnabled = Settings.IsMonitoringMasking;
                    break;
                case nameof(MonitorSettings.SignalLevel):
                    // Moving a level implies the operator wants to hear that source, so its
                    // monitoring is turned on first. Setting the flag re-enters this handler
                    // through the flag's own case before the level is sent.
                    if (!HaveLinkedLevels) Settings.IsMonitoringSignal = true;
                    m_monitor.SignalLevel = m_settings.SignalLevel;
                    break;
                case nameof(MonitorSettings.MaskingLevel):
                    if (!HaveLinkedLevels) Settings.IsMonitoringMasking = true;
                    m_monitor.MaskingLevel = m_settings.MaskingLevel;
                    break;
                case nameof(MonitorSettings.IsMonitoringTalkBack):
                    m_monitor.IsTalkBackEnabled = Settings.IsMonitoringTalkBack;
                    break;
                case nameof(MonitorSettings.TalkBackLevel):
                    if (!HaveLinkedLevels) Settings.IsMonitoringTalkBack = true;
                    m_monitor.TalkBackLevel = m_settings.TalkBackLevel;
                    break;
            }
        }

        /// <summary>
        /// Both capability checks read m_monitor without a null check, so they may only be
        /// evaluated when a monitor is assigned.
        /// </summary>
        public bool HaveLinkedLevels => (m_monitor.Capabilities & MonitorCapabilities.LinkedLevel) == MonitorCapabilities.LinkedLevel;
        public bool HaveMaskingLevel => (m_monitor.Capabilities & MonitorCapabilities.Masking) == MonitorCapabilities.Masking;
        public MonitorSettings Settings => m_settings;

        protected override FrameworkElement GenerateView()
        {
            return new MonitorView(this);
        }
    }
}
