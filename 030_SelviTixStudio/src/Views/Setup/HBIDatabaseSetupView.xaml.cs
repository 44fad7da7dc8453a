/*
 * A WPF page whose only constructor sets the given data context before InitializeComponent, so
 * bindings loaded from the XAML find it.
 */
using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>The HearingBI database setup page (HBIDatabaseSetupViewModel).</summary>
    public partial class HBIDatabaseSetupView : UserControl
    {
        public HBIDatabaseSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
