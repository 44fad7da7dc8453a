/*
 * Computes an insertion-gain target for one ear with the same base terms as the plain
 * 0.31-times-threshold formula, plus two corrections driven by the 2000 Hz threshold. The offset
 * grows when that threshold exceeds 95 dB or the three-frequency average exceeds 60 dB. A
 * correction row is then picked from the rounded 2000 Hz threshold and added for each frequency.
 * Frequencies outside the listed ones and bands are skipped, and negative values are clamped to
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal class NalRpTargetCalculator : BaseReigTargetCalculator
    {
        /// <summary>
        /// Rows are chosen by GetNalRpTableIndex, and row 0 adds nothing. Columns follow frequency:
        /// 0 for 250 Hz and below, then 500, 750, 1000, 1500, 2000, 3000 and 4000 Hz, and 8 for
        /// 6000 Hz and up.
        /// </summary>
        private static readonly int[,] m_corrections =
        {
            {0, 0, 0, 0, 0, 0, 0, 0, 0},
            {4, 3, 1, 0, -1, -2, -2, -2, -2},
            {6, 4, 2, 0, -2, -3, -3, -3, -3},
            {8, 5, 2, 0, -3, -5, -5, -5, -5},
            {11, 7, 3, 0, -3, -6, -6, -6, -6},
            {13, 8, 4, 0, -4, -8, -8, -8, -8},
            {15, 9, 4, 0, -5, -9, -9, -9, -9}
        };

        public override FittingPrescriptionType FittingType => FittingPrescriptionType.NalRp;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            var audiogram = GetCommonAudiogram(earside);
            if (audiogram == null)
                return null;

            double sum = 0;
            double c5 = 0;
            var frequencies = new[] { 500, 1000, 2000 };
            audiogram = EnsureRequiredThresholds(audiogram, frequencies, true);

            if (audiogram == null)
                return null;

            // The order 500, 1000, 2000 matters: the offset is finished at 2000 Hz, after all
            // three thresholds have been added to sum.
            foreach (var freq in frequencies)
            {
                var point = audiogram.FirstOrDefault(n => n.Frequency == freq);
                if (point == null)
                    return null;
                sum += point.Level;
                if (freq == 2000)
                {
                    c5 = point.Level;
                    // Example: 70, 80 and 90 dB sum to 240 with an average of 80, so sum becomes
                    // 12 + 0.2 × 60 / 3 = 16. For 30, 40 and 50 dB it is just 0.05 × 120 = 6.
                    if (c5 > 95 || sum / 3 > 60)
                        sum = sum = 0.05 * sum + 0.2 * (sum - 180) / 3;
                    else
                        sum = 0.05 * sum;
                }
            }
            
            var points = new List<FittingPoint>();
            foreach (var point in audiogram)
            {
                if (point.Status.CanUseForFitting() && point.Frequency <= 8000)
                {
                    var fittingPoint = sum + 0.31 * point.Level;
                    var correctionIndex = GetNalRpTableIndex(c5);
                    // Only the exact frequencies listed, 250 Hz and below, and 6000 Hz and up get
                    // a target. For example, 2500 Hz goes on to the next point with no entry.
                    switch (point.Frequency)
                    {
                        case 500: fittingPoint += -8 + m_corrections[correctionIndex, 1]; break;
                        case 750: fittingPoint += -3 + m_corrections[correctionIndex, 2]; break;
                        case 1000: fittingPoint += 1 + m_corrections[correctionIndex, 3]; break;
                        case 1500: fittingPoint += 1 + m_corrections[correctionIndex, 4]; break;
                        case 2000: fittingPoint += -1 + m_corrections[correctionIndex, 5]; break;
                        case 3000: fittingPoint += -2 + m_corrections[correctionIndex, 6]; break;
                        case 4000: fittingPoint += -2 + m_corrections[correctionIndex, 7]; break;
                        default:
                            if (point.Frequency <= 250)
                                fittingPoint += -17 + m_corrections[correctionIndex, 0];
                            else if (point.Frequency >= 6000)
                                fittingPoint += -2 + m_corrections[correctionIndex, 8];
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

        /// <summary>
        /// Rounds half away from zero, then steps through 5 dB bands. A rounded 95 or less stays at
        /// row 0, and 95.5 rounds to 96 and gives row 1. A value of 103 selects row 2, which adds
        /// +4 on top of the −8 at 500 Hz.
        /// </summary>
        private int GetNalRpTableIndex(double dLevel)
        {
            var nIndex = 0;
            var iC5Value = (int)Math.Round(dLevel, MidpointRounding.AwayFromZero);

            if (iC5Value < 95)
                nIndex = 0;
            else if (iC5Value > 95 && iC5Value <= 100)
                nIndex = 1;
            else if (iC5Value > 100 && iC5Value <= 105)
                nIndex = 2;
            else if (iC5Value > 105 && iC5Value <= 110)
                nIndex = 3;
            else if (iC5Value > 110 && iC5Value <= 115)
                nIndex = 4;
            else if (iC5Value > 115 && iC5Value <= 120)
                nIndex = 5;
            else if (iC5Value > 120)
                nIndex = 6;

            return nIndex;
        }
    }
}
