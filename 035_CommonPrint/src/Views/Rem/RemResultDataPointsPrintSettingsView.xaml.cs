using System.Windows.Controls;
using Common.Print.ViewModels.Rem;

namespace Common.Print.Views.Rem
{
    /// <summary>The settings panel of a REM element: its test, curve type, MPO overlay and ear</summary>
    public partial class RemResultDataPointsPrintSettingsView : UserControl
    {
        public RemResultDataPointsPrintSettingsView(RemDataPrintElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
