/*
 * Computes an insertion-gain target for one ear as one third of each usable threshold up to 8000
 * Hz. It subtracts 5 at 125, 250, 6000 and 8000 Hz and 3 at 500 Hz, and raises negative values to
 * zero. Every other usable frequency keeps the plain third and still gets an entry.
 */
using System.Collections.Generic;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal class ThirdGainTargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.ThirdGain;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            var curveData = GetCommonAudiogram(earside);
            // With no audiogram there is no target, and null is returned rather than an empty
            // list.
            if (curveData == null)
                return null;

            var fittingPoints = new List<FittingPoint>();
            foreach (var dataPoint in curveData)
            {
                if (dataPoint.Status.CanUseForFitting() && dataPoint.Frequency <= 8000)
                {
                    var fittingCurveData = dataPoint.Level / 3.0;
                    switch (dataPoint.Frequency)
                    {
                        case 125:
                        case 250:
                            fittingCurveData -= 5;
                            break;

                        case 500:
                            fittingCurveData -= 3;
                            break;

                        case 6000:
                        case 8000:
                            fittingCurveData -= 5;
                            break;
                    }
                    // Example: 60 dB at 250 Hz gives 20 − 5 = 15, while 9 dB at 8000 Hz gives 3 −
                    // 5 = −2, which is clamped to 0.
                    if (fittingCurveData < 0)
                        fittingCurveData = 0;
                    fittingPoints.Add(new FittingPoint(dataPoint.Frequency, fittingCurveData));
                }
            }
            return fittingPoints;
        }
    }
}
