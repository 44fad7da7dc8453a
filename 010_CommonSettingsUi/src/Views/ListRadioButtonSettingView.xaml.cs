using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Choice of one of the available values by radio buttons of one width.
    /// </summary>
    public partial class ListRadioButtonSettingView : Grid
    {
        public ListRadioButtonSettingView()
        {
            InitializeComponent();
        }

        public ListRadioButtonSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
