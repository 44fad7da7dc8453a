using System.Windows.Controls;
using Common.Print.ViewModels.Aud.Ablb;

namespace Common.Print.Views.Aud.Ablb
{
    /// <summary>The ABLB legend on the page: the transducer of the balance curve and its points</summary>
    public partial class PrintAblbLegendView : UserControl
    {
        public PrintAblbLegendView(PrintAblbLegendViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
