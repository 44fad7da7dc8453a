/*
 * WPF list control that assigns the given data context before its XAML is loaded.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    public partial class SpeakerCalibrationListView : UserControl
    {
        public SpeakerCalibrationListView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
