/*
 * A WPF user control that shows the context object it is given.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for HitResultTestView.xaml
    /// </summary>
    public partial class HitResultTestView : UserControl
    {
        public HitResultTestView(object context)
        {
            // Set ahead of InitializeComponent, so bindings created while loading the XAML find
            // this context.
            DataContext = context;
            InitializeComponent();
        }
    }
}
