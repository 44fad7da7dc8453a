/*
 * Grid code-behind whose context constructor sets DataContext before the markup loads, so bindings
 * resolve against it from the start.
 */
using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Interaction logic for BoolSettingView.xaml
    /// </summary>
    public partial class BoolSettingView : Grid
    {
        public BoolSettingView()
        {
            InitializeComponent();
        }

        public BoolSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
