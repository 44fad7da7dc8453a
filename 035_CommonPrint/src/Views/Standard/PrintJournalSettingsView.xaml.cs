/*
 * Settings panel for a journal element: loads its XAML and binds it to that element's view model.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    public partial class PrintJournalSettingsView : UserControl
    {
        public PrintJournalSettingsView(PrintJournalElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
