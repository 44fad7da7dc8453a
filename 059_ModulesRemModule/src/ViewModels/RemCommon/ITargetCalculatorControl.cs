/*
 * Defines what a target calculation view model offers: the selectable target levels, a settable
 * level, left and right target curve collections, the calculator itself and the CanUseClientReur
 * flag. It also raises change notifications.
 */
using System.ComponentModel;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public interface ITargetCalculatorControl : INotifyPropertyChanged
    {
        IObservableCollection<TargetLevel> TargetLevels { get; }
        int Level { get; set; }

        IObservableCollection<ITargetCurveViewModel> LeftTargets { get; }
        IObservableCollection<ITargetCurveViewModel> RightTargets { get; }

        ITargetCalculator TargetCalculator { get; }
        bool CanUseClientReur { get;}
    }
}
