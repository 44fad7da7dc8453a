/*
 * WPF user control whose code-behind only loads its XAML, optionally taking a caller-supplied data
 * context.
 */
using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    public partial class SaveLoadSettingsDialogView : UserControl
    {
        public SaveLoadSettingsDialogView()
        {
            InitializeComponent();
        }

        public SaveLoadSettingsDialogView(object context)
        {
            // Assigned before InitializeComponent so bindings already see this context while the
            // markup loads.
            DataContext = context;
            InitializeComponent();
        }
    }
}
