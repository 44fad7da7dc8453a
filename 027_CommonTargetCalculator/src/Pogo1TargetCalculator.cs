/*
 * Prescribes REIG targets from the common audiogram. Each usable point up to 8000 gets half its
 * level, minus 10 at 250 and minus 5 at 500, with results below zero set to 0. For example, 30 at
 * 250 gives 15 - 10 = 5, while 16 at 250 gives -2, which becomes 0.
 */
namespace Common.TargetCalculator
{
	using System.Collections.Generic;

	using Common.Data.Aud.Audiometry;
	using Common.Data.Helpers;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Targets;

	internal class Pogo1TargetCalculator : BaseReigTargetCalculator
	{
		public override FittingPrescriptionType FittingType => FittingPrescriptionType.Pogo1;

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
				double gain = point.Level / 2;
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
