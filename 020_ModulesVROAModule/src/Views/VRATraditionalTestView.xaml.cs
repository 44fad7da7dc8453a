/*
 * Code-behind for a user control with two constructors, one loading the markup alone and one
 * setting the supplied context as DataContext before loading.
 */
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VRATraditionalTestView.xaml
    /// </summary>
    public partial class VRATraditionalTestView : UserControl
    {
        public VRATraditionalTestView()
        {
            InitializeComponent();
        }

        public VRATraditionalTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
