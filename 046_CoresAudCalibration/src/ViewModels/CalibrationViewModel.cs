using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cores.AudCalibration.Views;
using Cores.Core.Aud;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;

#nullable enable

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// The calibration wizard of one transducer. It lists the signals to calibrate: each ear of each output
    /// that the device's output map gives the transducer, with each calibrated signal type (at least
    /// the preferred tone) and each frequency of the transducer. While calibrating, the channel presents the
    /// active signal, whose calibration level [dB] is moved by hand until the calibrator's meter reads the
    /// reference. The transducer plays with the edited calibration while the wizard is open; OK saves it in
    /// the device, any other close gives the transducer its former calibration back.
    /// </summary>
    public class CalibrationViewModel : BaseDialogViewModel
    {
        private readonly IAudiometer? m_audiometer;
        private readonly ISignalChannel? m_channel;
        private readonly ITransducer m_transducer;
        private readonly ITransducerManager m_transducerManager;
        private readonly ITransducerCalibration? m_savedCalibration;
        private readonly TransducerCalibration m_calibration;
        private readonly CalibrationSettings m_settings;
        private CalibrationSignal? m_activeSignal;
        private bool m_isCalibrating;
        private CalibrationMode m_calibrationMode;

        public CalibrationViewModel(IHardware hardware, ITransducer transducer, CalibrationSettings settings)
        {
            m_audiometer = hardware.Device?.GetInterface<IAudiometer>();
            m_channel = m_audiometer?.Channels?.FirstOrDefault();
            m_transducer = transducer;
            m_settings = settings;
            m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
            m_savedCalibration = transducer.Calibration;
            m_calibration = m_savedCalibration?.Clone() as TransducerCalibration
                            ?? new TransducerCalibration { TransducerId = transducer.Id, Standard = transducer.Standard };
            m_calibration.Transducer = transducer;
            m_calibrationMode = settings.PreferredMode;
            var signalTypes = m_calibration.Calibrations.Values.SelectMany(s => s.Keys)
                .Union(new[] { settings.PreferredToneSignal }).ToList();
            var outputs = m_transducerManager.OutputMap?.OutputMap.Where(o => o.Value?.Id == transducer.Id).Select(o => o.Key) ?? new OutputType[0];
            Signals = (from output in outputs
                       from earside in new[] { Earside.Left, Earside.Right }
                       from signalType in signalTypes
                       from frequency in transducer.Frequencies ?? new int[0]
                       select new CalibrationSignal(new OutputChannel(output, transducer, earside), signalType, frequency)).ToList();
            m_activeSignal = Signals.FirstOrDefault();
            CalibrateEqualizerCommand = new Command(CalibrateEqualizer, () => Equalization != null && m_activeSignal != null);
            CalibrationInfoCommand = new Command(() => SuiteProps.Dialog.ShowDialog(new CalibrationInfoViewModel(m_settings) { IsCalibrator = true }));
            m_title = Resources.Calibration;
            m_icon = new CalibrationIcon();
            m_buttons.Add(new DialogButton(ButtonType.OK));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        /// <summary>
        /// A signal to calibrate: the output (and so the earside), signal type and frequency.
        /// </summary>
        public class CalibrationSignal
        {
            public CalibrationSignal(IOutputChannel output, SignalType signalType, int frequency)
            {
                Output = output;
                SignalType = signalType;
                Frequency = frequency;
            }

            public IOutputChannel Output { get; }
            public Earside Earside => Output.Earside;
            public SignalType SignalType { get; }
            public int Frequency { get; }
        }

        public ITransducer Transducer => m_transducer;

        public IList<CalibrationSignal> Signals { get; }

        public IList<CalibrationMode> CalibrationModes { get; } =
            new[] { CalibrationMode.Calculated, CalibrationMode.Direct, CalibrationMode.Automatic };

        /// <summary>
        /// How the levels are found; the preferred one of the settings at first.
        /// </summary>
        public CalibrationMode CalibrationMode
        {
            get => m_calibrationMode;
            set => SetProperty(value, ref m_calibrationMode);
        }

        /// <summary>
        /// The signal being calibrated; while calibrating, the one presented.
        /// </summary>
        public CalibrationSignal? ActiveSignal
        {
            get => m_activeSignal;
            set
            {
                if (!SetProperty(value, ref m_activeSignal))
                    return;
                OnPropertyChanged(nameof(ActiveSignalCalibrationLevel));
                Present();
            }
        }

        /// <summary>
        /// Whether the active signal is presented.
        /// </summary>
        public bool IsCalibrating
        {
            get => m_isCalibrating;
            set
            {
                if (SetProperty(value, ref m_isCalibrating))
                    Present();
            }
        }

        /// <summary>
        /// Calibration level [dB] of the active signal, 0 while it has none; the channel plays a new
        /// one at once.
        /// </summary>
        public double ActiveSignalCalibrationLevel
        {
            get => m_activeSignal == null ? 0
                : m_calibration.GetLevel(m_activeSignal.Earside, m_activeSignal.SignalType, m_activeSignal.Frequency, false) ?? 0;
            set
            {
                if (m_activeSignal == null)
                    return;
                m_calibration.SetLevel(m_activeSignal.Earside, m_activeSignal.SignalType, m_activeSignal.Frequency, value);
                m_channel?.CalibrationChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Makes the signal the step-th after the active one (before it for a negative step) active; a
        /// step past either end of the list is ignored.
        /// </summary>
        public void SelectNextSignal(int step)
        {
            var index = m_activeSignal == null ? -1 : Signals.IndexOf(m_activeSignal);
            if (index < 0 || index + step < 0 || index + step >= Signals.Count)
                return;
            ActiveSignal = Signals[index + step];
        }

        /// <summary>
        /// The speech equalization the audiometer plays on the transducer; null without one.
        /// </summary>
        public IEqualization? Equalization => m_audiometer == null ? null : m_transducer.GetSpeechEqualization(m_audiometer.SpeechEqType);

        /// <summary>
        /// Opens the equalizer of the transducer for the active signal's earside.
        /// </summary>
        public ICommand CalibrateEqualizerCommand { get; }

        /// <summary>
        /// Opens the stored calibrations for the calibrator, who may load and delete them.
        /// </summary>
        public ICommand CalibrationInfoCommand { get; }

        private void CalibrateEqualizer() =>
            SuiteProps.Dialog.ShowDialog(new CalibrateEqualizerViewModel(m_audiometer!, Equalization!, m_activeSignal!.Earside));

        private void Present()
        {
            if (m_channel == null)
                return;
            using (new SuspendUpdate(m_audiometer))
            {
                if (m_isCalibrating && m_activeSignal != null)
                {
                    m_channel.OutputChannel = m_activeSignal.Output;
                    m_channel.SignalType = m_activeSignal.SignalType;
                    m_channel.Frequency = m_activeSignal.Frequency;
                    m_channel.IsActive = true;
                    m_channel.IsSignalPresented = true;
                }
                else
                    m_channel.IsSignalPresented = false;
            }
        }

        protected override void Activate()
        {
            m_transducer.Calibration = m_calibration;
            m_channel?.CalibrationChanged();
        }

        protected override void Deactivate()
        {
            IsCalibrating = false;
            if (Result.IsOK())
                m_transducerManager.SaveCalibration(m_calibration);
            else
                m_transducer.Calibration = m_savedCalibration;
            m_channel?.CalibrationChanged();
        }

        protected override FrameworkElement GenerateView() => new CalibrationView { DataContext = this };
    }
}
