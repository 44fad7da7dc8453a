/*
 * Code-behind for the logging table window: Esc closes it, and its always-on-top state follows the
 * TopmostLoggingWindow setting of the bound view model's settings object. The Loaded handler
 * applies the setting and subscribes to its change events, the Closing handler unsubscribes, and
 * the Deactivated handler raises the window again while the setting is on. Every handler
 * null-checks the view model and its settings, so with another DataContext only Esc does anything.
 */
using Common.Interfaces.Configuration;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.VROAModule.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VRALoggingTableWindow.xaml
    /// </summary>
    public partial class VRALoggingTableWindow : Common.SybeVel.Controls.StyledWindow
    {
        public VRALoggingTableWindow()
        {
            InitializeComponent();

            // Close modal window on Esc key
            this.PreviewKeyDown += (s, e) => HandleEsc(s, e);
        }

        public VRALoggingTableWindow(object context)
        {
            this.DataContext = context;
            InitializeComponent();

            // Close modal window on Esc key
            this.PreviewKeyDown += (s, e) => HandleEsc(s, e);
        }

        /// <summary>
        /// PreviewKeyDown tunnels from the window down, so Esc reaches this handler before any
        /// focused child sees the key.
        /// </summary>
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        #region Properties

        //Given to title bar then rendered last
        public UIElement TitleBarIcon =>
            SuiteProps.Resolve<IConfiguration>()?.TitleBarIcon ?? new Common.Icons.SelviTixLogo();

        /// <summary>
        /// Null whenever DataContext is some other type, which is why each use goes through ?. or a
        /// null check.
        /// </summary>
        private VRALoggingViewModel VRALoggingViewModel => DataContext as VRALoggingViewModel;

        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (VRALoggingViewModel?.VROASettings != null)
            {
                VRALoggingViewModel.VROASettings.PropertyChanged += OnVROASettingsPropertyChanged;

                if (VRALoggingViewModel.VROASettings.TopmostLoggingWindow)
                {
                    this.Topmost = true;
                }
            }
        }

        private void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields just "TopmostLoggingWindow", so only that property's change is acted
            // on.
            if (e.PropertyName == nameof(VRALoggingViewModel.VROASettings.TopmostLoggingWindow))
            {
                if (VRALoggingViewModel?.VROASettings != null)
                {
                    //Reset to false, doing it again below to show window on top
                    this.Topmost = false;

                    if (VRALoggingViewModel.VROASettings.TopmostLoggingWindow)
                    {
                        this.Topmost = true;
                    }
                }
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (VRALoggingViewModel?.VROASettings != null)
            {
                VRALoggingViewModel.VROASettings.PropertyChanged -= OnVROASettingsPropertyChanged;
            }
        }

        private void OnDeactivated(object sender, System.EventArgs e)
        {
            //Set them back on top after user clicks on app, otherwise log it goes behind all windows
            if (VRALoggingViewModel?.VROASettings != null && VRALoggingViewModel.VROASettings.TopmostLoggingWindow)
            {
                // Toggling off and then on makes the window restack above others; assigning true
                // while it is already true would be no change.
                this.Topmost = false;
                this.Topmost = true;
            }
        }
    }
}
