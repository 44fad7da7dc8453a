using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>What the VU meter asks of the test it shows levels for.</summary>
    public interface IVuMeterHelper
    {
        SignalType SignalType { get; }
    }

    /// <summary>
    /// The VU meter of the test's input signals (microphones, media): the left and right levels the
    /// audiometer reports, shown while the signal is one that is metered. While the user calibrates the
    /// input level, the test keeps masking off.
    /// </summary>
    public class VuMeterViewModel : PropertyChangeHelper
    {
        public const double MinLevel = -40;

        private readonly IVuMeterHelper m_helper;
        private double m_vuMeterLevelLeft = MinLevel;
        private double m_vuMeterLevelRight = MinLevel;
        private Earside m_signalChannelSide;
        private bool m_isCalibrating;
        private bool m_isVisible;

        public VuMeterViewModel(IVuMeterHelper helper)
        {
            m_helper = helper;
        }

        public double VuMeterLevelLeft
        {
            get => m_vuMeterLevelLeft;
            set => SetProperty(value, ref m_vuMeterLevelLeft);
        }

        public double VuMeterLevelRight
        {
            get => m_vuMeterLevelRight;
            set => SetProperty(value, ref m_vuMeterLevelRight);
        }

        public Earside SignalChannelSide
        {
            get => m_signalChannelSide;
            set => SetProperty(value, ref m_signalChannelSide);
        }

        public bool IsCalibrating
        {
            get => m_isCalibrating;
            set => SetProperty(value, ref m_isCalibrating);
        }

        public bool IsVisible
        {
            get => m_isVisible;
            private set => SetProperty(value, ref m_isVisible);
        }

        /// <summary>Follows the test's signal: a signal that is not metered hides the meter and drops the levels.</summary>
        public void Update()
        {
            IsVisible = m_helper.SignalType.IsVuMetered();
            if (!IsVisible)
            {
                VuMeterLevelLeft = MinLevel;
                VuMeterLevelRight = MinLevel;
                IsCalibrating = false;
            }
        }
    }
}
