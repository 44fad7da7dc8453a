/*
 * Text setting editor whose constructor that takes a context sets it as DataContext, so the
 * bindings of its markup use that object.
 */
using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Editor of a text setting.
    /// </summary>
    public partial class StringSettingView : Grid
    {
        public StringSettingView()
        {
            InitializeComponent();
        }

        public StringSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
