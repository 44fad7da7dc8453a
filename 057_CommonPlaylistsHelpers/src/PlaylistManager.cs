using Common.Interfaces.Configuration;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Common.Playlists
{
	/// <summary>
	/// The playlists and speech materials found in the configuration's audio tracks folder (and
	/// its subfolders), read once on first use. Which playlists are hidden is kept per key (the
	/// module using them) in the common settings folder, one playlist id a line.
	/// </summary>
	public class PlaylistManager : IPlaylistManager, ISpeechMaterialManager
	{
		private readonly string m_key;
		private List<Playlist> m_playlists;
		private HashSet<string> m_hiddenIds;

		public PlaylistManager(string key)
		{
			m_key = key;
		}

		private static IConfiguration Configuration => SeldavexServiceProvider.ResolveOrDefault<IConfiguration>();

		public IEnumerable<IPlaylist> Playlists => LoadedPlaylists;

		public IEnumerable<ISpeechMaterial> SpeechMaterials => LoadedPlaylists.Where(n => n.SpeechMaterial != null).Select(n => n.SpeechMaterial);

		public bool IsPlaylistHidden(IPlaylist playlist)
		{
			return playlist != null && HiddenIds.Contains(playlist.Id);
		}

		public void ShowPlaylist(IPlaylist playlist, bool show)
		{
			if (playlist == null || !(show ? HiddenIds.Remove(playlist.Id) : HiddenIds.Add(playlist.Id)))
				return;

			var path = HiddenIdsPath;
			if (path != null)
				File.WriteAllLines(path, m_hiddenIds);
		}

		private List<Playlist> LoadedPlaylists
		{
			get
			{
				if (m_playlists != null)
					return m_playlists;

				m_playlists = new List<Playlist>();
				var folder = Configuration?.AudioTracksPath;
				if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
					return m_playlists;

				foreach (var file in Directory.GetFiles(folder, PlaylistParser.FilePattern, SearchOption.AllDirectories).OrderBy(n => n))
				{
					try
					{
						m_playlists.Add(PlaylistParser.Parse(file));
					}
					catch (Exception e)
					{
						// A faulty file is left out; the others stay usable.
						Trace.TraceError("Playlist {0}: {1}", file, e.Message);
					}
				}
				return m_playlists;
			}
		}

		private string HiddenIdsPath
		{
			get
			{
				var folder = Configuration?.CommonSettingsPath;
				return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "HiddenPlaylists." + m_key + ".txt");
			}
		}

		private HashSet<string> HiddenIds
		{
			get
			{
				if (m_hiddenIds == null)
				{
					var path = HiddenIdsPath;
					m_hiddenIds = path != null && File.Exists(path)
						? new HashSet<string>(File.ReadAllLines(path).Where(n => n.Length > 0))
						: new HashSet<string>();
				}
				return m_hiddenIds;
			}
		}
	}
}
