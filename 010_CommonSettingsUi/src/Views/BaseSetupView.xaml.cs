using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// The tabs of a setup page that the current access level allows, each showing its view.
    /// </summary>
    public partial class BaseSetupView : Grid
    {
        public BaseSetupView()
        {
            InitializeComponent();
        }

        public BaseSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
