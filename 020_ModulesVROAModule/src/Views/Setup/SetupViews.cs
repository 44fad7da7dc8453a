using System.Windows.Controls;

// The setup dialogs' views in their plainest form: each shows the dialog's view model it is given.
namespace Modules.VROAModule.Views.Setup
{
    public class VROASetupView : UserControl
    {
        public VROASetupView(object context)
        {
            DataContext = context;
        }
    }

    public class VRAPlaylistSetupView : UserControl
    {
        public VRAPlaylistSetupView(object context)
        {
            DataContext = context;
        }
    }

    public class VRAPlaylistView : UserControl
    {
    }

    public class VRARewardVideoSelectorView : UserControl
    {
    }

    public class VRAVideoDetailsView : UserControl
    {
        public VRAVideoDetailsView(object context)
        {
            DataContext = context;
        }
    }

    public class VRAVideoSetupView : UserControl
    {
        public VRAVideoSetupView(object context)
        {
            DataContext = context;
        }
    }
}
