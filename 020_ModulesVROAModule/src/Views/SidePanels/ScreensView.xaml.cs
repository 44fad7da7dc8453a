/*
 * Code-behind for the screens side panel, with an optional data context passed in by the caller.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class ScreensView
    {
        public ScreensView() { InitializeComponent(); }

        public ScreensView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
