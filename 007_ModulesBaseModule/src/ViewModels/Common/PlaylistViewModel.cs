/*
 * Wraps one playlist for binding; its hidden and focused flags are not stored here but read each
 * time from the selector's playlist manager and the selector itself.
 */
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Common
{
	public class PlaylistViewModel : PropertyChangeHelper
	{
		#region Fields

		private readonly PlaylistSelectorViewModel m_selectorVm;
		private readonly IPlaylistManager m_playlistManager;
		private readonly IPlaylist m_playlist;

		#endregion

		#region Constructors

		public PlaylistViewModel(PlaylistSelectorViewModel vm, IPlaylist pl)
		{
			m_selectorVm = vm;
			m_playlistManager = vm.PlaylistManager;
			m_playlist = pl;

		}
		#endregion

		#region Properties

		public IPlaylist Playlist
		{
			get{return m_playlist;}
		}

		public string Name
		{
			get{return Playlist.Name;}
		}

		public bool IsHidden
		{
			get { return m_playlistManager.IsPlaylistHidden(m_playlist); }
			set
			{
				// Returning on an unchanged value skips the manager call and a redundant change
				// notification.
				if (value == IsHidden)
					return;
				// The manager takes a show flag, so setting IsHidden to true calls
				// ShowPlaylist(playlist, false).
				m_playlistManager.ShowPlaylist(m_playlist, !value);
				OnPropertyChanged("IsHidden");
			}
		}

		public bool IsFocused
		{
			// Focus is compared by reference to the selector's single focused item.
			get { return m_selectorVm.FocusedPlaylist == this; }
			set
			{
				if (value == IsFocused)
					return;
				m_selectorVm.FocusedPlaylist = this;
				OnPropertyChanged("IsFocused");
			}
		}
		#endregion
	}
}
