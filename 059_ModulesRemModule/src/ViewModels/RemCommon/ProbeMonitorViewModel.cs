using System.Windows;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.Rem;
using Modules.RemModule.Views.RemCommon;
using Seldavex.MvvmTools.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The probe monitor dialog: listening to the probe microphone, on or off and at a level.
    /// What is set goes to the device at once and is kept in the settings when accepted.
    /// </summary>
    public class ProbeMonitorViewModel : BaseDialogViewModel
    {
        private readonly ProbeMonitorSettings m_settings;
        private readonly IProbeMonitor m_monitor;

        public ProbeMonitorViewModel(ProbeMonitorSettings settings, IProbeMonitor monitor)
        {
            m_settings = settings;
            m_monitor = monitor;
            m_buttons.Add(new DialogButton(ButtonType.OK));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        public bool IsEnabled
        {
            get => m_monitor.IsEnabled;
            set
            {
                m_monitor.IsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public int Level
        {
            get => m_monitor.Level;
            set
            {
                m_monitor.Level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        public override void Close(ButtonType buttonType)
        {
            if (buttonType.IsOK())
            {
                m_settings.IsEnabled = m_monitor.IsEnabled;
                m_settings.Level = m_monitor.Level;
            }
            else
            {
                m_monitor.IsEnabled = m_settings.IsEnabled;
                m_monitor.Level = m_settings.Level;
            }
            base.Close(buttonType);
        }

        protected override FrameworkElement GenerateView() => new ProbeMonitorView(this);
    }
}
