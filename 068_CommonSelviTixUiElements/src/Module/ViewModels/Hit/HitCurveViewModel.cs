using Common.Data.Hit.Common;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>A curve of a HIT frequency test, named by its curve type.</summary>
    public class HitCurveViewModel : FrequencyCurveViewModel
    {
        public HitCurveViewModel(HitProbeCurveData curveData, HitCurveType curveType, Earside earside,
                                 InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(curveData, TestId.Hit, curveType, earside, interpolation, smoothIndex)
        {
        }
    }
}
