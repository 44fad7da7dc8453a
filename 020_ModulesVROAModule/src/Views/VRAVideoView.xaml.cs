/*
 * Styled window code-behind: passes a markup placeholder to its video view model on load and lets
 * buttons close popups.
 */
using Common.SybeVel.Controls;
using Localization;
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VRAVideoView.xaml
    /// </summary>
    public partial class VRAVideoView : StyledWindow
    {
        public VRAVideoView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            VRAVideoViewModel viewModel = DataContext as VRAVideoViewModel;
            // Loaded fires after the markup's elements exist, so the placeholder is ready to hand
            // over.
            viewModel.OnWindowLoaded(VoHwndHostPlaceholder);
        }

        private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag names the popup to close; any other Tag is ignored.
            if ((sender as FrameworkElement)?.Tag is Popup popup)
            {
                popup.IsOpen = false;
            }
        }
    }
}
