/*
 * Plain data holders filled by the playlist parser: a playlist with its tracks, gains and optional
 * speech material, each track's name, index and full file path, and a speech material that reads
 * its name and calibration track through the playlist it wraps.
 */
using Common.Interfaces.Playlists;
using System.Collections.Generic;

namespace Common.Playlists
{
	/// <summary>A playlist read from a playlist file.</summary>
	internal class Playlist : IPlaylist
	{
		public PlaylistType PlaylistType { get; set; }

		public string Id { get; set; }

		public string Name { get; set; }

		public IList<IAudioTrack> AudioTracks { get; set; }

		/// <summary>
		/// Index in AudioTracks of the line marked calibrationtone; null when no line is marked,
		/// and a later marked line overwrites an earlier one.
		/// </summary>
		public int? CalibrationTrackIndex { get; set; }

		public double LeftAudGain { get; set; }

		public double RightAudGain { get; set; }

		/// <summary>The word lists on its tracks; null when it holds none.</summary>
		public SpeechMaterial SpeechMaterial { get; set; }
	}

	internal class AudioTrack : IAudioTrack
	{
		public AudioTrack(string name, int index, string fileName)
		{
			Name = name;
			Index = index;
			FileName = fileName;
		}

		public string Name { get; }

		/// <summary>
		/// The track's 0-based position in the Tracks section, e.g. the second line gets 1.
		/// </summary>
		public int? Index { get; }

		public string FileName { get; }
	}

	internal class SpeechMaterial : ISpeechMaterial
	{
		public SpeechMaterial(Playlist playlist, SpeechMaterialType type, string schema, IList<IWordList> wordLists)
		{
			Playlist = playlist;
			Type = type;
			Schema = schema;
			WordLists = wordLists;
		}

		/// <summary>
		/// Read through the playlist, so a later change of its name or calibration track shows here
		/// too.
		/// </summary>
		public string Name => Playlist.Name;

		public SpeechMaterialType Type { get; }

		public string Schema { get; }

		public IList<IWordList> WordLists { get; }

		public int? CalibrationFileIndex => Playlist.CalibrationTrackIndex;

		public IPlaylist Playlist { get; }
	}

	internal enum TrackType
	{
		Regular,
		CalibrationTone,
	}
}
