/*
 * Loads the journal view from XAML and sets no DataContext, so it inherits its parent's.
 */
using System.Windows.Controls;

namespace Common.Print.Views.Standard
{
    public partial class PrintJournalElementView : UserControl
    {
        public PrintJournalElementView()
        {
            InitializeComponent();
        }
    }
}
