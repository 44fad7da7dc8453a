using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Editor of a file or folder path, typed or browsed for.
    /// </summary>
    public partial class FilePathSettingView : Grid
    {
        public FilePathSettingView()
        {
            InitializeComponent();
        }

        public FilePathSettingView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
