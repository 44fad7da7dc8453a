/*
 * Code-behind for the controls view; the second constructor sets the data context before the XAML
 * content loads.
 */
using System.Windows.Controls;

namespace Modules.ImpModule.Views
{
    public partial class ControlsView : UserControl
    {
        public ControlsView()
        {
            InitializeComponent();
        }

        public ControlsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
