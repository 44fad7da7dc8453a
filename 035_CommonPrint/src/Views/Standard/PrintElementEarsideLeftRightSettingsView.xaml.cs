using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    /// <summary>The settings panel of an element that shows one ear: the left or the right</summary>
    public partial class PrintElementEarsideLeftRightSettingsView : UserControl
    {
        public PrintElementEarsideLeftRightSettingsView(PrintElementEarsideViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
