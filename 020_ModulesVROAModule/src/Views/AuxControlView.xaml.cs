/*
 * Code-behind for a user control. The second constructor sets the data context before
 * InitializeComponent, so bindings resolve against the given object while the control loads.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for AuxControlView.xaml
    /// </summary>
    public partial class AuxControlView : UserControl
    {
        public AuxControlView()
        {
            this.InitializeComponent();
        }

        public AuxControlView(object context)
        {
            DataContext = context;
            this.InitializeComponent();
        }
    }
}
