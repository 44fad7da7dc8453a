using System.Windows.Controls;
using Common.SettingsUi.ViewModels;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Choice of several of the available values by check boxes, each as wide as its text; the setting holds the list of the checked ones.
    /// </summary>
    public partial class ListNonUniformCheckboxSettingView : Grid
    {
        public ListNonUniformCheckboxSettingView()
        {
            InitializeComponent();
        }

        public ListNonUniformCheckboxSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
            ListCheckboxSettingView.SyncSelection(List, (BaseSettingViewModel)context);
        }
    }
}
