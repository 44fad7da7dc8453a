/*
 * A WPF user control that binds to whatever object its creator passes in.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for HitMicCalibrationView.xaml
    /// </summary>
    public partial class HitMicCalibrationView : UserControl
    {
        public HitMicCalibrationView(object context)
        {
            // Assigned before InitializeComponent, so the XAML bindings resolve against it from
            // the start.
            DataContext = context;
            InitializeComponent();
        }
    }
}
