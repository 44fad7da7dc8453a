/*
 * Builds the editor window from its XAML and binds it to the given view model, which every binding
 * reads.
 */
using System.Windows;
using Common.Print.ViewModels;

namespace Common.Print.Views
{
    /// <summary>The template editor's window</summary>
    public partial class PrintEditorView : Window
    {
        public PrintEditorView(PrintEditorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
