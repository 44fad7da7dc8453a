/*
 * A WPF user control whose bindings work against the context object its creator supplies.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Fitting
{
    /// <summary>
    /// Interaction logic for FittingControlsView.xaml
    /// </summary>
    public partial class FittingControlsView : UserControl
    {
        public FittingControlsView(object context)
        {
            // Set before InitializeComponent, so the bindings made there see the context.
            DataContext = context;
            InitializeComponent();
        }
    }
}
