using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cores.AudCalibration.Views;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// Dialog for a user with calibration rights: picks the transducer of the device to calibrate
    /// (the one in use preselected) and opens its calibration wizard. Given allowed outputs, only the transducers of those outputs' types are offered.
    /// </summary>
    public class TransducerSelectViewModel : BaseDialogViewModel
    {
        private readonly IHardware m_hardware;
        private readonly ISettingsManager m_settingsManager;
        private ITransducer m_selectedTransducer;

        public TransducerSelectViewModel(IHardware hardware, ISettingsManager settingsManager, ITransducer transducer,
            IList<OutputType> allowedOutputs = null)
        {
            m_hardware = hardware;
            m_settingsManager = settingsManager;
            IEnumerable<ITransducer> transducers = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager?.Transducers;
            if (allowedOutputs != null)
                transducers = transducers?.Where(t => allowedOutputs.Any(o => o.TransducerType() == t.Type));
            Transducers = transducers?.ToList();
            m_selectedTransducer = transducer ?? Transducers?.FirstOrDefault();
            m_title = Resources.Calibration;
            m_icon = new CalibrationIcon();
            m_buttons.Add(new DialogButton(ButtonType.Select));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        public IList<ITransducer> Transducers { get; }

        public ITransducer SelectedTransducer
        {
            get => m_selectedTransducer;
            set => SetProperty(value, ref m_selectedTransducer);
        }

        /// <summary>
        /// Select opens the calibration wizard of the chosen transducer; the dialog ends with Select only
        /// when the wizard ends with OK.
        /// </summary>
        public override void Close(ButtonType buttonType)
        {
            if (buttonType == ButtonType.Select && m_selectedTransducer != null && m_hardware != null)
            {
                var wizard = new CalibrationViewModel(m_hardware, m_selectedTransducer, m_settingsManager.GetSetting<CalibrationSettings>());
                buttonType = SuiteProps.Dialog.ShowDialog(wizard).IsOK() ? ButtonType.Select : ButtonType.Cancel;
            }
            base.Close(buttonType);
        }

        protected override FrameworkElement GenerateView() => new TransducerSelectView { DataContext = this };
    }
}
