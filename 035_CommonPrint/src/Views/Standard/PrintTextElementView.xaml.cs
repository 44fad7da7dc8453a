/*
 * Shows a text element on the page by loading its XAML and binding it to the element's view model.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Views.Standard
{
    public partial class PrintTextElementView : UserControl
    {
        public PrintTextElementView(PrintTextElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
