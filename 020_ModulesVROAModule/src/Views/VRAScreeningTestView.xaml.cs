/*
 * Code-behind that only loads its markup; passing a context assigns it as DataContext before
 * InitializeComponent, otherwise the control uses whatever DataContext it inherits.
 */
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VRAScreeningTestView.xaml
    /// </summary>
    public partial class VRAScreeningTestView : UserControl
    {
        public VRAScreeningTestView()
        {
            InitializeComponent();
        }

        public VRAScreeningTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
