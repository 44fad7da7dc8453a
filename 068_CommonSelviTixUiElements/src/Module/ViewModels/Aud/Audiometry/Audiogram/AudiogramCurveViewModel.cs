using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>
    /// One audiometry curve on an audiogram graph, drawn with the audiometry settings' symbols.
    /// </summary>
    public class AudiogramCurveViewModel : PropertyChangeHelper, ICurveViewModel
    {
        private Color? m_color;
        private bool m_isHighlighted;
        private bool m_canHide = true;
        private bool m_canEditComment = true;

        public AudiogramCurveViewModel(AudiometryCurveData audiometryCurveData, AudSettings audSettings)
        {
            AudiometryCurveData = audiometryCurveData;
            AudSettings = audSettings;
        }

        public AudiometryCurveData AudiometryCurveData { get; }

        public AudSettings AudSettings { get; }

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

        /// <summary>Whether the legend offers to hide the curve.</summary>
        public bool CanHide
        {
            get => m_canHide;
            set => SetProperty(value, ref m_canHide);
        }

        /// <summary>Whether the legend offers to edit the curve's comment.</summary>
        public bool CanEditComment
        {
            get => m_canEditComment;
            set => SetProperty(value, ref m_canEditComment);
        }
    }
}
