using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// The editors of a generic setup tab under their group headers, then its extra view.
    /// </summary>
    public partial class GenericSetupTabView : Grid
    {
        public GenericSetupTabView()
        {
            InitializeComponent();
        }

        public GenericSetupTabView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
