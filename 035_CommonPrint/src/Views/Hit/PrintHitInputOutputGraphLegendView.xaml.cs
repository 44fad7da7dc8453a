using System.Windows.Controls;
using Common.Print.ViewModels.Hit;

namespace Common.Print.Views.Hit
{
    /// <summary>A HIT input/output graph element on the page: its ear and one legend line per curve</summary>
    public partial class PrintHitInputOutputGraphLegendView : UserControl
    {
        public PrintHitInputOutputGraphLegendView(HitInputOutputGraphPrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
