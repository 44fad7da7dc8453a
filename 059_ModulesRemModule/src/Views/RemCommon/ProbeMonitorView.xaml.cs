/*
 * WPF user control whose constructor sets the data context, then loads its XAML.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    public partial class ProbeMonitorView : UserControl
    {
        public ProbeMonitorView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
