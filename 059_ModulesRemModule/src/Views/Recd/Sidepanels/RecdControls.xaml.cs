/*
 * WPF side panel control that takes its data context before its XAML loads.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Recd.Sidepanels
{
    public partial class RecdControls : UserControl
    {
        public RecdControls(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
