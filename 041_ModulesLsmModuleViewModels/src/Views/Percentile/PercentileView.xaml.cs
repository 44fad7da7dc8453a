/*
 * Sets DataContext before InitializeComponent so the XAML binds against the passed context.
 */
using System.Windows.Controls;

namespace Modules.LsmModule.Views.Percentile
{
    public partial class PercentileView : UserControl
    {
        public PercentileView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
