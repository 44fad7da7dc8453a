/*
 * Code-behind of the shown-test view; the second constructor sets the given context as DataContext
 * before loading the XAML.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views
{
    public partial class ShownTestView : UserControl
    {
        public ShownTestView()
        {
            InitializeComponent();
        }

        public ShownTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
