/*
 * A WPF user control whose data context is the object handed in, set before its XAML loads.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for HitBoxVerificationView.xaml
    /// </summary>
    public partial class HitBoxVerificationView : UserControl
    {
        public HitBoxVerificationView(object context)
        {
            // Set first, so the bindings made in InitializeComponent already see the context.
            DataContext = context;
            InitializeComponent();
        }
    }
}
