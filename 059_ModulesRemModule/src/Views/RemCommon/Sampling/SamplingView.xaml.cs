/*
 * WPF user control that sets the passed data context, then loads its XAML markup.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon.Sampling
{
    public partial class SamplingView : UserControl
    {
        public SamplingView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
