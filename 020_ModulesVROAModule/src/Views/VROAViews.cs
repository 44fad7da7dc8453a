using System.Windows.Controls;

// Views that the module's view models name, in their plainest form: each shows the object it is given.
namespace Modules.VROAModule.Views
{
    /// <summary>The module's tool bar: shows the VROA view model.</summary>
    public class ToolbarView : UserControl
    {
        public ToolbarView(object context)
        {
            DataContext = context;
        }
    }

    /// <summary>Side panel with the session overlays (earlier VRA sessions drawn in grey).</summary>
    public class VRAOverlays : UserControl
    {
        public VRAOverlays(object context)
        {
            DataContext = context;
        }
    }

    /// <summary>Side panel with the iVRA test log.</summary>
    public class VRATestLog : UserControl
    {
        public VRATestLog(object context)
        {
            DataContext = context;
        }
    }
}
