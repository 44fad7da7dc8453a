using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Data.Helpers.Calc
{
    /// <summary>
    /// Recomputes SII whenever the observed audiogram curve changes and publishes the result
    /// through the SII property.
    /// </summary>
    public class SIICalculator : AudiogramObserver
    {
        /// <summary>
        /// Equal to the length of m_frequencies, so a score is only produced when all six octave
        /// bands have a level.
        /// </summary>
        private const int m_minCount = 6;       // Minimum frequencies to calculate SII.

        // Frequencies list (Core). Used for internal search.
        private static readonly short[] m_frequencies = new short[] { 250, 500, 1000, 2000, 4000, 8000 };

        // Band importance values (Iorez_2,6)
        private static readonly float[] m_bandImportanceOctave = new float[]    { 0.0617f, 0.1671f, 0.2373f, 0.2648f, 0.2142f, 0.0549f };

        // Vocal Effort under Normal Vocal Effort Levels (Iorez_6,7)
        private static readonly float[] m_vocalEffortNormalSpeech = new float[] { 34.75f,   34.27f,   25.01f,   17.32f,   9.33f,    1.13f };

        // Internal Noise Spectrum (Iorez_3)
        private static readonly float[] m_internalNoiseSpectrum = new float[]   { -3.9f,    -9.7f,    -12.5f,   -17.7f,   -25.9f,  -7.1f };

        private double? m_sii;

        public SIICalculator(AudiometryCurveData dataCurve) : base(dataCurve)
        {
        }

        public double? SII { get => m_sii; set => SetProperty(value, ref m_sii); }

        //-----------------------------------------------------------------
        public static double? GetInternalNoiseSpectrum(int frequency)
        {
            // Table values are indexed by position in m_frequencies, so all three tables must stay
            // the same length and order as that array.
            return FindPoint(m_internalNoiseSpectrum, frequency);
        }

        //-----------------------------------------------------------------
        public static double? GetVocalEffort(int frequency)
        {
            return FindPoint(m_vocalEffortNormalSpeech, frequency);
        }

        //-----------------------------------------------------------------
        public static double? GetBandImportance(int frequency)
        {
            return FindPoint(m_bandImportanceOctave, frequency);
        }

        //-----------------------------------------------------------------
        public static double? CalculateSII(AudiometryCurveData curveData)
        {
            // Bone-conduction curves and curves not in HL mode give no score.
            if (curveData.TransducerData?.Type.IsBC() == true || !curveData.AudioMode.IsHL())
            {
                return null;
            }

            // Null means fewer than six octave points could be gathered, even after filling 250
            // and 8000 Hz.
            var freqs = GetSiiPoints(curveData);
            if (freqs == null)
            {
                return null;
            }
            int count = freqs.Count;

            const double SUM_OF_PRODUCTS = 1.0625;
            // Always 1, because 1.0625 is clamped to 1, so each band's audibility is used
            // unscaled.
            double SII = Math.Min(1, SUM_OF_PRODUCTS);

            double siiSum = 0;
            for (int i = 0; i < count; i++)
            {
                double? I = GetBandImportance(freqs[i].Frequency);
                double? L = GetVocalEffort(freqs[i].Frequency);
                double? Nn = GetInternalNoiseSpectrum(freqs[i].Frequency);
                // A null can only come from a frequency above 8000 Hz, since the points are taken
                // from m_frequencies.
                if (I == null || L == null || Nn == null)
                {
                    return null;
                }
                // N — Noise Level 30 dB above spectrum internal noise Incoming points limit.
                double N = Math.Max(0, Math.Min(1, ((double)L - ((double)freqs[i].Level + (double)Nn) + 15) / 30.0));
                double AI = SII * N;
                siiSum += (double)I * AI;
            }
            // The score is the sum of importance times audibility. The importances add up to 1.0,
            // so the result stays within 0..1.
            siiSum = Math.Round(siiSum, 4);
            return siiSum;
        }

        //-----------------------------------------------------------------
        // https://res.mdpi.com/d_attachment/audiolres/audiolres-02-00005/article_deploy/audiolres-02-00005-v2.pdf
        // Page 36 Table 2.
        // Since in Core there is WBT data, for clarity we can use such data
        // to complete the SII curve, respectively then the required 6 points were taken on it.
        // Insert only missing frequencies 250 and 8000 if there are enough points and
        // if missing frequencies can be replaced with symmetric frequencies.
        //
        // в Core есть данные WBT, то для наглядности можно использовать такие данные
        // для дополнения SII кривой, соответственно потом брались на нем необходимые 6 точек.
        // Добавляем отсутствующие частоты только 250 и 8000 если есть достаточно точек и 
        // если находятся отсутствующие частоты можно заменить симметричными частотами.
        private static IList<AudiometryDataPoint> GetSiiPoints(AudiometryCurveData curveData)
        {
            var points = new List<AudiometryDataPoint>();
            for (int index = 0; index < m_frequencies.Length; index++)
            {
                // Reads the level at each exact octave frequency only; this first pass does no
                // filling.
                var level = curveData.FindLevel(m_frequencies[index], false);
                if (level != null)
                {
                    points.Add(new AudiometryDataPoint((int)m_frequencies[index], (double)level, AudStatus.Heard));
                }
            }

            if (points.Count < m_minCount)
            {
                // A missing 250 Hz takes the 500 Hz level. Filling is attempted only while points
                // are still short.
                if (!points.Any(p => p.Frequency == 250))
                {
                    var value = curveData.FindLevel(500, false);
                    if (value != null)
                    {
                        points.Add(new AudiometryDataPoint(250, (double)value, AudStatus.Heard));
                    }
                }
            }

            if (points.Count < m_minCount)
            {
                if (!points.Any(p => p.Frequency == 8000))
                {
                    // A missing 8000 Hz takes the 6000 Hz level, or failing that the 4000 Hz
                    // level.
                    var value = curveData.FindLevel(6000, false) ?? curveData.FindLevel(4000, false);
                    if (value != null)
                    {
                        points.Add(new AudiometryDataPoint(8000, (double)value, AudStatus.Heard));
                    }
                }
            }
            // Fill-ins are appended at the end, so sorting restores ascending frequency order.
            points = points.OrderBy(p => p.Frequency).ToList();

            // Points missing in the middle (1000, 2000 or 4000 Hz) are never filled, so such
            // curves give null.
            if (points.Count < m_minCount)
            {
                return null;
            }
            return points;
        }

        //-----------------------------------------------------------------
        protected override void OnChanged()
        {
            CalculateSII();
        }

        //-----------------------------------------------------------------
        private void CalculateSII()
        {
            var sii = CalculateSII(CurveData as AudiometryCurveData);
            SII = sii;
        }

        //-----------------------------------------------------------------
        private static double? FindPoint(float[] points, float frequency)
        {
            for (int index = 0; index < m_frequencies.Length; index++)
            {
                if (m_frequencies[index] >= frequency)
                {
                    if (m_frequencies[index] == frequency)
                    {
                        return points[index];
                    }
                    else if (index == 0)
                    {
                        return points[0];
                    }
                    else
                    {
                        return Calc.LogInterpolate(frequency, m_frequencies[index - 1], points[index - 1], m_frequencies[index], points[index]);
                    }
                }
            }
            return null;
        }
    }
}
