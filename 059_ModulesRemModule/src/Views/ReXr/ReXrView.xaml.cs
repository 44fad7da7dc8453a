/*
 * Sets the given context as DataContext, then builds the XAML-defined content.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.ReXr
{
    public partial class ReXrView : UserControl
    {
        public ReXrView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
