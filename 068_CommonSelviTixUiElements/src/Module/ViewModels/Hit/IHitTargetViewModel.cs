using System.ComponentModel;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>The prescription targets a HIT graph draws under its curves.</summary>
    public interface IHitTargetViewModel : INotifyPropertyChanged
    {
        IObservableCollection<ITargetCurveViewModel> Targets { get; }
    }
}
