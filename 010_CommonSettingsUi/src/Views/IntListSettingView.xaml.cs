using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Interaction logic for IntListSettingView.xaml
    /// </summary>
    public partial class IntListSettingView : Grid
    {
        public IntListSettingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings in the markup resolve against
        /// the context from the start.
        /// </summary>
        public IntListSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
