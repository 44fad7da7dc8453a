using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Editor of a date setting, within Min and Max.
    /// </summary>
    public partial class DateTimeSettingView : Grid
    {
        public DateTimeSettingView()
        {
            InitializeComponent();
        }

        public DateTimeSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
