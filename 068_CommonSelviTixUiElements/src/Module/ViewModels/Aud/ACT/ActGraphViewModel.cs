using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.ACT
{
    /// <summary>
    /// The ACT graph: the contrast levels of the current curve and the running test's level and score.
    /// </summary>
    public class ActGraphViewModel : PropertyChangeHelper
    {
        private IActTestViewModel m_actTestViewModel;

        public ActGraphViewModel(IActDataViewModel dataViewModel, IActTestViewModel actTestViewModel)
        {
            DataViewModel = dataViewModel;
            m_actTestViewModel = actTestViewModel;
        }

        public IActDataViewModel DataViewModel { get; }

        public IActTestViewModel ActTestViewModel
        {
            get => m_actTestViewModel;
            set => SetProperty(value, ref m_actTestViewModel);
        }
    }
}
