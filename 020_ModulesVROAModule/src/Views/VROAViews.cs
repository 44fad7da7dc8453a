using System.Windows.Controls;

// Views that the module's view models name; each one's XAML shows the object it is given.
namespace Modules.VROAModule.Views
{
    /// <summary>The module's tool bar: shows the VROA view model.</summary>
    public partial class ToolbarView : UserControl
    {
        public ToolbarView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }

    /// <summary>Side panel with the session overlays (earlier VRA sessions drawn in grey).</summary>
    public partial class VRAOverlays : UserControl
    {
        public VRAOverlays(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }

    /// <summary>Side panel with the iVRA test log.</summary>
    public partial class VRATestLog : UserControl
    {
        public VRATestLog(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
