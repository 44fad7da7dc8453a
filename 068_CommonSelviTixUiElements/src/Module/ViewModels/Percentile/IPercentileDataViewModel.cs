using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Percentile
{
    /// <summary>The percentile curves and the graphs of both ears that draw them.</summary>
    public interface IPercentileDataViewModel
    {
        IObservableCollection<PercentileCurveViewModel> PercentileCurves { get; }

        PercentileGraphViewModel PercentileGraphViewModelLeft { get; }

        PercentileGraphViewModel PercentileGraphViewModelRight { get; }
    }
}
