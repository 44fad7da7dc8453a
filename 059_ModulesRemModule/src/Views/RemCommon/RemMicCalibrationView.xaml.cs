/*
 * WPF user control that gets its data context first and only then loads its XAML.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    public partial class RemMicCalibrationView : UserControl
    {
        public RemMicCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
