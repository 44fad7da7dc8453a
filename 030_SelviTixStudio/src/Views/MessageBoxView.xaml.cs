/*
 * A WPF control created either bare or with a data context, which is set before
 * InitializeComponent loads its XAML.
 */
using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
    public partial class MessageBoxView : UserControl
    {
        public MessageBoxView()
        {
            InitializeComponent();
        }

        public MessageBoxView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
