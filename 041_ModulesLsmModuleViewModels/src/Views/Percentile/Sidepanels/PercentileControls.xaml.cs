/*
 * Assigns the given context before InitializeComponent, so the loaded XAML's bindings start
 * against it.
 */
using System.Windows.Controls;

namespace Modules.LsmModule.Views.Percentile.Sidepanels
{
    public partial class PercentileControls : UserControl
    {
        public PercentileControls(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
