/*
 * Computes an insertion-gain target for one ear from the audiogram that GetCommonAudiogram
 * returns. One offset, 0.05 times the sum of the 500, 1000 and 2000 Hz thresholds, is added to
 * 0.31 times each usable threshold up to 8000 Hz. A fixed adjustment for that frequency follows,
 * and negative results are raised to zero. A missing audiogram or a missing one of the three
 * thresholds gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal class NalRTargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.NalR;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            var audiogram = GetCommonAudiogram(earside);
            if (audiogram == null)
                return null;

            double average2000 = 0;
            var frequencies = new[] { 500, 1000, 2000 };
            audiogram = EnsureRequiredThresholds(audiogram, frequencies, true);

            if (audiogram == null)
                return null;

            foreach (var freq in frequencies)
            {
                // If any of the three thresholds is absent after EnsureRequiredThresholds, the
                // whole target is null rather than a partial list.
                var point = audiogram.FirstOrDefault(n => n.Frequency == freq);
                if (point == null)
                    return null;
                average2000 += point.Level;
            }
            // Example: thresholds of 40, 50 and 60 dB sum to 150, giving an offset of 7.5.
            average2000 *= 0.05;

            var points = new List<FittingPoint>();
            foreach (var point in audiogram)
            {
                if (point.Status.CanUseForFitting() && point.Frequency <= 8000)
                {
                    // Continuing the example, a 50 dB threshold at 1000 Hz gives 15.5 + 7.5, and
                    // the +1 below makes 24.
                    double fittingPoint = point.Level * 0.31 + average2000;
                    switch (point.Frequency)
                    {
                        case 500: fittingPoint += -8; break;
                        case 750: fittingPoint += -3; break;
                        default:
                            // Bands are tested in order, so 2500 Hz takes −1, not −2. A frequency
                            // in no band, such as 300 or 1800 Hz, goes on to the next point and
                            // adds no entry.
                            if (point.Frequency <= 250)
                                fittingPoint += -17;
                            else if (point.Frequency >= 1000 && point.Frequency <= 1600)
                                fittingPoint += 1;
                            else if (point.Frequency >= 2000 && point.Frequency <= 2500)
                                fittingPoint += -1;
                            else if (point.Frequency >= 2500)
                                fittingPoint += -2;
                            else
                                continue;
                            break;
                    }
                    if (fittingPoint < 0)
                        fittingPoint = 0;
                    points.Add(new FittingPoint(point.Frequency, fittingPoint));
                }
            }
            return points;
        }

        
    }
}
