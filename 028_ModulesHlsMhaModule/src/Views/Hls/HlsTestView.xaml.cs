using System.Windows.Controls;

namespace Modules.HlsMhaModule.Views.Hls
{
    /// <summary>
    /// Interaction logic for HlsTestView, just here for MvvmTools:s auto-resolving of the view, it shouldn't happen when using xaml.
    /// </summary>
    public partial class HlsTestView : UserControl
    {

        /// <summary>
        /// Parameterless constructor used when the view is created from XAML.
        /// </summary>
        public HlsTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve against the context
        /// straight away.
        /// </summary>
        public HlsTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
