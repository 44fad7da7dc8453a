/*
 * Computes a Berger REIG target per ear from audiometry data. Each usable point of the common
 * audiogram is divided by a divisor chosen by its frequency, then raised by a fifth of its
 * difference to the matching AC threshold point when that share exceeds 3, and finally clamped at
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal class BergerTargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.Berger;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            // Without audiometry data there is no target at all.
            if (m_dataSet == null)
                return null;
            // The first AC threshold curve for this ear; it may be null, which the lookup further
            // down tolerates.
            var aidedCurve = m_dataSet.FirstOrDefault(cr =>
                cr.TransducerData?.Transducer?.Type == TransducerType.AC &&
                cr.Earside == earside && cr.ThresholdType == ThresholdType.Threshold);
            var unaidedCurve = GetCommonAudiogram(earside);
            if (unaidedCurve == null)
                return null;
            var targetTable = new List<FittingPoint>();
            foreach (var dataPoint in unaidedCurve)
            {
                // Points whose status rules them out of fitting are skipped, so the target can
                // have fewer points than the audiogram.
                if (!dataPoint.Status.CanUseForFitting())
                    continue;
                var targetValue = dataPoint.Level;
                // For example, a level of 60 at 2000 Hz gives 60 / 1.5 = 40, and 48 at 1000 Hz
                // gives 48 / 1.6 = 30.
                switch (dataPoint.Frequency)
                {
                    case 125:
                    case 250:
                    case 500:
                        targetValue = targetValue / 2.0;
                        break;
                    case 750:
                        targetValue = targetValue / 1.8;
                        break;
                    case 1000:
                    case 1500:
                        targetValue = targetValue / 1.6;
                        break;
                    case 2000:
                        targetValue = targetValue / 1.5;
                        break;
                    case 2500:
                        targetValue = targetValue / 1.6;
                        break;
                    case 3000:
                        targetValue = targetValue / 1.7;
                        break;
                    case 4000:
                    case 5000:
                        targetValue = targetValue / 1.9;
                        break;
                    case 6000:
                    case 8000:
                        targetValue = targetValue / 2.0;
                        break;
                    // Frequencies without a divisor, such as 3500, are left out of the target.
                    default:
                        continue;
                }
                // The extra term is added only when the matching point exists and its status
                // allows fitting.
                var aidedPoint = aidedCurve?.FirstOrDefault(n => n.Frequency == dataPoint.Frequency);
                if (aidedPoint != null && aidedPoint.Status.CanUseForFitting()) {
                    // A fifth of the difference between unaided and aided level, e.g.
                    // (70 - 40) / 5 = 6; only a result above 3 is added to the target.
                    var dip = (dataPoint.Level - aidedPoint.Level) / 5;
                    if (dip > 3)
                        targetValue += dip;
                }

                // Negative levels give negative quotients, e.g. -10 at 1000 Hz gives -6.25, which
                // is raised to 0.
                if (targetValue < 0)
                    targetValue = 0;
                targetTable.Add(new FittingPoint(dataPoint.Frequency, targetValue));
            }
            return targetTable;
        }
    }
}
