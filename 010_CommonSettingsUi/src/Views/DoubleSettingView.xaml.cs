using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Editor of a number setting typed as text.
    /// </summary>
    public partial class DoubleSettingView : Grid
    {
        public DoubleSettingView()
        {
            InitializeComponent();
        }

        public DoubleSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
