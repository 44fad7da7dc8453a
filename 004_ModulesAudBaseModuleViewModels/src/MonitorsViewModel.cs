/*
 * Keeps a hardware monitor's signal, masking and talk-back switches and levels in step with a
 * MonitorSettings object shown in a dialog. The whole set of settings is pushed to the monitor
 * when a monitor is assigned or the view model is activated. Single values are pushed from the
 * settings' PropertyChanged handler. Each switch the monitor receives is the setting combined with
 * a disable flag, so DisableSignals and DisableTalkBack can silence channels without changing the
 * settings. On monitors without linked levels, the handler also edits the settings: moving a level
 * switches that channel's monitoring on, and turning the signal off turns masking off.
 */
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
    public class MonitorsViewModel : BaseDialogViewModel
    {
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        private readonly MonitorSettings m_settings;
        private IHardwareMonitor m_monitor;
        private bool m_isActive;
        private bool m_disableSignals;
        private bool m_disableTalkBack;

        public MonitorsViewModel(MonitorSettings settings, IHardwareMonitor monitor = null)
        {
            m_settings = settings;
            // Subscribed once for the object's lifetime. Changes made while no monitor is assigned
            // are not forwarded, but ApplySettings pushes the current values as soon as a monitor
            // is set.
            Settings.PropertyChanged += OnSettingsPropertyChanged;

            m_title = Resources.Montors_String;
            m_icon = new TransducerIcon();

            // Goes through the property so a non-null monitor gets the settings at once. A null
            // monitor equals the initial field value, so the setter returns early and nothing is
            // applied or raised.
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
                if (value == m_monitor) return;
                m_monitor = value;
                // Applied before the notification, so listeners see a monitor that already carries
                // the settings.
                ApplySettings();
                OnPropertyChanged("Monitor");
            }
        }

        private void ApplySettings()
        {
            if (m_monitor != null)
            {
                // All six values are written inside one SuspendUpdate scope on the monitor, which
                // is disposed after the last write.
                using (new SuspendUpdate(m_monitor))
                {
                    m_monitor.IsSignalEnabled = IsSignalMonitored;
                    m_monitor.SignalLevel = m_settings.SignalLevel;
                    m_monitor.IsMaskingEnabled = IsMaskingMonitored;
                    m_monitor.MaskingLevel = m_settings.MaskingLevel;
                    m_monitor.IsTalkBackEnabled = IsTalkBackMonitored;
                    m_monitor.TalkBackLevel = m_settings.TalkBackLevel;
                }
            }
        }

        /// <summary>
        /// Set while a dialog that works with the monitor is open; activation gives the monitor the
        /// settings again, since another module may have changed it meanwhile.
        /// </summary>
        public bool IsActive
        {
            get => m_isActive;
            set
            {
                // Settings are re-applied only on the change to true; deactivating, or setting the
                // same value, leaves the monitor untouched.
                if (SetProperty(value, ref m_isActive) && value)
                    ApplySettings();
            }
        }

        /// <summary>
        /// Keeps the signal and masking monitors off whatever the settings say (the tester must not
        /// hear whether a signal is presented).
        /// </summary>
        public bool DisableSignals
        {
            get => m_disableSignals;
            set
            {
                // Only the two enable flags are written; the levels on the monitor are not
                // rewritten.
                if (SetProperty(value, ref m_disableSignals) && m_monitor != null)
                {
                    m_monitor.IsSignalEnabled = IsSignalMonitored;
                    m_monitor.IsMaskingEnabled = IsMaskingMonitored;
                }
            }
        }

        /// <summary>
        /// Keeps the talk-back monitor off whatever the settings say.
        /// </summary>
        public bool DisableTalkBack
        {
            get => m_disableTalkBack;
            set
            {
                if (SetProperty(value, ref m_disableTalkBack) && m_monitor != null)
                    m_monitor.IsTalkBackEnabled = IsTalkBackMonitored;
            }
        }

        /// <summary>
        /// Example: IsMonitoringSignal true with DisableSignals true gives false, so the monitor's
        /// signal switch stays off while the setting keeps its value.
        /// </summary>
        private bool IsSignalMonitored => Settings.IsMonitoringSignal && !m_disableSignals;
        private bool IsMaskingMonitored => Settings.IsMonitoringMasking && !m_disableSignals;
        private bool IsTalkBackMonitored => Settings.IsMonitoringTalkBack && !m_disableTalkBack;

        [SuppressMessage("ReSharper", "ConvertSwitchToExpression")]
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (m_monitor == null) return;
            switch (args.PropertyName)
            {
                case nameof(MonitorSettings.IsMonitoringSignal):
                    m_monitor.IsSignalEnabled = IsSignalMonitored;
                    // Without linked levels, switching the signal off also clears masking
                    // monitoring in the settings. The monitor's masking switch is not written here
                    // but in the IsMonitoringMasking case.
                    if (!HaveLinkedLevels && !Settings.IsMonitoringSignal) Settings.IsMonitoringMasking = false;
                    break;
                case nameof(MonitorSettings.IsMonitoringMasking):
                    m_monitor.IsMaskingEnabled = IsMaskingMonitored;
                    break;
                case nameof(MonitorSettings.SignalLevel):
                    // Unless the monitor links its levels, moving a level turns that channel's
                    // monitoring on in the settings before the level reaches the monitor.
                    if (!HaveLinkedLevels) Settings.IsMonitoringSignal = true;
                    m_monitor.SignalLevel = m_settings.SignalLevel;
                    break;
                case nameof(MonitorSettings.MaskingLevel):
                    if (!HaveLinkedLevels) Settings.IsMonitoringMasking = true;
                    m_monitor.MaskingLevel = m_settings.MaskingLevel;
                    break;
                case nameof(MonitorSettings.IsMonitoringTalkBack):
                    m_monitor.IsTalkBackEnabled = IsTalkBackMonitored;
                    break;
                case nameof(MonitorSettings.TalkBackLevel):
                    if (!HaveLinkedLevels) Settings.IsMonitoringTalkBack = true;
                    m_monitor.TalkBackLevel = m_settings.TalkBackLevel;
                    break;
            }
        }

        /// <summary>
        /// True only when every bit of LinkedLevel is set in the current monitor's Capabilities.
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
