/*
 * Resamples probe measurement curves onto fractional-octave bins, combining levels in the power
 * domain. The static BandsPerOctave infers a resolution from point density. CalcBins fills the
 * instance's m_bins with ascending centers and upper edges, and Calc assigns points to bins in one
 * pass. CalcBins must run first, or Calc returns null; the bins stay until the next CalcBins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;

namespace NoahData {
    public class OctaveRecalculations {
        /// <summary>
        /// Estimates bands per octave from point density. Example: 97 points from 125 to 8000 Hz
        /// span 6 octaves, giving 97/6/3 ≈ 5.39. Its log2 rounds up to 3, so the result is 3*2^3 =
        /// 24.
        /// </summary>
        public static int BandsPerOctave(ProbePoint[] points) {
            // Expects a non-empty array sorted by frequency, with a positive first frequency below
            // the last, so the octave span is positive.
            double end = Math.Ceiling(Math.Log(points.Length/Math.Log(points.Last().Frequency/
                                                              (double)points.First().Frequency, 2)/3.0, 2.0));
            return (int)(3.0*Math.Pow(2.0, end));
        }

        public static int BandsPerOctave(RemCurveData curve) {
            return BandsPerOctave(curve.Points);
        }

        private class Bin {
            public int Center;
            public int High;
        }

        public bool CalcBins(int BandsPerOctave, int minFreq, int maxFreq) {
            m_bins.Clear();
            // Centers fall on even indices of a grid twice as fine, so they are 1/BandsPerOctave
            // octave apart, and each High lies half a step above its center. With 3 bands from 125
            // Hz, the centers are 125, 157, 198 and 250, and 125's High is 140.
            int step = BandsPerOctave*2;
            int index;
            // Bins below 125 Hz grow downward and are inserted at the front to stay ascending.
            // With 3 bands and minFreq 90, the 99 Hz bin (High 111) is kept, 79 stops the loop,
            // and the first center is relabeled 90.
            if(minFreq < 125) {
                for(index = -2; true;index -= 2) {
                    Bin bin = new Bin();
                    bin.Center = Index2Frequency(index, step, 125);
                    if(bin.Center < minFreq || bin.Center <= 0) {
                        break;
                    }
                    bin.High = Index2Frequency(index + 1, step, 125);
                    m_bins.Insert(0, bin);
                }
                if(m_bins.Count != 0 && m_bins.First().Center > minFreq) {
                    m_bins.First().Center = minFreq;
                }
                minFreq = 125;
            }
            for(index = 0; true;index += 2) {
                Bin bin = new Bin();
                bin.Center = Index2Frequency(index, step, minFreq);
                if(bin.Center > maxFreq) {
                    break;
                }
                if(bin.Center >= minFreq) {
                    bin.High = Index2Frequency(index + 1, step, minFreq);
                    m_bins.Add(bin);
                }
            }
            return m_bins.Any();
        }

        private static int Index2Frequency(int index, int bandsPerOctave = 24, int startFrequency = 125) {
            return (int)Math.Round(startFrequency*Math.Pow(2.0, (double)index/bandsPerOctave));
        }

        public IEnumerable<ProbePoint> Calc(ProbePoint[] points, bool normalize) {
            if(points == null || points.Length == 0 || m_bins.Count == 0) {
                return null;
            }
            List<ProbePoint> list = new List<ProbePoint>();
            // i carries across bins, so points must ascend by frequency. Each bin takes the points
            // above the previous High up to its own, and points above the last High are ignored.
            int binIndex = 0;
            int i = 0;
            while(binIndex < m_bins.Count) {
                Bin bin = m_bins[binIndex];

                double power1 = 0;
                int count = 0;
                int n = i;
                while(i < points.Length && points[i].Frequency <= bin.High) {
                    power1 += Db2Pow(points[i].Input);
                    ++i;
                    ++count;
                }
                // The first point above High and the last in-bin point are each added once more.
                // With points 100, 120 and 150 and High 140, the terms are 100, 120, 150 and 120,
                // so count is 4.
                if(count > 0) {
                    if(i < points.Length) {
                        power1 += Db2Pow(points[i].Input);
                        ++count;
                    }
                    if(i != 0) {
                        power1 += Db2Pow(points[i - 1].Input);
                        ++count;
                    }
                }
                // Empty bins emit nothing, so the result can have fewer points than there are
                // bins.
                if(count != 0) {
                    if (normalize) power1 /= count;
                    double input = Pow2db(power1);
                    double power2 = 0;
                    count = 0;
                    // n restarts at this bin's first point so that Output covers the same range as
                    // Input.
                    while(n < points.Length && points[n].Frequency <= bin.High) {
                        power2 += Db2Pow(points[n].Output);
                        ++n;
                        ++count;
                    }
                    if(count > 0) {
                        if(n < points.Length) {
                            power2 += Db2Pow(points[n].Output);
                            ++count;
                        }
                        if(n != 0) {
                            power2 += Db2Pow(points[n - 1].Output);
                            ++count;
                        }
                    }
                    if(count != 0) {
                        if (normalize) power2 /= count;
                        double output = Pow2db(power2);
                        list.Add(new ProbePoint(bin.Center, input, output));
                    }
                }
                ++binIndex;
            }
            return list;
        }

        public IEnumerable<ProbePoint> Calc(RemCurveData remDataCurve, bool normalize) {
            if (remDataCurve == null || m_bins.Count == 0) {
                return null;
            }
            return Calc(remDataCurve.Points, normalize);
        }

        private double Db2Pow(double value) {
            return Math.Pow(10.0, value/10.0);
        }

        private double Pow2db(double value) {
            // Non-positive power maps to a -120 dB floor instead of negative infinity.
            return value > 0 ? 10.0*Math.Log10(value) : -120.0;
        }

        private readonly List<Bin> m_bins = new List<Bin>();
    }
}
