/*
 * Sets the given context as DataContext, then builds this side panel's XAML content.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.ReXr.Sidepanels
{
    public partial class Controls : UserControl
    {
        public Controls(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
