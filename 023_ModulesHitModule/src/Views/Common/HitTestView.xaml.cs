/*
 * A WPF user control bound to the object passed to its constructor.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for HitTestView.xaml
    /// </summary>
    public partial class HitTestView : UserControl
    {
        public HitTestView(object context)
        {
            // Set before the XAML loads, so its bindings see this context at once.
            DataContext = context;
            InitializeComponent();
        }
    }
}
