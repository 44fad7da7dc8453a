/*
 * Keeps an IMonitor's signal, masking and talk-back levels in step with a MonitorSettings object
 * for a dialog. The constructor subscribes to the settings' PropertyChanged. Whenever a monitor is
 * assigned, the current settings are pushed to it at once, and after that the handler mirrors each
 * settings change. A level is sent as configured only while its monitoring flag is set; otherwise
 * the monitor's own minimum for that level is used. The signal flag governs both the signal level
 * and the masking level.
 */
using System.ComponentModel;
using System.Windows;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Setup;
using Modules.AudModule.Views.Common;

namespace Modules.AudModule.ViewModels.Common
{
    public class MonitorsViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Same object that Settings returns; its stored levels are the values pushed to the
        /// monitor.
        /// </summary>
        private readonly MonitorSettings m_settings;
        /// <summary>
        /// May be null, in which case the settings handler returns at once and levels are only
        /// applied when a monitor is assigned.
        /// </summary>
        private IMonitor m_monitor;

        public MonitorsViewModel(MonitorSettings settings, IMonitor monitor = null) 
        {
            m_settings = settings;
            Settings.PropertyChanged += OnSettingsPropertyChanged;
            m_title = Resources.Montors_String;
            m_icon = new TransducerIcon();
            // Goes through the setter, so a monitor passed in gets the current levels immediately,
            // while a null argument leaves nothing to apply.
            Monitor = monitor;
        }

        public IMonitor Monitor
        {
            get { return m_monitor; }
            set
            {
                if (value == m_monitor) return;
                m_monitor = value;
                if (m_monitor != null)
                {
                    // The three levels are written inside one SuspendUpdate scope, which ends when
                    // the using block disposes it.
                    using (new SuspendUpdate(m_monitor))
                    {
                        // Example: with IsMonitoringSignal false the monitor gets SignalLevelMin
                        // and MaskingLevelMin, whatever levels are stored in the settings.
                        m_monitor.SignalLevel = Settings.IsMonitoringSignal ? m_settings.SignalLevel: m_monitor.SignalLevelMin;
                        m_monitor.MaskingLevel = Settings.IsMonitoringSignal ? m_settings.MaskingLevel : m_monitor.MaskingLevelMin;
                        m_monitor.TalkBackLevel = Settings.IsMonitoringTalkBack ? m_settings.TalkBackLevel : m_monitor.TalkBackLevelMin;
                    }
                }
                OnPropertyChanged();
            }
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (m_monitor == null) return;
            switch (args.PropertyName)
            {
                // Turning the signal flag on or off re-sends both the signal and the masking
                // level, as both depend on it.
                case nameof(m_settings.IsMonitoringSignal):
                    m_monitor.SignalLevel = Settings.IsMonitoringSignal
                        ? m_settings.SignalLevel
                        : m_monitor.SignalLevelMin;
                    m_monitor.MaskingLevel = Settings.IsMonitoringSignal
                        ? m_settings.MaskingLevel
                        : m_monitor.MaskingLevelMin;
                    break;
                case nameof(m_settings.SignalLevel):
                    // Changing a level switches its monitoring on first, so the new level is sent
                    // as configured rather than the monitor's minimum.
                    Settings.IsMonitoringSignal = true;
                    m_monitor.SignalLevel = Settings.IsMonitoringSignal
                        ? m_settings.SignalLevel
                        : m_monitor.SignalLevelMin;
                    break;
                // A masking change does not switch monitoring on, so with signal monitoring off
                // the monitor stays at MaskingLevelMin.
                case nameof(m_settings.MaskingLevel):
                    m_monitor.MaskingLevel = Settings.IsMonitoringSignal
                        ? m_settings.MaskingLevel
                        : m_monitor.MaskingLevelMin;
                    break;
                case nameof(m_settings.IsMonitoringTalkBack):
                    m_monitor.TalkBackLevel = Settings.IsMonitoringTalkBack
                        ? m_settings.TalkBackLevel
                        : m_monitor.TalkBackLevelMin;
                    break;
                case nameof(m_settings.TalkBackLevel):
                    // Same rule as SignalLevel, applied to the talk-back flag and level.
                    Settings.IsMonitoringTalkBack = true;
                    m_monitor.TalkBackLevel = Settings.IsMonitoringTalkBack
                        ? m_settings.TalkBackLevel
                        : m_monitor.TalkBackLevelMin;
                    break;
            }
        }
        public bool HaveMaskingLevel
        {
            // True when the monitor's Capabilities include the HasMasking flag; it reads m_monitor
            // directly.
            get { return (m_monitor.Capabilities & MonitorCapabilities.HasMasking) != 0; }
        }

        public MonitorSettings Settings
        {
            get { return m_settings; }
        }
        protected override FrameworkElement GenerateView()
        {
            return new MonitorView((this));
        }
    }
}
