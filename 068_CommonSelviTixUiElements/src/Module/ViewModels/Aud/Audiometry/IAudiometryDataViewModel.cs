using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry
{
    /// <summary>
    /// The audiogram curves that a test or print element shows on its audiogram graphs.
    /// </summary>
    public interface IAudiometryDataViewModel
    {
        IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get; }

        /// <summary>Curves shown behind the test's own ones, e.g. of earlier sessions; may be null.</summary>
        IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels { get; }
    }
}
