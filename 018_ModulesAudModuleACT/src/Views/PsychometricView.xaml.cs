/*
 * Hosts the psychometric view, whose bindings read the object given as its data context.
 */
using System.Windows.Controls;

namespace Modules.AudModule.ACT.Views
{
    public partial class PsychometricView : UserControl
    {
        public PsychometricView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
