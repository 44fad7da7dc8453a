using System.Windows.Controls;
using Common.Print.ViewModels.Hit;

namespace Common.Print.Views.Hit
{
    /// <summary>The HIT graph element's settings: the test, its curve type and the ear</summary>
    public partial class HitGraphPrintSettingsView : UserControl
    {
        public HitGraphPrintSettingsView(HitGraphPrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
