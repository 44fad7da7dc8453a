using System.Windows.Controls;
using Common.Print.ViewModels.Hit;

namespace Common.Print.Views.Hit
{
    /// <summary>A HIT attack/release graph element on the page: its ear and one legend line per curve</summary>
    public partial class PrintHitAttackReleaseGraphLegendView : UserControl
    {
        public PrintHitAttackReleaseGraphLegendView(HitAttackReleaseGraphPrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
