/*
 * A WPF user control that takes its data context from the caller and then loads its XAML.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for ToneSweepCalibrationView.xaml
    /// </summary>
    public partial class ToneSweepCalibrationView : UserControl
    {
        public ToneSweepCalibrationView(object context)
        {
            // Assigning before InitializeComponent lets the XAML bindings resolve against this
            // context as they are created.
            DataContext = context;
            InitializeComponent();
        }
    }
}
