using System.Windows.Controls;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Ablb;

namespace Common.SelviTixUiElements.Module.Views.Aud.Ablb
{
    /// <summary>The ABLB graph in its plainest form: the balanced levels of the two ears per frequency, and the audiogram curves behind them</summary>
    public partial class AblbGraphView : UserControl
    {
        public AblbGraphView(AblbGraphViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
