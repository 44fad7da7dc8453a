/*
 * WPF user control that assigns the passed data context before its XAML is loaded.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    public partial class SpeakerCalibrationView : UserControl
    {
        public SpeakerCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
