using System.Windows.Controls;
using Common.Print.ViewModels.Hit;

namespace Common.Print.Views.Hit
{
    /// <summary>A HIT graph element on the page: its ear and one legend line per curve</summary>
    public partial class PrintHitGraphnLegendView : UserControl
    {
        public PrintHitGraphnLegendView(HitGraphPrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
