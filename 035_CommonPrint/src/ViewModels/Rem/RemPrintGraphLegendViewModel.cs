/*
 * Legend block for a single REM curve, half a page wide and 130 high. The constructor fixes the
 * ear side to Left and casts the given curve to ReXrCurveViewModel, so any other
 * IRemCurveViewModel type throws InvalidCastException there.
 */
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Common.Print.ViewModels.Standard;

namespace Common.Print.ViewModels.Rem
{
    public class RemPrintGraphLegendViewModel : PrintElementEarsideViewModel
    {
        private readonly ReXrCurveViewModel m_remCurveViewModel;

        public RemPrintGraphLegendViewModel(IRemCurveViewModel remCurveViewModel)
        {
            Earside = Earside.Left;
            m_remCurveViewModel = (ReXrCurveViewModel)remCurveViewModel;
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => 130;

        public ReXrCurveViewModel RemCurveViewModel => m_remCurveViewModel;
    }
}
