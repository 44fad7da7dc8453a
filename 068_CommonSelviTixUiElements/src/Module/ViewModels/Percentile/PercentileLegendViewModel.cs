/*
 * Legend entry for a percentile curve: the REM legend base gets the curve and the optional delete
 * command, and the same curve is kept typed as PercentileCurveViewModel so its percentile
 * properties are reachable without a cast.
 */
using System.Windows.Input;
using Common.SelviTixUiElements.Module.ViewModels.Rem;

namespace Common.SelviTixUiElements.Module.ViewModels.Percentile
{
    /// <summary>The legend entry of a percentile curve.</summary>
    public class PercentileLegendViewModel : RemLegendViewModel
    {
        public PercentileLegendViewModel(PercentileCurveViewModel curveViewModel, ICommand deleteCommand = null)
            : base(curveViewModel, deleteCommand)
        {
            PercentileCurveViewModel = curveViewModel;
        }

        public PercentileCurveViewModel PercentileCurveViewModel { get; }
    }
}
