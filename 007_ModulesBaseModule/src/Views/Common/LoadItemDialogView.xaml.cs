/*
 * Code-behind of the load-item dialog view; the second constructor sets the given context as
 * DataContext before loading the XAML.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    public partial class LoadItemDialogView : UserControl
    {
        public LoadItemDialogView()
        {
            InitializeComponent();
        }

        public LoadItemDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
