/*
 * Backs one dialog used both to create and to rename a playlist in the shared manager: a null
 * Playlist means create, otherwise edit. Close acts on the pressed button. For Add and Apply the
 * name must pass validation first, and a failed check returns before base.Close, leaving the
 * dialog open for correction.
 */
using System.Linq;
using Common.SuiteTools;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;
using System;
using System.Windows;
using Common.Localization.Properties;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRAPlaylistViewModel : BaseDialogViewModel
    {
        private readonly VRAPlaylistManager m_playlistManager;

        public VRAPlaylistViewModel(VRAPlaylistManager playlistManager)
        {
            m_playlistManager = playlistManager;
        }

        public string PlaylistName
        {
            get => m_playlistName;
            set => SetProperty(value, ref m_playlistName, "PlaylistName");
        }

        string m_playlistName;

        public VRAPlaylist Playlist
        {
            get => m_playlist;
            set => SetProperty(value, ref m_playlist, "Playlist");
        }

        VRAPlaylist m_playlist; // If null then it's a new playlist, otherwise we are editing existing playlist

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            switch (buttonType)
            {
                case ButtonType.Add:
                    // Add new playlist
                    if (!PlaylistValidation())
                        return;

                    // Appended at the end of Playlists; the setup dialog relies on that order to
                    // select the new playlist.
                    m_playlistManager.Playlists.Add(new VRAPlaylist
                    {
                        PlaylistName = PlaylistName
                    });
                    break;

                case ButtonType.Apply:
                    // Edit existing playlist
                    if (!PlaylistValidation())
                        return;

                    m_playlistManager.RenamePlaylist(Playlist, PlaylistName);
                    break;

                case ButtonType.Remove:
                    // Remove deletes the edited playlist through the manager before the dialog
                    // closes.
                    m_playlistManager.DeletePlaylist(Playlist);
                    break;
            }

            base.Close(buttonType);
        }

        /// <summary>
        /// Shows an error and returns false for an empty name or for a name another playlist
        /// already uses.
        /// </summary>
        bool PlaylistValidation()
        {
            if (string.IsNullOrEmpty(PlaylistName))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRAPlaylistNamePathEmptyError);
                return false;
            }

            // Case is ignored and the edited playlist is left out, so renaming Cars to cars
            // passes, while a new playlist named cars is rejected when Cars exists. For a new
            // playlist, Playlist is null, so every existing playlist is compared.
            if (m_playlistManager.Playlists.Where(x => x != Playlist).Any(x => x.PlaylistName.Equals(PlaylistName, StringComparison.OrdinalIgnoreCase)))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRADuplicatePlaylistNameError);
                return false;
            }

            return true;
        }

        protected override FrameworkElement GenerateView()
        {
            return new VRAPlaylistView(this);
        }
    }
}
