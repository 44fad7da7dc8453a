using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Shows a setting that has no editor as its formatted value.
    /// </summary>
    public partial class DummySettingView : Grid
    {
        public DummySettingView()
        {
            InitializeComponent();
        }

        public DummySettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
