using System.Windows;
using Common.Interfaces.Hardware;
using Cores.Hit;
using Modules.RemModule.Views.RemCommon;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// Coupler response calibration of the HIT box: the probe response calibrator measures the
    /// coupler's response up to the highest calibration frequency, and on OK the calibrations go
    /// to the core.
    /// </summary>
    public class CouplerResponseCalibrationViewModel : BaseProbeResponseCalibrationViewModel
    {
        public CouplerResponseCalibrationViewModel(IHitCore hitCore, IHitCalibration calibration, int maxFrequency)
            : base(hitCore, calibration as IRemHitCalibration)
        {
            MaxFrequency = maxFrequency;
        }

        public int MaxFrequency { get; }

        protected override void Activate()
        {
            if (m_calibrator != null) m_calibrator.MaxFrequency = MaxFrequency;
            base.Activate();
        }

        protected override FrameworkElement GenerateView() => new TubeCalibrationView(this);
    }
}
