/*
 * Six user controls for the setup dialogs share one pattern. Each constructor takes any object,
 * makes it the DataContext and then loads the XAML. The view therefore binds to whatever object
 * the caller passes, with no type check.
 */
using System.Windows.Controls;

// The setup dialogs' views; each one's XAML shows the dialog's view model it is given.
namespace Modules.VROAModule.Views.Setup
{
    public partial class VROASetupView : UserControl
    {
        public VROASetupView(object context)
        {
            // DataContext is set before InitializeComponent so that the bindings the XAML creates
            // find the given object as soon as they are made, rather than first finding no
            // context.
            DataContext = context;
            InitializeComponent();
        }
    }

    public partial class VRAPlaylistSetupView : UserControl
    {
        public VRAPlaylistSetupView(object context)
        {
            // The same order, context first, holds in every constructor here.
            DataContext = context;
            InitializeComponent();
        }
    }

    public partial class VRAPlaylistView : UserControl
    {
        public VRAPlaylistView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }

    public partial class VRARewardVideoSelectorView : UserControl
    {
        public VRARewardVideoSelectorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }

    public partial class VRAVideoDetailsView : UserControl
    {
        public VRAVideoDetailsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }

    public partial class VRAVideoSetupView : UserControl
    {
        public VRAVideoSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
