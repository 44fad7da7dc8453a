/*
 * A WPF control built either without a data context or with one set before InitializeComponent
 * loads its XAML.
 */
using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    public partial class UserSetupView : UserControl
    {
        public UserSetupView()
        {
            InitializeComponent();
        }

        public UserSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
