using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Choice of one of the available values by radio buttons, each as wide as its text.
    /// </summary>
    public partial class ListNonUniformRadioButtonSettingView : Grid
    {
        public ListNonUniformRadioButtonSettingView()
        {
            InitializeComponent();
        }

        public ListNonUniformRadioButtonSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
