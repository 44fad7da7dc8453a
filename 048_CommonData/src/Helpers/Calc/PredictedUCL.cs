/*
 * Builds a UCL curve from an audiometry curve: each valid point maps to 110 below a level of 40
 * and above that rises by one per two of level, rounded to an integer; invalid points are dropped.
 */
using System;

using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;

namespace Common.Data.Helpers.Calc;

public class PredictedUCL
{
	public static AudiometryCurveData CalcPredictedUCL (AudiometryCurveData audData)
	{
		if (audData == null || audData.Count == 0)
		{
			return null;
		}

		AudiometryCurveData outData = new AudiometryCurveData()
		{
			ThresholdType = ThresholdType.UCL,
			Earside = audData.Earside,
			AudioMode = AudioMode.OctaveBands
		};

		foreach(var i in audData )
		{ 
			if (i.Status.IsLikeValid())
			{
				double valUCLDouble;
				int valUCL;

				if (i.Level < 40)
				{//Hearing loss 0-40 is NCL
					valUCLDouble = 110;
				}
				else
				{//Hearing loss 40dB = 110dB and increases 1dB/2dB
					// E.g. a level of 80 gives (80 - 40) / 2 + 110 = 130.
					valUCLDouble = ((i.Level - 40) / 2) + 110;
				}

				valUCL = (int)Math.Round(valUCLDouble);

				outData.Add(new AudiometryDataPoint(i.Frequency, valUCL, i.Status));					
			}
		}
		
		return outData;
	}
}
