using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Common.Interfaces.ModuleInterface;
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
            // The keys go to the shown module, in the preview and the normal pass, with the modifiers held.
            KeyPreviewDownHandler = (key, repeat) => ModuleKeyboardHandler?.HandlePreviewKeyDown(new KeyEvent(key, Keyboard.Modifiers), repeat);
            KeyDownHandler = (key, repeat) => ModuleKeyboardHandler?.HandleKeyDown(new KeyEvent(key, Keyboard.Modifiers), repeat);
            KeyPreviewUpHandler = key => ModuleKeyboardHandler?.HandlePreviewKeyUp(new KeyEvent(key, Keyboard.Modifiers));
            KeyUpHandler = key => ModuleKeyboardHandler?.HandleKeyUp(new KeyEvent(key, Keyboard.Modifiers));
        }

        /// <summary>The keyboard handler of the module shown; none while the setup is.</summary>
        private IKeyboardHandler ModuleKeyboardHandler =>
            DataContext is MainViewModel viewModel && !viewModel.IsSetupShown ? viewModel.SelectedModule?.KeyboardHandler : null;

        /// <summary>Closing the window ends the program (which saves first, after asking); cancelling the question keeps it open.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel && DataContext is MainViewModel viewModel)
                e.Cancel = !viewModel.CloseApplication();
        }
    }
}
