/*
 * A WPF user control that loads its markup, optionally with a given data context set first.
 */
using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
    public partial class EditClientView : UserControl
    {
        public EditClientView()
        {
            InitializeComponent();
        }

        public EditClientView(object context)
        {
            // Setting the context before InitializeComponent lets bindings resolve against it
            // while the markup is built.
            DataContext = context;
            InitializeComponent();
        }
    }
}
