/*
 * Code-behind for a test view user control: one constructor just loads the markup, the other first
 * binds the given object as its DataContext.
 */
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VroaTestView.xaml
    /// </summary>
    public partial class VRATestView : UserControl
    {
        public VRATestView()
        {
            InitializeComponent();
        }

        public VRATestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
