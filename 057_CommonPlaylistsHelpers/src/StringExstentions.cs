/*
 * String extension helpers for reading playlist text. They split text around separators, strip
 * trailing comments, and turn tokens into ear side, track type, masking signal, masking flags,
 * level and time values. Most token parsers lower-case the text, split it on commas or semicolons
 * and return on the first recognised token; the flag parser combines every match instead. Time
 * parsing calls itself on colon-separated parts, and every branch yields milliseconds.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using System;
using System.Linq;

namespace Common.Playlists.Helpers
{
	internal static class StringExstentions
	{
		public static string Before(this string text, string separator)
		{
			// The search is ordinal. When the separator is missing the result is empty rather than
			// the whole text.
			int idx = text.IndexOf(separator, StringComparison.Ordinal);
			if (idx != -1)
			{
				return text.Substring(0, idx).Trim();
			}
			else
			{
				return string.Empty;
			}
		}

		public static string After(this string text, string separator)
		{
			int idx = text.IndexOf(separator, StringComparison.Ordinal);
			if (idx != -1)
			{
				// Skips past the full separator and trims, so After("vol: 5", ":") gives "5".
				return text.Substring(idx + separator.Length, text.Length - (idx + separator.Length)).Trim();
			}
			else
			{
				return string.Empty;
			}
		}

		public static string UppercaseFirstLetter(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			return char.ToUpper(value[0]) + value.Substring(1);
		}

		internal static string StripComments(this string line)
		{
			line = line.TrimEnd();

			// If it's a full line comment also remove it
			if (!string.IsNullOrEmpty(line) && line[0] == ';')
			{
				return string.Empty;
			}

			// A "//" at position 0 is not cut here, because only matches past the first character
			// count.
			var loc = line.IndexOf("//");
			if (loc > 0)
			{
				line = line.Substring(0, loc).TrimEnd();
			}

			// Any semicolon ends the content, so "a.wav ; note" becomes "a.wav".
			loc = line.IndexOf(";");
			if (loc != -1)
			{
				return line.Substring(0, loc).TrimEnd();
			}

			return line;
		}

		internal static Earside ToEarside(this string text)
		{
			var lowerText = text.ToLower();
			// Left is checked first, so text holding both "l" and "r" maps to Left. Text with
			// neither falls through to the out-of-range value -1.
			if (lowerText.Contains("l") || lowerText.Contains("0"))
			{
				return Earside.Left;
			}
			if (lowerText.Contains("r") || lowerText.Contains("1"))
			{
				return Earside.Right;
			}
			return (Earside)(-1);
		}

		internal static TrackType ToTrackType(this string text)
		{
			return text.ToLower().Trim() == "calibrationtone" ? TrackType.CalibrationTone : TrackType.Regular;
		}

		internal static SignalType ToMaskingSignal(this string text)
		{
			var masterSigs = text.ToLower().Split(',', ';');

			// Tokens are not trimmed, so " nbn" after a comma matches no case.
			foreach (var sig in masterSigs)
			{
				switch (sig)
				{
					case "nbn":
					case "narrownoise":
						return SignalType.NarrowBand;
					case "wbn":
					case "whitenoise":
						return SignalType.WhiteNoise;
					case "swn":
					case "speechnoise":
						return SignalType.SpeechNoise;
					case "oppositechannel":
						return SignalType.Wave;
				}
			}
			return SignalType.None;
		}

		internal static MaskingFlags ToMaskingFlags(this string text)
		{
			var flags = MaskingFlags.None;
			// Unknown tokens are ignored and known ones are OR-ed together, so "forced,locked"
			// sets both flags.
			foreach (var cur in text.ToLower().Split(',', ';'))
			{
				switch (cur)
				{
					case "forced":
						flags |= MaskingFlags.Forced;
						break;
					case "locked":
						flags |= MaskingFlags.Locked;
						break;
					case "isoffset":
						flags |= MaskingFlags.IsOffset;
						break;
				}
			}
			return flags;
		}

		internal static int ToLevel(this string text)
		{
			// The first token holding ':' or '=' decides the level, e.g. "level=40" gives 40. The
			// result is int.MinValue when no token has either.
			foreach (var cur in text.ToLower().Split(',', ';'))
			{
				if (cur.Contains(":"))
				{
					return Convert.ToInt32(After(cur, ":"));
				}
				if (cur.Contains("="))
				{
					return Convert.ToInt32(After(cur, "="));
				}
			}
			return int.MinValue;
		}

		internal static int ToTime(this string text)
		{
			switch (text.Count(c => c == ':'))
			{
				case 1:
					{
						// mm:ss
						var span = text.LastIndexOf(':');
						// "2:30" gives ToTime("2")*60 + ToTime("30") = 2000*60 + 30000 = 150000
						// ms.
						return ToTime(text.Substring(0, span)) * 60 + ToTime(text.Substring(span + 1, text.Length - span - 1));
					}
				case 2:
					{
						// hh:mm:ss
						var span = text.IndexOf(':');
						// "1:02:03" gives 1000*3600 + ToTime("02:03") = 3600000 + 123000 = 3723000
						// ms.
						return ToTime(text.Substring(0, span)) * 60 * 60 + ToTime(text.Substring(span + 1, text.Length - span - 1));
					}
				case 3:
					{
						var span = text.LastIndexOf(':');
						// With four fields, the last one is added unscaled as milliseconds.
						return ToTime(text.Substring(0, span)) + Convert.ToInt32(text.Substring(span + 1));
					}
				default:
					{
						// If it's formatted with fractional seconds return total ms
						if (text.Contains('.'))
						{
							// The digits after the dot are read as a fraction of a second, so
							// "1.250" gives 1250 and "1.5" gives 1500.
							var v = text.Split('.');
							return (Convert.ToInt32(v[0]) * 1000) + Convert.ToInt32(v[1].PadRight(3, '0').Substring(0, 3));
						}

						if (text.Contains("ms"))
						{
							// 250ms
							return Convert.ToInt32(text.Substring(0, text.Length - 2));
						}

						// A trailing "s" is dropped, so "5s" gives 5000.
						if (text.Contains("s"))
						{
							text = text.Substring(0, text.Length - 1);
						}

						// Last resort - assume it is seconds
						return Convert.ToInt32(text) * 1000;
					}
			}
		}
	}
}
