/*
 * Holds one tympanometry curve's data and ear, with the two drawing states ICurveViewModel asks
 * for; only Color and IsHighlighted raise change notifications, while the data and ear are fixed
 * at construction.
 */
using System.Windows.Media;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Impedance.Tymp
{
    /// <summary>
    /// One tympanometry curve of an ear on a tympanogram graph: its points' compliance over pressure.
    /// </summary>
    public class TympCurveViewModel : PropertyChangeHelper, ICurveViewModel
    {
        private Color? m_color;
        private bool m_isHighlighted;

        /// <summary>
        /// The colour may be null, which per ICurveViewModel draws the curve in its own colour; it
        /// is written to the field directly, so no change is raised during construction.
        /// </summary>
        public TympCurveViewModel(TympCurveData curveData, Earside earside, Color? color)
        {
            CurveData = curveData;
            Earside = earside;
            m_color = color;
        }

        /// <summary>
        /// May be null; TympGraphViewModel leaves such curves out when it gathers points for its
        /// axis ranges.
        /// </summary>
        public TympCurveData CurveData { get; }

        public Earside Earside { get; }

        public Color? Color
        {
            get => m_color;
            set => SetProperty(value, ref m_color);
        }

        public bool IsHighlighted
        {
            get => m_isHighlighted;
            set => SetProperty(value, ref m_isHighlighted);
        }
    }
}
