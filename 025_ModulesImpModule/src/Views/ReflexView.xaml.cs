/*
 * Code-behind for the reflex view; the overload assigns the given data context before
 * InitializeComponent builds the XAML content.
 */
using System.Windows.Controls;
using Modules.ImpModule.ViewModels.Reflex;

namespace Modules.ImpModule.Views
{
    public partial class ReflexView : UserControl
    {
        public ReflexView()
        {
            InitializeComponent();
        }

        public ReflexView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
