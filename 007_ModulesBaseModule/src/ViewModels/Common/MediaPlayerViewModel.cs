/*
 * Wraps an IMediaPlayer for binding. The playlist, the selected track and the repeat flag are
 * pushed onto the player, and the player's PropertyChanged notifications flow back into track
 * selection, the disc playlist and command state. Play is allowed only while IsActive, which only
 * Activate and Deactivate change. The dialog helper, playlist manager and speech settings are
 * optional; without them the selector command is disabled and no last playlist is remembered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.BaseModule.Views.Common;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// Player panel of a test: the playlist and track played by a file or CD media player, play and
    /// stop, repeat and the channel side. A file player's playlist is chosen in the playlist
    /// selector; a CD player's playlist is the disc's tracks.
    /// </summary>
    public class MediaPlayerViewModel : BaseViewModel
    {
        private readonly IDialogHelper m_dialogHelper;
        private readonly IPlaylistManager m_playlistManager;
        private readonly SpeechMaterialSettings m_speechMaterialSettings;
        /// <summary>
        /// Fixed at construction. CompactDisc reverses the direction of the data: tracks are read
        /// from the player instead of files being pushed into it.
        /// </summary>
        private readonly PlaylistType m_playlistType;

        private IMediaPlayer m_mediaPlayer;
        private IPlaylist m_playlist;
        private IAudioTrack m_selectedTrack;
        private Earside m_channelSide = Earside.Both;
        private bool m_isActive;
        private bool m_repeat;
        private bool m_showChannelSide;
        private bool m_showBothChannels = true;
        private bool m_showControls = true;
        private bool m_showRepeat = true;

        /// <summary>
        /// Chains to the short constructor first, so the commands exist before the dependencies are
        /// stored.
        /// </summary>
        public MediaPlayerViewModel(IDialogHelper dialogHelper, IPlaylistManager playlistManager,
            SpeechMaterialSettings speechMaterialSettings, PlaylistType playlistType)
            : this(playlistType)
        {
            m_dialogHelper = dialogHelper;
            m_playlistManager = playlistManager;
            m_speechMaterialSettings = speechMaterialSettings;
        }

        /// <summary>
        /// This constructor leaves the helper, manager and settings null, so SelectPlaylistCommand
        /// never executes and SelectedPlaylist is null.
        /// </summary>
        public MediaPlayerViewModel(PlaylistType playlistType)
        {
            m_playlistType = playlistType;
            PlayCommand = new ManualCommand(() => Play(), () => CanPlay);
            StopCommand = new ManualCommand(() => Stop(), () => IsPlaying);
            // CanExecute checks the helper and the manager because SelectPlaylist uses both
            // without null checks.
            SelectPlaylistCommand = new ManualCommand(SelectPlaylist, () => m_dialogHelper != null && m_playlistManager != null);
        }

        public PlaylistType PlaylistType => m_playlistType;

        public IPlaylistManager PlaylistManager => m_playlistManager;

        /// <summary>
        /// The player of the hardware; a file player gets the playlist's files, a CD player gives
        /// its tracks as the playlist.
        /// </summary>
        public IMediaPlayer MediaPlayer
        {
            get => m_mediaPlayer;
            set
            {
                // Assigning the same player again does nothing, so the player is not stopped and
                // its handler is not attached twice.
                if (m_mediaPlayer == value)
                    return;
                if (m_mediaPlayer != null)
                {
                    // The outgoing player is stopped and unhooked, so it neither keeps playing nor
                    // sends events here.
                    m_mediaPlayer.Stop();
                    m_mediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
                }
                m_mediaPlayer = value;
                if (m_mediaPlayer != null)
                {
                    m_mediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
                    // The new player takes this view model's repeat flag before anything is
                    // loaded.
                    m_mediaPlayer.Repeat = m_repeat;
                    if (m_playlistType == PlaylistType.CompactDisc)
                        UpdateDiscPlaylist();
                    else
                        LoadPlaylist();
                }
                OnPropertyChanged();
                // Play and stop depend on the player, so their enabled state is refreshed.
                UpdateCommands();
            }
        }

        public IPlaylist Playlist
        {
            get => m_playlist;
            set
            {
                // An unchanged playlist ends here: the player is not reloaded and the selected
                // track is kept.
                if (!SetProperty(value, ref m_playlist))
                    return;
                // The last playlist is remembered, so the next activation starts with it.
                if (m_playlist != null && m_speechMaterialSettings != null && m_playlistType != PlaylistType.CompactDisc)
                    m_speechMaterialSettings.LastPlaylistName = m_playlist.Name;
                // Files reach the player before a track is selected, so the index that
                // SelectedTrack sets refers to the new list.
                LoadPlaylist();
                OnPropertyChanged(nameof(Tracks));
                // A null or empty playlist leaves no track selected.
                SelectedTrack = Tracks?.FirstOrDefault();
            }
        }

        public IList<IAudioTrack> Tracks => m_playlist?.AudioTracks;

        public IAudioTrack SelectedTrack
        {
            get => m_selectedTrack;
            set
            {
                if (!SetProperty(value, ref m_selectedTrack))
                    return;
                if (m_mediaPlayer != null && m_selectedTrack != null)
                {
                    // A track's own Index wins; otherwise its position in Tracks is used, so the
                    // third track without an Index gives 2. Writing only on a difference stops a
                    // loop with the player's Index notification.
                    var index = m_selectedTrack.Index ?? Tracks.IndexOf(m_selectedTrack);
                    if (m_mediaPlayer.Index != index)
                        m_mediaPlayer.Index = index;
                }
            }
        }

        /// <summary>
        /// The playlist chosen last (kept in the settings), else the first shown playlist; null
        /// without a playlist manager.
        /// </summary>
        public IPlaylist SelectedPlaylist
        {
            get
            {
                // Hidden playlists are skipped. The result is null without a manager or its list;
                // an empty list also yields null through FirstOrDefault.
                var playlists = m_playlistManager?.Playlists?.Where(p => !m_playlistManager.IsPlaylistHidden(p)).ToList();
                if (playlists == null)
                    return null;
                var lastName = m_speechMaterialSettings?.LastPlaylistName;
                // A remembered name that matches no shown playlist falls back to the first one
                // shown.
                return playlists.FirstOrDefault(p => lastName != null && p.Name == lastName) ?? playlists.FirstOrDefault();
            }
        }

        /// <summary>
        /// The ear the player's sound goes to.
        /// </summary>
        public Earside ChannelSide
        {
            get => m_channelSide;
            set => SetProperty(value, ref m_channelSide);
        }

        public bool ShowChannelSide
        {
            get => m_showChannelSide;
            set => SetProperty(value, ref m_showChannelSide);
        }

        public bool ShowBothChannels
        {
            get => m_showBothChannels;
            set => SetProperty(value, ref m_showBothChannels);
        }

        public bool ShowControls
        {
            get => m_showControls;
            set => SetProperty(value, ref m_showControls);
        }

        public bool ShowRepeat
        {
            get => m_showRepeat;
            set => SetProperty(value, ref m_showRepeat);
        }

        public bool Repeat
        {
            get => m_repeat;
            set
            {
                if (!SetProperty(value, ref m_repeat))
                    return;
                if (m_mediaPlayer != null)
                    m_mediaPlayer.Repeat = m_repeat;
            }
        }

        public bool IsActive
        {
            get => m_isActive;
            private set
            {
                // Only Activate and Deactivate change this; a change refreshes the commands
                // because CanPlay depends on it.
                if (SetProperty(value, ref m_isActive))
                    UpdateCommands();
            }
        }

        /// <summary>
        /// Asked before playing, e.g. whether the test allows a presentation now.
        /// </summary>
        public Func<bool> CanPlayDelegate { get; set; }

        /// <summary>
        /// All three must hold: the panel is active, the player can play, and the test's delegate
        /// agrees (it counts as true when unset).
        /// </summary>
        public bool CanPlay => m_isActive && m_mediaPlayer?.CanPlay == true && (CanPlayDelegate?.Invoke() ?? true);

        public bool IsPlaying => m_mediaPlayer?.IsPlaying == true;

        public ManualCommand PlayCommand { get; }

        public ManualCommand StopCommand { get; }

        public ManualCommand SelectPlaylistCommand { get; }

        /// <summary>
        /// With <paramref name="loadDefault"/> a file player without a playlist takes the
        /// playlist chosen last.
        /// </summary>
        public void Activate(bool loadDefault = true)
        {
            // CD players are skipped because their playlist comes from the disc; a playlist that
            // is already set is kept.
            if (loadDefault && m_playlist == null && m_playlistType != PlaylistType.CompactDisc)
                Playlist = SelectedPlaylist;
            IsActive = true;
        }

        public void Deactivate()
        {
            // Stop rewinds by default, so the next activation starts the track from its beginning.
            Stop();
            IsActive = false;
        }

        public bool Play()
        {
            // When play is not allowed, false is returned without calling the player; otherwise
            // the player's own result is returned.
            if (!CanPlay)
                return false;
            var result = m_mediaPlayer.Play();
            // IsPlaying is announced here as well as on the player's own notification.
            OnPropertyChanged(nameof(IsPlaying));
            UpdateCommands();
            return result;
        }

        /// <summary>
        /// With <paramref name="rewind"/> the track starts from its beginning next time.
        /// </summary>
        public void Stop(bool rewind = true)
        {
            // Without a player, nothing is stopped and no notifications are raised.
            if (m_mediaPlayer == null)
                return;
            m_mediaPlayer.Stop();
            if (rewind)
                m_mediaPlayer.Position = 0;
            OnPropertyChanged(nameof(IsPlaying));
            UpdateCommands();
        }

        private void SelectPlaylist()
        {
            var selector = new PlaylistSelectorViewModel(m_playlistManager, m_playlist);
            // Cancelling, or confirming with no selection, leaves the playlist unchanged.
            if (m_dialogHelper.ShowDialog(selector).IsOK() && selector.SelectedPlaylist != null)
                Playlist = selector.SelectedPlaylist;
        }

        /// <summary>
        /// Hands the playlist's files to a file player.
        /// </summary>
        private void LoadPlaylist()
        {
            // Files go only to players that accept loading, and never to CD players.
            if (m_mediaPlayer == null || !m_mediaPlayer.CanLoad || m_playlistType == PlaylistType.CompactDisc)
                return;
            m_mediaPlayer.Stop();
            m_mediaPlayer.PlaylistName = m_playlist?.Name;
            // A track without a file name is passed by its name; when there is no playlist the
            // player gets an empty list rather than null.
            m_mediaPlayer.Tracks = m_playlist?.AudioTracks?.Select(t => t.FileName ?? t.Name).ToList() ?? new List<string>();
        }

        /// <summary>
        /// The disc's tracks become the playlist of a CD player.
        /// </summary>
        private void UpdateDiscPlaylist()
        {
            // A player without tracks clears the playlist. Going through the Playlist setter also
            // selects the disc's first track.
            Playlist = m_mediaPlayer?.Tracks != null
                ? new SimplePlaylist(m_mediaPlayer.TracksId, m_mediaPlayer.PlaylistName, m_mediaPlayer.Tracks)
                : null;
        }

        private void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IMediaPlayer.Tracks):
                case nameof(IMediaPlayer.TracksId):
                    // A changed track list or id rebuilds the playlist, and only for CD players.
                    if (m_playlistType == PlaylistType.CompactDisc)
                        UpdateDiscPlaylist();
                    break;

                case nameof(IMediaPlayer.Index):
                    var index = m_mediaPlayer.Index;
                    // Finds the track whose own or positional index matches the player's; with
                    // player index 2 and no track indexes, this is the third track. When nothing
                    // matches, the selection is kept.
                    var track = Tracks?.FirstOrDefault(t => (t.Index ?? Tracks.IndexOf(t)) == index);
                    if (track != null)
                        SelectedTrack = track;
                    break;

                case nameof(IMediaPlayer.IsPlaying):
                case nameof(IMediaPlayer.CanPlay):
                    // Forwarded under the same name because this view model exposes IsPlaying and
                    // CanPlay as well.
                    OnPropertyChanged(args.PropertyName);
                    UpdateCommands();
                    break;
            }
        }

        /// <summary>
        /// Refreshes the enabled state of play and stop after anything that feeds CanPlay or
        /// IsPlaying changes.
        /// </summary>
        private void UpdateCommands()
        {
            PlayCommand.Update();
            StopCommand.Update();
        }

        /// <summary>
        /// Each call builds a new view with this view model as its data context.
        /// </summary>
        protected override FrameworkElement GenerateView() => new MediaPlayerView { DataContext = this };
    }
}
