/*
 * WPF compact view control that sets the data context, then loads its XAML.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCompact
{
    public partial class RemCompactView : UserControl
    {
        public RemCompactView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
