/*
 * Code-behind for a user control; the context constructor sets DataContext before
 * InitializeComponent, while the parameterless one leaves it inherited or set later.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VRAScreeningControlView.xaml
    /// </summary>
    public partial class VRAScreeningControlView : UserControl
    {
        public VRAScreeningControlView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public VRAScreeningControlView()
        {
            InitializeComponent();
        }
    }
}
