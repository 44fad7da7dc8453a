/*
 * A WPF user control; its constructor makes the given object the data context before building the
 * XAML.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for HitSpeakerCalibrationView.xaml
    /// </summary>
    public partial class HitSpeakerCalibrationView : UserControl
    {
        public HitSpeakerCalibrationView(object context)
        {
            // Coming first means bindings find the context as soon as InitializeComponent creates
            // them.
            DataContext = context;
            InitializeComponent();
        }
    }
}
