/*
 * Code-behind for the VROA controls panel, built either with no data context or with one supplied
 * by the caller.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VROAControls : UserControl
    {
        public VROAControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public VROAControls() { InitializeComponent(); }
    }
}
