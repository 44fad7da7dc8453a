using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// One ear's microphone calibration in the calibration dialog: the live RMS of the reference and
    /// probe microphones, their calibration values (kept in the device calibration), the probe
    /// serial and a status line. The dialog averages into <see cref="m_data"/> while calibrating.
    /// </summary>
    public class MicCalibrationDataViewModel : PropertyChangeHelper
    {
        /// <summary>Averaging state of one microphone (slot 0 reference, 1 probe).</summary>
        internal class MicData
        {
            internal int m_averageCounter;
            internal double m_averagedRms;
            internal bool m_isAutoCalibrating;
        }

        internal readonly MicData[] m_data = { new MicData(), new MicData() };
        private readonly IRemHitCalibration m_calibration;
        private bool m_isEnabled;
        private bool m_isActive;
        private string m_serial;
        private string m_statusText;
        private double m_refRms;
        private double m_tubeRms;

        public MicCalibrationDataViewModel(Earside earside, IRemHitCalibration calibration, BaseMicCalibrationViewModel owner)
        {
            Earside = earside;
            m_calibration = calibration;
            Owner = owner;
        }

        public Earside Earside { get; }
        public BaseMicCalibrationViewModel Owner { get; }

        public bool IsEnabled
        {
            get => m_isEnabled;
            set => SetProperty(value, ref m_isEnabled);
        }

        public string Serial
        {
            get => m_serial;
            set => SetProperty(value, ref m_serial);
        }

        public string StatusText
        {
            get => m_statusText;
            set => SetProperty(value, ref m_statusText);
        }

        /// <summary>Live RMS of the reference microphone.</summary>
        public double RefRms
        {
            get => m_refRms;
            set => SetProperty(value, ref m_refRms);
        }

        /// <summary>Live RMS of the probe (tube) microphone.</summary>
        public double TubeRms
        {
            get => m_tubeRms;
            set => SetProperty(value, ref m_tubeRms);
        }

        public double RefCalValue => m_calibration.GetCalValue(Earside, RemHitCalibrationType.Reference);
        public double ProbeCalValue => m_calibration.GetCalValue(Earside, RemHitCalibrationType.Probe);

        public void SetRms(RemHitCalibrationType calType, double rms)
        {
            if (calType == RemHitCalibrationType.Reference) RefRms = rms;
            else TubeRms = rms;
        }

        /// <summary>Stores a calibration value in the device calibration (saved on OK).</summary>
        public void SetCalValue(RemHitCalibrationType calType, double value)
        {
            m_calibration.SetCalValue(Earside, calType, value);
            OnPropertyChanged(calType == RemHitCalibrationType.Reference ? nameof(RefCalValue) : nameof(ProbeCalValue));
        }

        /// <summary>Reads the stored serial and values and clears the averaging.</summary>
        public void Activate()
        {
            m_isActive = true;
            Serial = m_calibration.GetSerial(Earside, RemHitCalibrationType.Reference);
            foreach (var data in m_data)
            {
                data.m_averageCounter = 0;
                data.m_averagedRms = 0.0;
                data.m_isAutoCalibrating = false;
            }
            OnPropertyChanged(nameof(RefCalValue));
            OnPropertyChanged(nameof(ProbeCalValue));
        }

        public void Deactivate()
        {
            m_isActive = false;
            RefRms = 0.0;
            TubeRms = 0.0;
        }

        public bool IsActive => m_isActive;
    }
}
