/*
 * Shows the tone decay table on the page by loading its XAML and binding it to the given view
 * model.
 */
using System.Windows.Controls;
using Common.Print.ViewModels.Aud.ToneDecay;

namespace Common.Print.Views.Aud.ToneDecay
{
    public partial class PrintToneDecayTableView : UserControl
    {
        public PrintToneDecayTableView(PrintToneDecayTableViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
