/*
 * A word list as read from one non-track section of a playlist file, with its track, speech
 * channel and masking settings, and its words with their start and end on the track.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using System.Collections.Generic;

namespace Common.Playlists
{
	/// <summary>The words recorded on one track of a speech material.</summary>
	public class WordList : IWordList
	{
		public string Name { get; set; }

		public IList<IWord> Words { get; } = new List<IWord>();

		/// <summary>
		/// 0 when the section has no Track line.
		/// </summary>
		public int TrackIndex { get; set; }

		public Earside Earside { get; set; }

		public bool IsBinaural { get; set; }

		public SignalType MaskingSignal { get; set; }

		public MaskingFlags MaskingFlags { get; set; }

		/// <summary>
		/// Null when the Masking value yields no level.
		/// </summary>
		public int? MaskingLevel { get; set; }
	}

	internal class Word : IWord
	{
		public Word(string text, int startTime, int endTime)
		{
			Text = text;
			StartTime = startTime;
			EndTime = endTime;
		}

		public string Text { get; }

		/// <summary>
		/// 0 when the word line gives no start.
		/// </summary>
		public int StartTime { get; }

		public int EndTime { get; }
	}
}
