using Common.Data.Hit.HarmonicDistortion;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.HarmonicDistortion
{
    /// <summary>
    /// A curve of the HIT harmonic distortion test at one frequency: the output levels [dB SPL] (Y) at
    /// the fundamental and its harmonics (X [Hz]).
    /// </summary>
    public class HarmonicDistortionCurveViewModel : FrequencyCurveViewModel
    {
        public HarmonicDistortionCurveViewModel(HarmonicDistortionCurveData curveData, Earside earside)
            : base(curveData, TestId.HarmonicDistortion, HitCurveType.Output, earside)
        {
            Color = EarColor;
        }
    }
}
