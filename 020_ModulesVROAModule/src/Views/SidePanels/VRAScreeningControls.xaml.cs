/*
 * Code-behind for the VRA screening side panel, built either with no data context or with one
 * supplied by the caller.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VRAScreeningControls : UserControl
    {
        public VRAScreeningControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public VRAScreeningControls() { InitializeComponent(); }
    }
}
