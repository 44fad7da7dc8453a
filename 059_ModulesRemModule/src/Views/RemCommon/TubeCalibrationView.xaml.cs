/*
 * WPF user control that sets its data context from the argument, then loads its XAML.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    public partial class TubeCalibrationView : UserControl
    {
        public TubeCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
