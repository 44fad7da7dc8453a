using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Impedance.Tymp
{
    /// <summary>
    /// What a tympanogram graph shows: the curves of the data (e.g. of a test's or a printout's
    /// sessions) and the curves laid over them for comparison.
    /// </summary>
    public interface ITympDataViewModel
    {
        IObservableCollection<TympCurveViewModel> TympCurveViewModels { get; }

        IObservableCollection<TympCurveViewModel> OverlayCurveViewModels { get; }
    }
}
