using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// A target curve that asks the calculator only when its values are read (e.g. when drawn),
    /// so a list of targets for many levels costs nothing until shown.
    /// </summary>
    public class DelayedTargetCurveViewModel : TargetCurveViewModel
    {
        public DelayedTargetCurveViewModel(FittingCurveType fittingCurveType, ITargetCalculator targetCalculator, int inputLevel, Earside earside,
                                           bool showAsTarget = false, bool linearFrequencyScale = false)
            : base(fittingCurveType, targetCalculator, inputLevel, earside, showAsTarget, linearFrequencyScale)
        {
        }

        protected override bool IsDelayed => true;
    }
}
