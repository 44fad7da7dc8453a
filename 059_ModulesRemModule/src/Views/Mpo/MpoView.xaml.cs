/*
 * Sets the given context as DataContext, then builds the XAML-defined content.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Mpo
{
    public partial class MpoView : UserControl
    {
        public MpoView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
