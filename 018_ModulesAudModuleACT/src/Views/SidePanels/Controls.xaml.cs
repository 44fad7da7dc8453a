/*
 * Side panel control that takes its data context from the object passed in.
 */
using System.Windows.Controls;

namespace Modules.AudModule.ACT.Views.SidePanels
{
    public partial class Controls : UserControl
    {
        public Controls(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
