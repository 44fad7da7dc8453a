using System.Collections.Generic;

using Common.Data.Aud.Audiometry;

namespace Common.Data.Helpers.Calc;

public class AICalculator : AudiogramObserver
{
	public AICalculator(AudiometryCurveData dataCurve) : base(dataCurve)
	{	}

	private static readonly List<(int freq, double weight, double max)> m_aiData = new(8)
	{
		(250, 0.0617, 51.2),
		(500, 0.1671, 56.5),
		(1000, 0.1943, 50.3),
		(1500, 0.1321, 48.4),
		(2000, 0.1328, 47.3),
		(3000, 0.1285, 48.4),
		(4000, 0.1039, 48.1),
		(6000, 0.0796, 33.0)
	};

	/// <summary>
	/// Searches the curve in list order, so it assumes the points are sorted by ascending
	/// frequency; an unsorted curve gives wrong interpolation.
	/// </summary>
	public static double? CalculateAI(AudiometryCurveData curveData)
	{	
		// Small helper Proc to find the Level at the given Frequency, possibly interpolated
		double? _FindLevel(double frequency)
		{
			for (int n = 0; n < curveData.Count; n++)
			{
				if (curveData[n].Frequency >= frequency)
				{
					if (curveData[n].Frequency == frequency)
					{
						return curveData[n].Level;
					}
					else
					{
						if (n == 0)
						{
							// Honestly we should never end up here, anyway we return the first element if the element is the first in line with bigger frequency in the list
							return curveData[0].Level;
						}
						else
						{
							// Interpolate through the given points
							return Calc.LogInterpolate(frequency,
																	curveData[n - 1].Frequency, curveData[n - 1].Level,
																	curveData[n].Frequency, curveData[n].Level);
						}
					}
				}
			}

			return default;
		}

		// Calculate AI
		double aiVal = 0.0;

		foreach (var dp in m_aiData)
		{
			var f = dp.freq;
			var w = dp.weight;
			var m = dp.max;

			var lvlNullable = _FindLevel(f);
			// A band above the curve's highest frequency ends the sum early, so the higher bands
			// add nothing and lower the result.
			if (lvlNullable == null)
				return aiVal/30.0;

			var lvl = (double)lvlNullable;

			// Each band counts at most 30 dB of audibility. Example: max 50.3 and level 10 gives
			// 40, capped at 30, and 30 * 0.1943 = 5.829.
			var aiTemp = m - lvl;
			if (aiTemp < 0)				aiTemp = 0.0;
			else if (aiTemp > 30.0)		aiTemp = 30.0;

			aiVal += aiTemp * w;
		}	

		// Dividing by 30 scales the result to 0..1, because the weights sum to 1.0 and each band
		// is capped at 30.
		return aiVal / 30.0;
	}

	public double? AIValue
	{
		get { return m_ai; }
		set { SetProperty (value, ref m_ai); }
	}

	/// <summary>
	/// Recomputes the value every time the observed curve changes, so AIValue always follows the
	/// current curve.
	/// </summary>
	protected override void OnChanged()
	{
		CalculateAI();
	}

	private void CalculateAI()
	{
		var ai = CalculateAI(CurveData as AudiometryCurveData);
		AIValue = ai;
	}

	private double? m_ai;
}
