/*
 * Code-behind for the VRA responses side panel, built either with no data context or with one
 * supplied by the caller.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class VRAResponsesView : UserControl
    {
        public VRAResponsesView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public VRAResponsesView() { InitializeComponent(); }
    }
}
