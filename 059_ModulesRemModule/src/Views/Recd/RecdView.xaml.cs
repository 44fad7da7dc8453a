/*
 * WPF user control that sets the given data context before its XAML loads.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Recd
{
    public partial class RecdView : UserControl
    {
        public RecdView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
