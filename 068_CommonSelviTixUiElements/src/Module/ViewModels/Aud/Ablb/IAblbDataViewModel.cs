using System.ComponentModel;
using Common.Data.Aud.Ablb;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Ablb
{
    /// <summary>
    /// The loudness balance results that the ABLB graph shows: the balance curve and the audiogram
    /// curves behind it.
    /// </summary>
    public interface IAblbDataViewModel : INotifyPropertyChanged
    {
        AblbCurveData AblbCurveData { get; }

        IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get; }
    }
}
