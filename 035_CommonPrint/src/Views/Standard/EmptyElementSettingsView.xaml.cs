using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    /// <summary>The settings panel of an element that has no settings</summary>
    public partial class EmptyElementSettingsView : UserControl
    {
        public EmptyElementSettingsView(PrintElementViewModel viewModel = null)
        {
            InitializeComponent();
            if (viewModel != null) DataContext = viewModel;
        }
    }
}
