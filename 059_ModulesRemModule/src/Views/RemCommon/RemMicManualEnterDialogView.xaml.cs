/*
 * WPF dialog control that sets the passed data context before loading its XAML markup.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    public partial class RemMicManualEnterDialogView : UserControl
    {
        public RemMicManualEnterDialogView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
