using System.ComponentModel;
using System.Windows;
using Common.SybeVel.Controls;
using SelviTix.Studio.ViewModels;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// The program's main window: the tools, the module buttons and the selected module (or the
    /// setup).
    /// </summary>
    public partial class MainWindow : StyledWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public MainWindow(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        /// <summary>Closing the window ends the program (which saves first, after asking); cancelling the question keeps it open.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel && DataContext is MainViewModel viewModel)
                e.Cancel = !viewModel.CloseApplication();
        }
    }
}
