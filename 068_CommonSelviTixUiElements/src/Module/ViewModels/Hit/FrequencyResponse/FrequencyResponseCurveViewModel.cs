using Common.Data.Hit.FrequencyResponse;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.FrequencyResponse
{
    /// <summary>A curve of the HIT frequency response test: its probe points over frequency in the curve type's kind.</summary>
    public class FrequencyResponseCurveViewModel : FrequencyCurveViewModel
    {
        public FrequencyResponseCurveViewModel(FrequencyResponseCurveData curveData, HitCurveType curveType, Earside earside,
                                               InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(curveData, TestId.FrequencyResponse, curveType, earside, interpolation, smoothIndex)
        {
            Color = EarColor;
        }
    }
}
