using System.Windows.Controls;
using Common.Print.ViewModels.Hit;

namespace Common.Print.Views.Hit
{
    /// <summary>The HIT data table element on the page: one row per table line with its values</summary>
    public partial class HitResultDataPointsView : UserControl
    {
        public HitResultDataPointsView(HitTablePrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
