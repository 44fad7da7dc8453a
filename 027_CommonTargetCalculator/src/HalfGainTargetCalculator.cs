/*
 * Prescribes half-gain REIG targets, where each usable audiogram point up to 8000 gets half its
 * level as gain; for example, a level of 60 gives a gain of 30. It gives null when there is no
 * data set or no common audiogram for the ear.
 */
namespace Common.TargetCalculator
{
	using System.Collections.Generic;
	using System.Linq;

	using Common.Data.Aud.Audiometry;
	using Common.Data.Helpers;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Targets;

	internal class HalfGainTargetCalculator : BaseReigTargetCalculator
	{
		public override FittingPrescriptionType FittingType => FittingPrescriptionType.HalfGain;

		protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
		{
			if (m_dataSet == null)
			{
				return null;
			}

			AudiometryCurveData audioGram = GetCommonAudiogram(earside);

			if (audioGram == null)
			{
				return null;
			}

			IEnumerable<AudiometryDataPoint> points = audioGram.Where(point => point.Status.CanUseForFitting() && point.Frequency <= 8000);

			if (points == null)
			{
				return null;
			}

			IEnumerable<FittingPoint> fittingPoints = points.Select(point => new FittingPoint(point.Frequency, point.Level / 2));

			return fittingPoints?.ToList();
		}
	}
}
