using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// The curves a REM graph draws: stored and live curves, targets, audiograms and MPO curves.
    /// A collection may be null when the test has none.
    /// </summary>
    public interface IRemDataViewModel
    {
        IObservableCollection<IRemCurveViewModel> VisibleRemCurves { get; }

        IObservableCollection<IRemCurveViewModel> LiveRemCurves { get; }

        IObservableCollection<ITargetCurveViewModel> Targets { get; }

        IObservableCollection<AudiogramCurveViewModel> Audiograms { get; }

        IObservableCollection<IRemCurveViewModel> MpoCurves { get; }
    }
}
