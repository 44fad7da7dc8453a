using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Choice of one of the available values from a drop-down list.
    /// </summary>
    public partial class ComboBoxSettingView : Grid
    {
        public ComboBoxSettingView()
        {
            InitializeComponent();
        }

        public ComboBoxSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
