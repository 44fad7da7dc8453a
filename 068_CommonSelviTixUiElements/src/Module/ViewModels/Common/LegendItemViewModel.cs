/*
 * Legend entry for one curve: it keeps a fixed reference to the curve view model, plus four
 * display properties that each raise a change notification through SetProperty when set.
 */
using System.Windows.Media;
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

        /// <summary>
        /// Set once by the constructor, so an item stays tied to the same curve; a null curve is
        /// not rejected.
        /// </summary>
        public ICurveViewModel CurveViewModel { get; }

        private object m_toolTip;
        private string m_description;
        private Color m_lineColor;
        private string m_comment;

        public string Description
        {
            get => m_description;
            set => SetProperty(value, ref m_description);
        }

        /// <summary>
        /// Stored apart from CurveViewModel.Color: setting one here leaves the other as it is.
        /// </summary>
        public Color LineColor
        {
            get => m_lineColor;
            set => SetProperty(value, ref m_lineColor);
        }

        public string Comment
        {
            get => m_comment;
            set => SetProperty(value, ref m_comment);
        }

        public object ToolTip
        {
            get => m_toolTip;
            set => SetProperty(value, ref m_toolTip);
        }
    }
}
