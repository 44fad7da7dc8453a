using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// An input level (dB SPL) that targets are shown for, and whether its target curves are shown.
    /// </summary>
    public class TargetLevel : PropertyChangeHelper
    {
        private bool m_isShown = true;

        public TargetLevel(int level)
        {
            Level = level;
        }

        public int Level { get; }

        public bool IsShown
        {
            get => m_isShown;
            set => SetProperty(value, ref m_isShown);
        }
    }
}
