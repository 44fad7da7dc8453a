/*
 * Contract for the source of the attack/release curves: one observable collection of curve view
 * models, plus property-change notification.
 */
using System.ComponentModel;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease
{
    /// <summary>The attack/release curves a graph draws.</summary>
    public interface IAttackReleaseDataViewModel : INotifyPropertyChanged
    {
        IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels { get; }
    }
}
