using System.Windows.Controls;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Stenger;

namespace Common.SelviTixUiElements.Module.Views.Aud.Stenger
{
    /// <summary>The Stenger graph in its plainest form: the test result, the levels of the two ears per frequency with their answer, and the audiogram curves behind them</summary>
    public partial class StengerGraphView : UserControl
    {
        public StengerGraphView(StengerGraphViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
