using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;
using Modules.BaseModule.Views.Common;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// Dialog choosing a playlist of the manager. Playlists can be hidden from the list and shown
    /// again, and the focused one moved up or down in it.
    /// </summary>
    public class PlaylistSelectorViewModel : BaseDialogViewModel
    {
        private readonly IPlaylistManager m_playlistManager;
        private readonly DialogButton m_selectButton;
        private PlaylistViewModel m_focusedPlaylist;
        private bool m_showHiddenPlaylists;

        public PlaylistSelectorViewModel(IPlaylistManager playlistManager, IPlaylist selectedPlaylist = null)
        {
            m_playlistManager = playlistManager;
            m_buttons.Clear();
            m_buttons.Add(m_selectButton = new DialogButton(ButtonType.Select, () => m_focusedPlaylist != null));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));

            ShowPlaylistCommand = new GenericManualCommand<bool>(ShowPlaylist);
            ToggleShowHiddenPlaylistsCommand = new ManualCommand(() => ShowHiddenPlaylists = !ShowHiddenPlaylists);
            UnhideAllPlaylistsCommand = new ManualCommand(UnhideAllPlaylists);
            MoveListCommand = new GenericManualCommand<int>(MoveList);

            UpdatePlaylists();
            FocusedPlaylist = Playlists.FirstOrDefault(p => p.Playlist == selectedPlaylist) ?? Playlists.FirstOrDefault();
        }

        public IPlaylistManager PlaylistManager => m_playlistManager;

        public ObservableCollection<PlaylistViewModel> Playlists { get; } = new ObservableCollection<PlaylistViewModel>();

        public PlaylistViewModel FocusedPlaylist
        {
            get => m_focusedPlaylist;
            set
            {
                if (SetProperty(value, ref m_focusedPlaylist))
                    m_selectButton.Update();
            }
        }

        /// <summary>
        /// The playlist chosen; null when none is focused.
        /// </summary>
        public IPlaylist SelectedPlaylist => m_focusedPlaylist?.Playlist;

        /// <summary>
        /// While true, hidden playlists are listed too, so they can be shown again.
        /// </summary>
        public bool ShowHiddenPlaylists
        {
            get => m_showHiddenPlaylists;
            set
            {
                if (SetProperty(value, ref m_showHiddenPlaylists))
                    UpdatePlaylists();
            }
        }

        /// <summary>Shows (true) or hides (false) the focused playlist.</summary>
        public GenericManualCommand<bool> ShowPlaylistCommand { get; }

        public ManualCommand ToggleShowHiddenPlaylistsCommand { get; }

        public ManualCommand UnhideAllPlaylistsCommand { get; }

        /// <summary>Moves the focused playlist by the given number of places (-1 up, 1 down).</summary>
        public GenericManualCommand<int> MoveListCommand { get; }

        private void ShowPlaylist(bool show)
        {
            if (m_focusedPlaylist == null)
                return;
            var index = Playlists.IndexOf(m_focusedPlaylist);
            m_focusedPlaylist.IsHidden = !show;
            UpdatePlaylists();
            // A playlist that left the list hands the focus to the one in its place.
            if (!Playlists.Contains(m_focusedPlaylist))
                FocusedPlaylist = Playlists.Count > 0 ? Playlists[System.Math.Min(index, Playlists.Count - 1)] : null;
        }

        private void UnhideAllPlaylists()
        {
            foreach (var playlist in m_playlistManager.Playlists.Where(m_playlistManager.IsPlaylistHidden).ToList())
                m_playlistManager.ShowPlaylist(playlist, true);
            UpdatePlaylists();
        }

        private void MoveList(int offset)
        {
            if (m_focusedPlaylist == null)
                return;
            var index = Playlists.IndexOf(m_focusedPlaylist);
            var newIndex = index + offset;
            if (index < 0 || newIndex < 0 || newIndex >= Playlists.Count)
                return;
            Playlists.Move(index, newIndex);
        }

        /// <summary>
        /// Lists the manager's playlists, leaving out hidden ones unless they are to be shown; the
        /// entries already listed keep their places.
        /// </summary>
        private void UpdatePlaylists()
        {
            var playlists = m_playlistManager?.Playlists?
                .Where(p => m_showHiddenPlaylists || !m_playlistManager.IsPlaylistHidden(p)).ToList();
            if (playlists == null)
                return;
            foreach (var item in Playlists.Where(vm => !playlists.Contains(vm.Playlist)).ToList())
                Playlists.Remove(item);
            foreach (var playlist in playlists.Where(p => Playlists.All(vm => vm.Playlist != p)))
                Playlists.Add(new PlaylistViewModel(this, playlist));
        }

        protected override FrameworkElement GenerateView() => new PlaylistSelectorView(this);
    }
}
