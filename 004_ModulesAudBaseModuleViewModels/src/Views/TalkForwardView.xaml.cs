using Modules.AudBaseModule.ViewModels;

namespace Modules.AudModule.Views.AudCommon
{
    /// <summary>
    /// View of the TalkForwardViewModel dialog.
    /// </summary>
    public partial class TalkForwardView
    {
        public TalkForwardView(TalkForwardViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
