using System.Windows.Controls;

namespace Modules.HlsMhaModule.Views.Mha
{
    /// <summary>
    /// Interaction logic for MhaTestView, just here for MvvmTools:s auto-resolving of the view, it shouldn't happen when using xaml.
    /// </summary>
    public partial class MhaTestView : UserControl
    {

        /// <summary>
        /// Parameterless constructor used when the view is created from XAML.
        /// </summary>
        public MhaTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve against the context
        /// straight away.
        /// </summary>
        public MhaTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
