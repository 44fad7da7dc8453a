using System.Windows.Controls;

namespace Modules.VROAModule.Print.Views
{
    /// <summary>The legend of the VRA logging report element.</summary>
    public partial class PrintLoggingLegendView : UserControl
    {
        public PrintLoggingLegendView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
