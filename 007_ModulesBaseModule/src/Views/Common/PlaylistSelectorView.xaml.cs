/*
 * Maps key presses to playlist view model commands. Delete and Insert call ShowPlaylistCommand
 * with false and true. Ctrl+Plus toggles hidden playlists and Shift+Plus unhides them all. Ctrl+Up
 * and Ctrl+Down move the list by -1 and +1. A handled key sets e.Handled and refocuses the
 * selected row. Other keys return early and stay unhandled.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Common;
using Common.SuiteTools;

namespace Modules.BaseModule.Views.Common
{
    public partial class PlaylistSelectorView : UserControl
    {
        public PlaylistSelectorView()
        {
            InitializeComponent();
        }
        public PlaylistSelectorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        internal void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The handler does nothing unless the DataContext is a PlaylistSelectorViewModel.
            if (!(DataContext is PlaylistSelectorViewModel playlistSelectorViewModel))
                return;

            switch (e.Key)
            {
                case Key.Delete:
                    playlistSelectorViewModel.ShowPlaylistCommand?.Execute(false);
                    break;
                case Key.Insert:
                    playlistSelectorViewModel.ShowPlaylistCommand?.Execute(true);
                    break;
                case Key.OemPlus:
                    // Ctrl is checked first, so Ctrl+Shift+Plus toggles rather than unhides. Plus
                    // with no modifier still reaches Handled and the refocus below.
                    if (KeyboardHelper.IsCtrlDown)
                        playlistSelectorViewModel.ToggleShowHiddenPlaylistsCommand?.Execute(null);
                    else if (KeyboardHelper.IsShiftDown)
                        playlistSelectorViewModel.UnhideAllPlaylistsCommand?.Execute(null);
                    break;
                case Key.Up:
                    // Arrows without Ctrl return unhandled, so the list keeps its normal up/down
                    // navigation.
                    if (!KeyboardHelper.IsCtrlDown)
                        return;
                    playlistSelectorViewModel.MoveListCommand?.Execute(-1);
                    break;
                case Key.Down:
                    if (!KeyboardHelper.IsCtrlDown)
                        return;
                    playlistSelectorViewModel.MoveListCommand?.Execute(1);
                    break;
                default:
                    return;
            }
            e.Handled = true;
            ScrollIntoView();
        }

        /// <summary>
        /// Re-selects the item at the current index and focuses its row container, so the next
        /// arrow key moves from there.
        /// </summary>
        private void ScrollIntoView()
        {
            int selectedIndex = Playlists.SelectedIndex;
            // The bounds check skips the case with no selection (index -1) and any index outside
            // the items.
            if (selectedIndex >= 0 && selectedIndex < Playlists.Items.Count)
            {
                Playlists.SelectedItem = Playlists.Items.GetItemAt(selectedIndex);
                // The container can be null when the row has no generated container, in which case
                // focus is left unchanged.
                var container = Playlists.ItemContainerGenerator.ContainerFromItem(Playlists.SelectedItem) as ListViewItem;
                container?.Focus(); // maintains focus for subsequent arrowkeys
            }
        }
    }
}
