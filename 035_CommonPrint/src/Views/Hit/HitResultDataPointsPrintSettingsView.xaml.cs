using System.Windows.Controls;
using Common.Print.ViewModels.Hit;

namespace Common.Print.Views.Hit
{
    /// <summary>The HIT data table element's settings: the curve type, the MPO rows and the ear</summary>
    public partial class HitResultDataPointsPrintSettingsView : UserControl
    {
        public HitResultDataPointsPrintSettingsView(HitTablePrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
