/*
 * Code-behind for a WPF user control that can receive its data context when constructed.
 */
using System.Windows.Controls;

namespace Common.Data.Common.Views
{
    public partial class SaveSessionDialogView : UserControl
    {
        public SaveSessionDialogView()
        {
            InitializeComponent();
        }
        
        public SaveSessionDialogView(object context)
        {
            // Set before InitializeComponent so the XAML content is built with it in place.
            DataContext = context;
            InitializeComponent();
        }
    }
}
