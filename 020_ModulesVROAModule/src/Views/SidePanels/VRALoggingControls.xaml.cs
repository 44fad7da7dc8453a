/*
 * Code-behind for the VRA logging side panel, built either with no data context or with one
 * supplied by the caller.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VRALoggingControls : UserControl
    {
        public VRALoggingControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public VRALoggingControls() { InitializeComponent(); }
    }
}
