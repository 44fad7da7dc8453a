using System;
using System.Windows.Input;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// The legend entry of one REM curve, with the commands that delete the curve or copy it to
    /// the opposite ear (each given the curve view model as parameter).
    /// </summary>
    public class RemLegendViewModel : PropertyChangeHelper
    {
        public RemLegendViewModel(IRemCurveViewModel curveViewModel, ICommand deleteCommand = null, ICommand copyToOppositeCommand = null)
        {
            RemCurveViewModel = curveViewModel;
            LegendItemViewModel = new LegendItemViewModel(curveViewModel);
            DeleteCommand = deleteCommand;
            CopyToOppositeCommand = copyToOppositeCommand;
        }

        public IRemCurveViewModel RemCurveViewModel { get; }

        public LegendItemViewModel LegendItemViewModel { get; }

        public ICommand DeleteCommand { get; }

        public ICommand CopyToOppositeCommand { get; }

        /// <summary>Highlights the curve while the pointer is over its entry.</summary>
        public Action<bool, object> IsMouseOverAction => (isMouseOver, _) =>
        {
            if (RemCurveViewModel != null) RemCurveViewModel.IsHighlighted = isMouseOver;
        };
    }
}
