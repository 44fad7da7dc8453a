/*
 * In-memory file playlist built from a list of track names, with most IPlaylist members fixed to
 * null or doing nothing. Name is the resource lookup of listName, while Id falls back to the raw
 * listName when no id is given. Equality and hashing compare Name and Id ignoring case, so
 * playlists that differ only in case are equal.
 */
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using System.Collections.Generic;

namespace Modules.BaseModule.ViewModels.Common
{
	internal class SimplePlaylist : IPlaylist
	{
		public SimplePlaylist(string id, string listName, IList<string> files = null)
		{
			if (id != null)
			{
				Id = id;
			}

			if (listName != null)
			{
				// Example: id null and listName "Key" give Id "Key" and Name the resource text for
				// "Key" or its default.
				Name = SuiteProps.ResourceStringOrDefault(listName);
				if (id == null)
				{
					Id = listName;
				}
			}

			if (files != null)
			{
				SetTracks(files);
			}
		}

		public PlaylistType PlaylistType
		{
			get { return PlaylistType.File; }
			// The setter discards values, so the type stays File.
			set { }
		}

		public string Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Reuses the existing list by clearing it; each entry's Name is the given string, Index
		/// its zero-based position, and FileName stays null.
		/// </summary>
		public void SetTracks(IList<string> tracks)
		{
			if (m_audioTracks == null)
			{
				m_audioTracks = new List<IAudioTrack>();
			}
			else
			{
				m_audioTracks.Clear();
			}

			var index = 0;
			foreach (var track in tracks)
			{
				m_audioTracks.Add(new SimpleAudioTrack() { Name = track, Index = index++ });
			}
		}

		private IList<IAudioTrack> m_audioTracks;

		public IList<IAudioTrack> AudioTracks
		{
			get { return m_audioTracks; }
			// Assignments are ignored; tracks change only through SetTracks.
			set { }
		}

		public IList<string> AudioTrackFiles => null;

		public string FilePath => null;

		public int? CalibrationTrackIndex => null;

		public bool? AutoRepeat => null;

		public bool? AutoStop => null;

		public double Gain { get; set; }

		public double? CalibrationGain { get; set; }

		public double LeftAudGain { get; set; }

		public double RightAudGain { get; set; }

		public string GetProperty(string key)
		{
			return null;
		}

		public void Save()
		{
		}

		public bool Equals(IPlaylist playlist, bool strict = false)
		{
			// The strict flag has no effect; a null argument gives false.
			return playlist != null &&
					string.Equals(Name, playlist.Name, System.StringComparison.OrdinalIgnoreCase) &&
					string.Equals(Id, playlist.Id, System.StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as IPlaylist);
		}

		public override int GetHashCode()
		{
			// Hashes the upper-cased values, so playlists equal apart from case hash alike.
			return (Name?.ToUpperInvariant(), Id?.ToUpperInvariant()).GetHashCode();
		}
	}
}
