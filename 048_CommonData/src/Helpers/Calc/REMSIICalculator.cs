/*
 * Computes a weighted per-band score from probe output levels and an audiogram. The probe points
 * are resampled to third-octave bands when needed. Each band from index 1 upward takes the point
 * nearest its midband frequency, looks up the audiogram level there, and adds the product of the
 * REMSII steps weighted by that band's importance. Null is returned when the inputs are null, a
 * required audiogram frequency is missing, or any band lacks a nearby point or a level.
 */
using System.Linq;

using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Data.Helpers.Calc
{
	public class REMSIICalculator
	{
		public static double? CalculateSII(AudiometryCurveData audCurveData, ProbePoint[] points)
		{
			if (audCurveData == null || points == null)
				return null;

			if (!CheckRequiredFrequencies(audCurveData))
				return null;

			points = Get3rdOctavePoints(points);

			int s = 1; // first non-zero span
			int c = 1; // by default, the midband frequencies start after the first interpolated value.

			double result = 0;
			// Index 0 is skipped; its minimum audible pressure is NaN and its importance is 0.
			for (int i = s; i < REMSII.m_nominalMidbandFreq.Length; ++i)
			{
				int freq = REMSII.m_nominalMidbandFreq[i];
				double map = REMSII.MinAudiblePressure(i);
				double lfa = REMSII.CalcLFA(i);
				double sfa = REMSII.CalcSFA(i);

				// Each band takes the point nearest its midband frequency, within half a third-octave.
				int k = FindBandIndex(points, freq);
				if (k < 0)
					return null;
				double input = points[k].Output;
				double? level = audCurveData.FindLevel(freq, false, true);
				if (!level.HasValue)
					return null;
				
				// The band's precomputed values are passed so each lookup happens once per band.
				double step1 = REMSII.CalcStep1(input, level.Value, null, map, sfa);
				double step2 = REMSII.CalcStep2(input, null, lfa);
				double calc = REMSII.CalcVerifit(step1, step2);

				result += calc * REMSII.BandImportance(i);
			}

			return result;
		}


		/// <summary>
		/// Non-empty input is required; a resample spans the points' range, limited to 125 to 8000
		/// Hz.
		/// </summary>
		public static ProbePoint[] Get3rdOctavePoints(ProbePoint[] points)
		{
			int band = FftRecalulations.CalcBandsPerOctave(points);

			if (band != 3)
			{
				FftRecalulations recalcs = new FftRecalulations(3,
					System.Math.Max(125, points.First().Frequency),
					System.Math.Min(8000, points.Last().Frequency));

				return recalcs.Calc(points, false).ToArray();
			}

			return points;
		}

		#region Private methods

		private static int FindBandIndex(ProbePoint[] points, int freq)
		{
			// The distance is the log of the frequency ratio, so the nearest point is taken in octaves.
			int best = Calc.FindClosest(points.Length, 0, k => System.Math.Log((double)points[k].Frequency / freq));
			// The tolerance is one sixth of an octave: for 200 Hz, a point at 220 Hz (log 1.1 ≈
			// 0.095) is accepted, and one at 230 Hz (≈ 0.140) exceeds 0.1155 and is rejected.
			if (best < 0 || System.Math.Abs(System.Math.Log((double)points[best].Frequency / freq)) > System.Math.Log(2) / 6)
				return -1;
			return best;
		}

		private static bool CheckRequiredFrequencies(AudiometryCurveData audCurveData)
		{
			// True only when every required frequency has at least one point whose status is like
			// valid.
			var validCurveData = audCurveData.Where(p => p.Status.IsLikeValid());
			return REMSII.m_requiredFrequencies.Any(f => !validCurveData.Any(p => p.Frequency == f)) == false;
		}
		#endregion
	}
}
