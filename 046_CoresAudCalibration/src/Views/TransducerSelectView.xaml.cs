/*
 * Code-behind of a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Cores.AudCalibration.Views
{
    public partial class TransducerSelectView : UserControl
    {
        public TransducerSelectView()
        {
            InitializeComponent();
        }
    }
}
