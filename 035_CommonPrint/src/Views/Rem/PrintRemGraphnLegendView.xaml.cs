using System.Windows.Controls;
using Common.Print.ViewModels.Rem;

namespace Common.Print.Views.Rem
{
    /// <summary>A REM or LSM graph element on the page: its ear, the curves the graph draws, and the legend</summary>
    public partial class PrintRemGraphnLegendView : UserControl
    {
        public PrintRemGraphnLegendView(BaseRemPrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
