using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>
    /// The curves a HIT graph draws: the stored and the live ones, in the units of the chosen
    /// curve type.
    /// </summary>
    public interface IHitDataViewModel : INotifyPropertyChanged
    {
        IObservableCollection<IHitCurveViewModel> VisibleHitCurves { get; }

        IObservableCollection<IHitCurveViewModel> LiveHitCurves { get; }

        HitCurveType CurveType { get; set; }

        IList<HitCurveType> CurveTypes { get; }

        void ToggleCurveType();
    }
}
