using Modules.AudModule.ViewModels.Ablb;

namespace Modules.AudModule.Views.Ablb
{
    /// <summary>
    /// View of the ABLB test.
    /// </summary>
    internal partial class AblbView
    {
        public AblbView(AblbTestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
