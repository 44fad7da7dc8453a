using System.Windows.Controls;
using Common.Print.ViewModels.Rem;

namespace Common.Print.Views.Rem
{
    /// <summary>The REM data table on the page: one row per curve, target or audiogram with its value at each frequency</summary>
    public partial class RemResultDataPointsView : UserControl
    {
        public RemResultDataPointsView(RemTablePrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
