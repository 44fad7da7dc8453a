using Common.Print.ViewModels.Hit;
using Common.Print.Views.Rem;

namespace Common.Print.Views.Hit
{
    /// <summary>The HIT data table element on the page: the same table as a REM element's (its rows are REM data containers)</summary>
    public class HitResultDataPointsView : RemResultDataPointsView
    {
        public HitResultDataPointsView(HitTablePrintElementViewModel viewModel) : base(viewModel)
        {
        }
    }
}
