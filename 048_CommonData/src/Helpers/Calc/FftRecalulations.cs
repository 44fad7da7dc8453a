using Common.Interfaces.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Common.Data.Helpers.Calc
{
    /// <summary>
    /// Regroups dense frequency data into fractional-octave bins, summing in linear power and
    /// converting back to dB.
    /// </summary>
    public class FftRecalulations
    {
        private readonly List<Bin> m_bins = new List<Bin>();

        //---------------------------------------------------------------------------------------
        public FftRecalulations()
        {
        }

        //---------------------------------------------------------------------------------------
        public FftRecalulations(int bandsPerOctave, int minFreq, int maxFreq) 
        {
            // Keep the returned flag in mind: when it is false no bins exist and Calc returns
            // null.
            CalcBins(bandsPerOctave, minFreq, maxFreq);
        }

        //---------------------------------------------------------------------------------------
        public int BandsPerOctave { get; private set; }
        public int MinFrequency { get; private set; }
        public int MaxFrequency { get; private set; }

        public bool IsEmpty => m_bins.Count == 0;

        //---------------------------------------------------------------------------------------
        private class Bin
        {
            /// <summary>
            /// Nominal frequency reported for the bin. It can be replaced by minFreq or maxFreq at
            /// the ends.
            /// </summary>
            public int Center;
            public int Low;
            public int High;
            public override string ToString()
            {
                return string.Format("{0}: [{1}:{2}]", Center, Low, High);
            }
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CalcBins(int bandsPerOctave, int minFreq, int maxFreq)
        {
            m_bins.Clear();
            BandsPerOctave = bandsPerOctave;
            MinFrequency = minFreq;
            MaxFrequency = maxFreq;
            // Indices step in half-bands, so even indices are bin centres and odd indices are bin
            // edges. With 3 bands per octave this gives 6 steps per octave.
            int bands = bandsPerOctave * 2;

            // For frequencies less than 125 only odd points
            //---------------------------------------------------------------------------------------
            if (minFreq < 125)
            {
                // Below 125 Hz the bins are built downward from 125 and inserted at the front, so
                // the list stays in ascending order.
                for (int i = -2; ; i -= 2)
                {
                    var bin = new Bin();
                    bin.Center = Index2Frequency(i, bands, 125);
                    if (bin.Center < minFreq || bin.Center < 1)
                    {
                        break;
                    }
                    bin.Low = Index2Frequency(i - 1, bands, 125);
                    bin.High = Index2Frequency(i + 1, bands, 125);
                    m_bins.Insert(0, bin);
                }
                if (m_bins.Count != 0)
                {
                    if (m_bins.First().Center > minFreq)
                    {
                        // The lowest bin's centre is clamped to minFreq. The same loop guarantees
                        // the centre is at least minFreq, so this branch changes nothing when
                        // reached.
                        m_bins.First().Center = minFreq;
                    }
                }
                // The upper scale is anchored at 125 Hz, so it continues the sub-125 bins without
                // a gap.
                minFreq = 125;
            }

            // With even points for all other frequencies
            //---------------------------------------------------------------------------------------
            for (int i = 0; ; i += 2)
            {
                var bin = new Bin();
                bin.Center = Index2Frequency(i, bands, minFreq);
                // If the current frequency is greater than or equal to the maximum, then this last one
                if (bin.Center >= maxFreq)
                {
                    // The last bin is kept only when its lower edge is still at or below maxFreq.
                    // Its reported centre is forced to maxFreq.
                    bin.Low = Index2Frequency(i -1, bands, minFreq);
                    if (bin.Low > maxFreq)
                    {
                        break;
                    }
                    // If this range is already included in the previous one, combine the two into one with a non-standard center
                    if (m_bins.Any() && m_bins.Last().High == bin.Low)
                    {
                        // Rounded edges can coincide. Shifting Low by 1 keeps an input point from
                        // falling into two adjacent bins.
                        bin.Low++;
                    }

                    bin.Center = maxFreq;
                    bin.High = Index2Frequency(i + 1, bands, minFreq);
                    m_bins.Add(bin);
                    break;
                }
                // If the current frequency is greater than or equal to the minimum, otherwise it does not matter
                if (bin.Center >= minFreq)
                { 
                    bin.Low = Index2Frequency(i - 1, bands, minFreq);
                    bin.High = Index2Frequency(i + 1, bands, minFreq);

                    // If this range is already included in the previous one, combine the two into one with a non-standard center
                    if (m_bins.Any() && bin.Low == m_bins.Last().High)
                    {
                        bin.Low++;
                    }

                    m_bins.Add(bin);
                }
            }

            return m_bins.Any();
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CalcBandsPerOctave(int totalCount, double minFrequency, double maxFrequency)
        {
            // Example: 31 points from 125 to 8000 Hz span log2(64) = 6 octaves, so 31 / 6 rounds
            // to 5 bands per octave.
            return (int)Math.Round(totalCount / Math.Log(maxFrequency / minFrequency, 2), MidpointRounding.AwayFromZero);
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CalcBandsPerOctave(GainPoint[] points)
        {
            // Assumes points are non-empty and sorted by ascending frequency.
            return CalcBandsPerOctave(points.Length, points[0].Frequency, points[points.Length - 1].Frequency);
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CalcBandsPerOctave(ProbePoint[] points)
        {
            return CalcBandsPerOctave(points.Length, points[0].Frequency, points[points.Length - 1].Frequency);
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Index2Frequency(int index, int bandsPerOctave = 24, int startFrequency = 125)
        {
            // Example: index 2 with 6 steps per octave from 125 gives 125 * 2^(1/3) = 157.5, which
            // rounds to 158.
            return (int)Math.Round(startFrequency * Math.Pow(2, index / (double)bandsPerOctave), MidpointRounding.AwayFromZero);
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Frequency2Index(double frequency, int bandsPerOctave = 24, double startFrequency = 125)
        {
            // Inverse of Index2Frequency without rounding, so it can return fractional indices.
            return bandsPerOctave * Math.Log(frequency / startFrequency, 2);
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public GainPoint[] Calc(GainPoint[] points, bool normalize = true)
        {
            if (points == null || points.Length == 0 || m_bins.Count == 0)
            {
                return null;
            }
            // Initial position in the input array from the beginning of the processed anyway
            var results = new List<GainPoint>();
            int finput = 0;
            // Skips input points below the first bin. Input must be sorted ascending.
            while (finput < points.Length && points[finput].Frequency < m_bins[0].Low)
            {
                finput++;
            }
            // Position in the result array
            int foutput = 0;

            // Position in the input array for the new range
            // We start the calculation from the beginning of the current quantized range.
            // Since the quantized scale is contained entirely in the source, or a little less, then each group of the quantized
            // range contains at least one point of the source array
            for (int fbin = finput; foutput < m_bins.Count; foutput++)
            {
                var bin = m_bins[foutput];
                // If the left boundary of the current range is already over the entire input array, exit
                if (bin.Low > points.Last().Frequency)
                {
                    break;
                }

                double sum = 0;
                int count = 0;
                // Calculate the amplitude for the range, not necessarily the average
                while (fbin < points.Length && points[fbin].Frequency <= bin.High)
                {
                    sum += Db2Pow(points[fbin].Gain);
                    fbin++;
                    count++;
                }
                // If no point was included in the range, then
                // Correcting the center to half the line between the adjacent points of the input range
                if (count == 0)
                {
                    double sumx = 0;
                    int countx = 0;
                    // Добавляем если есть следующая точка
                    if (fbin < points.Length)
                    {
                        sumx = Db2Pow(points[fbin].Gain);
                        countx++;
                    }
                    // Добавляем если есть предыдущая точка
                    if (fbin != 0)
                    {
                        sumx += Db2Pow(points[fbin - 1].Gain);
                        countx++;
                    }
                    // Если есть эти точки, то добавляем их. Иначе пропускаем.
                    if (countx != 0)
                    {
                        sum += sumx / countx;
                        count++;
                    }
                }
                if (count != 0)
                {
                    if (normalize)
                    {
                        // Simple averaging without additional calculations
                        sum /= count;
                    }
                    else if(foutput == 0)
                    {
                        // When asymmetric distribution to the center for the first output frequency
                        // We take into account the symmetry of the input frequencies taking into account the conditions:
                        // 1. Logarithmic frequency scaling
                        // 2. Distribution always in 2 directions
                        var delta1 = Math.Log(bin.Low);
                        var delta2 = Math.Log(bin.High);
                        var delta0 = Math.Log(points[finput].Frequency);
                        var w1 = delta0 - delta1;
                        var w2 = delta2 - delta0;

                        // Only if the data is symmetrical and we can apply a weighted distribution
                        if (w1 > 0 && w2 > 0)
                        {
                            // The weight is the log-distance ratio of the edge point from Low
                            // versus from High, times count, halved for the first bin.
                            var w = w1 * count / w2 / 2;
                            if (w > 0)
                            {
                                sum += Db2Pow(points[finput].Gain) * w;
                            }
                        }
                    }
                    else if (foutput == m_bins.Count - 1)
                    {
                        // With an asymmetric last range weighted addition to the center
                        var delta1 = Math.Log(bin.Low);
                        var delta2 = Math.Log(bin.High);
                        var delta0 = Math.Log(points[fbin - 1].Frequency);
                        var w1 = delta2 - delta0;
                        var w2 = delta0 - delta1;

                        // Only if the data is symmetrical and we can apply a weighted distribution
                        if (w1 > 0 && w2 > 0)
                        {
                            // The last bin uses the same ratio mirrored around High, without the
                            // halving.
                            var w = w1 * count / w2;
                            sum += Db2Pow(points[fbin - 1].Gain) * w;
                        }
                    }
                    // A zero power sum becomes -120 dB instead of negative infinity.
                    sum = Pow2Db(sum);
                    results.Add(new GainPoint(bin.Center, sum));
                }
            }
            return results.ToArray();
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ProbePoint[] Calc(ProbePoint[] points, bool normalize = false)
        {
            if (points == null || points.Length == 0 || m_bins.Count == 0)
            {
                return null;
            }
            // Initial position in the input array from the beginning of the processed anyway
            var results = new List<ProbePoint>();
            int finput = 0;
            // Same sorted-input requirement as the GainPoint overload.
            while (finput < points.Length && points[finput].Frequency < m_bins[0].Low)
            {
                finput++;
            }
            // Position in the result array
            int foutput = 0;

            // Position in the input array for the new range
            // We start the calculation from the beginning of the current quantized range.
            // Since the quantized scale is contained entirely in the source, or a little less, then each group of the quantized
            // range contains at least one point of the source array
            for (int fbin = finput; foutput < m_bins.Count; foutput++)
            {
                var bin = m_bins[foutput];
                // If the left boundary of the current range is already over the entire input array, exit
                if (bin.Low > points.Last().Frequency)
                {
                    break;
                }

                double sum1 = 0;
                double sum2 = 0;
                int count = 0;
                // Calculate the amplitude for the range, not necessarily the average
                while (fbin < points.Length && points[fbin].Frequency <= bin.High)
                {
                    sum1 += Db2Pow(points[fbin].Input);
                    sum2 += Db2Pow(points[fbin].Output);
                    fbin++;
                    count++;
                }
                // If no point was included in the range, then
                // Correcting the center to half the line between the adjacent points of the input range
                if (count == 0)
                {
                    double sumx1 = 0;
                    double sumx2 = 0;
                    int countx = 0;
                    // Добавляем если есть следующая точка
                    if (fbin < points.Length)
                    {
                        sumx1 = Db2Pow(points[fbin].Input);
                        sumx2 = Db2Pow(points[fbin].Output);
                        countx++;
                    }
                    // Добавляем если есть предыдущая точка
                    if (fbin != 0)
                    {
                        sumx1 += Db2Pow(points[fbin - 1].Input);
                        sumx2 += Db2Pow(points[fbin - 1].Output);
                        countx++;
                    }
                    // Если есть эти точки, то добавляем их. Иначе пропускаем.
                    if (countx != 0)
                    {
                        sum1 += sumx1 / countx;
                        sum2 += sumx2 / countx;
                        count++;
                    }
                }
                if (count != 0)
                {
                    // Both channels are normalized or weighted together so they stay aligned to
                    // the same bin.
                    if (normalize)
                    {
                        // Simple averaging without additional calculations
                        sum1 /= count;
                        sum2 /= count;
                    }
                    else if (foutput == 0)
                    {
                        // When asymmetric distribution to the center for the first output frequency
                        // We take into account the symmetry of the input frequencies taking into account the conditions:
                        // 1. Logarithmic frequency scaling
                        // 2. Distribution always in 2 directions
                        var delta1 = Math.Log(bin.Low);
                        var delta2 = Math.Log(bin.High);
                        var delta0 = Math.Log(points[finput].Frequency);
                        var w1 = delta0 - delta1;
                        var w2 = delta2 - delta0;

                        // Only if the data is symmetrical and we can apply a weighted distribution
                        if (w1 > 0 && w2 > 0)
                        {
                            var w = w1 * count / w2 / 2;
                            if (w > 0)
                            {
                                sum1 += Db2Pow(points[finput].Input) * w;
                                sum2 += Db2Pow(points[finput].Output) * w;
                            }
                        }
                    }
                    else if (foutput == m_bins.Count - 1)
                    {
                        // With an asymmetric last range weighted addition to the center
                        var delta1 = Math.Log(bin.Low);
                        var delta2 = Math.Log(bin.High);
                        var delta0 = Math.Log(points[fbin - 1].Frequency);
                        var w1 = delta2 - delta0;
                        var w2 = delta0 - delta1;

                        // Only if the data is symmetrical and we can apply a weighted distribution
                        if (w1 > 0 && w2 > 0)
                        {
                            var w = w1 * count / w2;
                            sum1 += Db2Pow(points[fbin - 1].Input) * w;
                            sum2 += Db2Pow(points[fbin - 1].Output) * w;
                        }
                    }
                    sum1 = Pow2Db(sum1);
                    sum2 = Pow2Db(sum2);
                    results.Add(new ProbePoint(bin.Center, sum1, sum2));
                }
            }
            return results.ToArray();
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private double Db2Pow(double value)
        {
            // Converts dB to linear power. 10 dB gives 10 and 3 dB gives about 2.
            return Math.Pow(10, value / 10);
        }

        //---------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private double Pow2Db(double value)
        {
            // We assume that there are no negative values, 0 is just below 1 
            if (value > 0)
            {
                // Zero or negative power maps to the -120 dB floor.
                return 10 * Math.Log10(value);
            }
            return -120;
        }
    }
}
