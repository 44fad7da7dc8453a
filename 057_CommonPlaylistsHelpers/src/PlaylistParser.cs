using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Common.Playlists.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Common.Playlists
{
	/// <summary>
	/// Reads a playlist file (*.playlist, text) that lies beside its audio tracks:
	/// <code>
	/// ; ';' starts a comment (whole line or after text); so does '//' after text
	/// Name=Spondees            the name shown (default: the file name)
	/// Id=spondees              stable key (default: the file name)
	/// Type=SpeechFile          File, SpeechFile or CompactDisc (default File)
	/// LeftAudGain=-1.5         input gains (dB) of the two channels
	/// RightAudGain=-1.5
	/// Material=WordList        WordList or QuickSIN: the tracks hold word lists (a speech material)
	/// Schema=3.0.0.0
	///
	/// [Tracks]                 one file a line, relative to the playlist file
	/// Calibration.wav, calibrationtone
	/// List1.wav
	///
	/// [List 1]                 a word list, named by its section
	/// Track=1                  index of its track (default 0)
	/// Channel=left             channel that holds the speech: l/0 left, r/1 right
	/// Binaural=false           both channels hold the speech
	/// Masking=swn,forced,locked,isoffset,level:40   signal (nbn, wbn, swn, oppositechannel), flags, level
	/// airplane, 0:01.500, 0:02.250   a word, its start and end on the track (mm:ss, s.mmm, NNms, NNs)
	/// </code>
	/// </summary>
	internal static class PlaylistParser
	{
		internal const string FilePattern = "*.playlist";
		private const string TracksSection = "tracks";

		internal static Playlist Parse(string path)
		{
			return Parse(File.ReadAllLines(path), path);
		}

		internal static Playlist Parse(IEnumerable<string> lines, string path)
		{
			var directory = Path.GetDirectoryName(path) ?? string.Empty;
			var fileName = Path.GetFileNameWithoutExtension(path);
			var playlist = new Playlist { Id = fileName, Name = fileName };
			var tracks = new List<IAudioTrack>();
			var wordLists = new List<IWordList>();
			string section = null;
			WordList wordList = null;
			SpeechMaterialType? materialType = null;
			string schema = null;

			foreach (var rawLine in lines)
			{
				var line = rawLine.StripComments().Trim();
				if (line.Length == 0)
					continue;

				if (line[0] == '[' && line[line.Length - 1] == ']')
				{
					section = line.Substring(1, line.Length - 2).Trim();
					wordList = null;
					if (!section.Equals(TracksSection, StringComparison.OrdinalIgnoreCase))
					{
						wordList = new WordList { Name = section };
						wordLists.Add(wordList);
					}
					continue;
				}

				if (wordList == null && section != null)
				{
					// [Tracks]
					var file = line.Contains(",") ? line.Before(",") : line;
					if (line.After(",").ToTrackType() == TrackType.CalibrationTone)
						playlist.CalibrationTrackIndex = tracks.Count;
					tracks.Add(new AudioTrack(Path.GetFileNameWithoutExtension(file), tracks.Count, Path.Combine(directory, file)));
					continue;
				}

				var key = line.Before("=").ToLower();
				var value = line.After("=");
				if (wordList == null)
				{
					// Header, before any section
					switch (key)
					{
						case "name":
							playlist.Name = value;
							break;
						case "id":
							playlist.Id = value;
							break;
						case "type":
							playlist.PlaylistType = (PlaylistType)Enum.Parse(typeof(PlaylistType), value, true);
							break;
						case "leftaudgain":
							playlist.LeftAudGain = double.Parse(value, CultureInfo.InvariantCulture);
							break;
						case "rightaudgain":
							playlist.RightAudGain = double.Parse(value, CultureInfo.InvariantCulture);
							break;
						case "material":
							materialType = (SpeechMaterialType)Enum.Parse(typeof(SpeechMaterialType), value, true);
							break;
						case "schema":
							schema = value;
							break;
					}
					continue;
				}

				switch (key)
				{
					case "track":
						wordList.TrackIndex = Convert.ToInt32(value);
						break;
					case "channel":
						wordList.Earside = value.ToEarside();
						break;
					case "binaural":
						wordList.IsBinaural = bool.Parse(value);
						break;
					case "masking":
						wordList.MaskingSignal = value.ToMaskingSignal();
						wordList.MaskingFlags = value.ToMaskingFlags();
						var level = value.ToLevel();
						wordList.MaskingLevel = level == int.MinValue ? (int?)null : level;
						break;
					case "":
						// A word: text, start, end
						var parts = line.Split(',');
						wordList.Words.Add(new Word(
							parts[0].Trim(),
							parts.Length > 1 ? parts[1].Trim().ToTime() : 0,
							parts.Length > 2 ? parts[2].Trim().ToTime() : 0));
						break;
				}
			}

			playlist.AudioTracks = tracks;
			if (materialType != null)
			{
				playlist.SpeechMaterial = new SpeechMaterial(playlist, materialType.Value, schema, wordLists);
			}
			return playlist;
		}
	}
}
