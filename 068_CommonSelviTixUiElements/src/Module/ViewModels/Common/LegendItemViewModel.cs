using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Common
{
    /// <summary>
    /// One entry of a graph's legend, standing for one curve.
    /// </summary>
    public class LegendItemViewModel : PropertyChangeHelper
    {
        public LegendItemViewModel(ICurveViewModel curveViewModel)
        {
            CurveViewModel = curveViewModel;
        }

        public ICurveViewModel CurveViewModel { get; }

        private object m_toolTip;

        public object ToolTip
        {
            get => m_toolTip;
            set => SetProperty(value, ref m_toolTip);
        }
    }
}
