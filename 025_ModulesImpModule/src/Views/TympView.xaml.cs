/*
 * Code-behind for the tymp view, optionally taking its data context, which is set before the XAML
 * is initialized.
 */
using System.Windows.Controls;
using Modules.ImpModule.ViewModels.Tymp;

namespace Modules.ImpModule.Views
{
    public partial class TympView : UserControl
    {
        public TympView()
        {
            InitializeComponent();
        }

        public TympView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
