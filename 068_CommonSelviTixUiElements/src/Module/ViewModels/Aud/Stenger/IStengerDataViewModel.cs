using System.ComponentModel;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Stenger;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Stenger
{
    /// <summary>
    /// The Stenger results that the Stenger graph shows: the Stenger curve and its result, and the
    /// audiogram curves behind it.
    /// </summary>
    public interface IStengerDataViewModel : INotifyPropertyChanged
    {
        StengerCurveData StengerCurveData { get; }

        /// <summary>The test's result; null when there is none</summary>
        bool? StengerTestResult { get; }

        IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get; }

        IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels { get; }

        AudSettings AudSettings { get; }
    }
}
