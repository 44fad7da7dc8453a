/*
 * Converts hearing levels to sound pressure levels by adding a frequency-dependent offset from a
 * fixed table covering 125 to 8000 Hz. The single-value overload looks up or interpolates the
 * offset, and the curve overload applies it to each valid point of an audiometry curve that lies
 * inside the table range.
 */
using System.Collections.Generic;
using System.Linq;

using Common.Interfaces.Enums;
using Common.Data.Aud.Audiometry;

namespace Common.Data.Helpers.Calc;

public class HL2SPLCalculator
{
	private static readonly List<(int freq, float offset)> m_hl2spl = new List<(int freq, float offset)> (19)
	{	
		(125, 26.2f),
		(160, 21.2f),
		(200, 19.2f),
		(250, 16.2f),
		(315, 14.5f),
		(400, 13.6f),
		(500, 11.7f),
		(630, 10.7f),
		(800, 9.9f),
		(1000, 9.5f),
		(1250, 9.2f),
		(1600, 11.2f),
		(2000, 15.9f),
		(2500, 17.7f),
		(3150, 15.1f),
		(4000, 13.4f),
		(5000, 12.9f),
		(6300, 16.9f),
		(8000, 16.9f)
	};

	/// <summary>
	/// Returns hLevel plus the offset of the first entry at or above frequency, e.g. 1000 Hz at 30
	/// gives 39.5; between entries the offset comes from Calc.LogInterpolate on the two neighbours,
	/// and above 8000 Hz the result is 0.
	/// </summary>
	public static double HL2SPL(double frequency, double hLevel)
	{
		if (frequency <= 0)
			return 12.5;

		for (int i = 0; i < m_hl2spl.Count; ++i)
		{
			if (m_hl2spl[i].freq >= frequency)
			{
				if (m_hl2spl[i].freq == frequency)
				{
					return hLevel + m_hl2spl[i].offset;
				}
				else if (i == 0)
				{
					// Honestly we should never end up here, anyway we return the first element if the element is the first in line with bigger frequency in the list
					return hLevel + m_hl2spl[0].offset;
				}
				else
				{
					// Interpolate through the given points
					var logVal = Calc.LogInterpolate(frequency,
															   m_hl2spl[i - 1].freq, m_hl2spl[i - 1].offset,
															   m_hl2spl[i].freq, m_hl2spl[i].offset);

					return hLevel + logVal;
				}
			}
		}

		return default;
	}

	public static AudiometryCurveData HL2SPL(AudiometryCurveData audData)
	{
		if(audData == null || audData.Count == 0)
		{
			return null;
		}

		AudiometryCurveData outData = new AudiometryCurveData()
		{
			ThresholdType = audData.ThresholdType,
			Earside = audData.Earside,
		};

		foreach(var item in audData)
		{
			if (!item.Status.IsLikeValid())
				continue;

			if (item.Frequency < m_hl2spl.First().freq || item.Frequency > m_hl2spl.Last().freq)
				continue;

			var valSpl = HL2SPL(item.Frequency, item.Level);
			outData.Add(new AudiometryDataPoint(item.Frequency, valSpl, item.Status));
		}

		return outData;
	}
}
