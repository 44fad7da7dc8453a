/*
 * Prescribes REIG targets like the half-gain rule, but adds half of any level above 65 to the
 * gain. As in Pogo1, it takes 10 off at 250 and 5 off at 500 and raises negative results to 0. For
 * example, 60 at 500 gives 30 - 5 = 25, since there is no excess above 65.
 */
namespace Common.TargetCalculator
{
	using System;
	using System.Collections.Generic;

	using Common.Data.Aud.Audiometry;
	using Common.Data.Helpers;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Targets;

	internal class Pogo2TargetCalculator : BaseReigTargetCalculator
	{
		public override FittingPrescriptionType FittingType => FittingPrescriptionType.Pogo2;

		protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
		{
			AudiometryCurveData audioGram = GetCommonAudiogram(earside);
			if (audioGram == null)
			{
				return null;
			}
			List<FittingPoint> points = new List<FittingPoint>();
			foreach (AudiometryDataPoint point in audioGram)
			{
				if (!point.Status.CanUseForFitting() || point.Frequency > 8000)
				{
					continue;
				}
				double gain = point.Level / 2 + Math.Max(0, point.Level - 65) / 2;
				switch (point.Frequency)
				{
					case 250:
						gain -= 10;
						break;
					case 500:
						gain -= 5;
						break;
				}
				if (gain < 0)
				{
					gain = 0;
				}
				points.Add(new FittingPoint(point.Frequency, gain));
			}
			return points;
		}
	}
}
