using Common.SelviTixUiElements.Module.ViewModels.Common;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>The legend entry of one REM curve on a printed graph</summary>
    public class RemLegendItemViewModel : LegendItemViewModel
    {
        public RemLegendItemViewModel(IRemCurveViewModel curveViewModel) : base(curveViewModel)
        {
        }

        public IRemCurveViewModel RemCurveViewModel => (IRemCurveViewModel)CurveViewModel;
    }
}
