/*
 * A WPF user control that uses the given object as its data context.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Fitting
{
    /// <summary>
    /// Interaction logic for FittingTestView.xaml
    /// </summary>
    public partial class FittingTestView : UserControl
    {
        public FittingTestView(object context)
        {
            // Assigned ahead of InitializeComponent, so bindings created while the XAML loads find
            // this context.
            DataContext = context;
            InitializeComponent();
        }
    }
}
