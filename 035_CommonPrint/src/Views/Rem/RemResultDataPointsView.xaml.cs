using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Rem
{
    /// <summary>The REM (or HIT) data table on the page: one row per curve, target or audiogram with its value at each frequency</summary>
    public partial class RemResultDataPointsView : UserControl
    {
        public RemResultDataPointsView(PrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
