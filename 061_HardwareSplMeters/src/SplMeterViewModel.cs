namespace Hardware.SplMeters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Common.Interfaces.Hardware;
    using Common.Localization.Properties;
    using Seldavex.MvvmTools.Commands;
    using Seldavex.MvvmTools.Helpers.Implementations;

    /// <summary>
    /// The choice of the sound level meter of the manager's settings: the names of the loaded meters the
    /// filter lets through (all without one), after "Custom" when it is offered, and the selected name.
    /// The read command, enabled while a meter is selected, raises ReadSplMeterInformation.
    /// </summary>
    public class SplMeterViewModel : PropertyChangeHelper, ISplMeterViewModel
    {
        private readonly SplManagerSettings m_settings;
        private readonly IList<ISplMeter> m_splMeters;
        private readonly Func<ISplMeter> m_splMeter;
        private Func<ISplMeter, bool> m_filter;
        private bool m_useCustom;

        public SplMeterViewModel(SplManagerSettings settings, IList<ISplMeter> splMeters, Func<ISplMeter> splMeter)
        {
            m_settings = settings;
            m_splMeters = splMeters;
            m_splMeter = splMeter;
            ReadCommand = new Command(() => ReadSplMeterInformation?.Invoke(), () => m_splMeter() != null);
        }

        public Func<ISplMeter, bool> Filter
        {
            get => m_filter;
            set => SetProperty(value, ref m_filter, () => OnPropertyChanged(nameof(SplMeters)));
        }

        public bool UseCustom
        {
            get => m_useCustom;
            set => SetProperty(value, ref m_useCustom, () => OnPropertyChanged(nameof(SplMeters)));
        }

        public IList<string> SplMeters =>
            (m_useCustom ? new[] { Resources.Custom } : new string[0])
            .Concat(m_splMeters.Where(m => m_filter?.Invoke(m) ?? true).Select(m => m.Name)).ToList();

        public string SelectedSplMeterName
        {
            get => m_settings.SelectedSplMeterName;
            set
            {
                m_settings.SelectedSplMeterName = value;
                OnPropertyChanged();
            }
        }

        public ICommand ReadCommand { get; }

        public event Action ReadSplMeterInformation;
    }
}
