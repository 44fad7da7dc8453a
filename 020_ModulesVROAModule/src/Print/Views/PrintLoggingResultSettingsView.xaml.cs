using System.Windows.Controls;

namespace Modules.VROAModule.Print.Views
{
    /// <summary>The settings of the VRA logging results report element: ear, frequencies, transducers, table layout.</summary>
    public partial class PrintLoggingResultSettingsView : UserControl
    {
        public PrintLoggingResultSettingsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
