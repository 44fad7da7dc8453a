/*
 * Hosts the ACT test view, which binds to whatever object is passed in.
 */
using System.Windows.Controls;

namespace Modules.AudModule.ACT.Views
{
    public partial class ActTestView : UserControl
    {
        public ActTestView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
