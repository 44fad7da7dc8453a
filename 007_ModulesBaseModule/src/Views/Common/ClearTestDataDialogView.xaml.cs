/*
 * Code-behind of the clear-test-data dialog view; the second constructor sets the given context as
 * DataContext before loading the XAML.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    public partial class ClearTestDataDialogView : UserControl
    {
        public ClearTestDataDialogView()
        {
            InitializeComponent();
        }

        public ClearTestDataDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
