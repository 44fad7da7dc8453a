using Common.Data.Hit.EquivInputNoise;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.EquivalentInputNoise
{
    /// <summary>A curve of the HIT equivalent input noise test: its probe points over frequency in the curve type's kind.</summary>
    public class EquivInputNoiseCurveViewModel : FrequencyCurveViewModel
    {
        public EquivInputNoiseCurveViewModel(EquivInputNoiseCurveData curveData, HitCurveType curveType, Earside earside,
                                             InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(curveData, TestId.EquivalentInputNoise, curveType, earside, interpolation, smoothIndex)
        {
            Color = EarColor;
        }
    }
}
