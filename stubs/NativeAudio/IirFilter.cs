// Stand-in for the engine's IIR filter: a chain of biquad sections (the audio EQ cookbook's
// filters) that the multi filters of the same input run its recording through, each of the
// reference (0) and probe (1) channels with its own history.
using System;
using System.Collections.Generic;

public unsafe struct CIIRFilter
{
    public CPixAudioFilter Base;

    /// <summary>Coefficients (normalised by a0) and the history of each channel.</summary>
    private sealed class Section
    {
        public double B0, B1, B2, A1, A2;
        public readonly double[] Z1 = new double[2], Z2 = new double[2];
    }

    private static readonly Dictionary<IntPtr, List<Section>> s_sections = new Dictionary<IntPtr, List<Section>>();

    public static CIIRFilter* Create(CPixContext* context)
    {
        CIIRFilter* filter = (CIIRFilter*)NativeHeap.New(sizeof(CIIRFilter));
        filter->Base.Enabled = true;
        lock (s_sections)
            s_sections[(IntPtr)filter] = new List<Section>();
        return filter;
    }

    /// <summary>
    /// Adds a section of the filter type (0 peak, 1 low pass, 2 high pass, 3 low shelf, 4 high
    /// shelf, 5 notch, 6 band pass, 7/8 low/high pass of the order in <paramref name="bandwidthOrQ"/>).
    /// </summary>
    public static void AddSection(CIIRFilter* filter, int type, int frequency, double gain, double bandwidthOrQ, bool isQ, int sampleRate)
    {
        var sections = new List<Section>();
        if (type == 7 || type == 8)
        {
            // A high order pass is made of second order Butterworth sections.
            for (int i = 0; i < Math.Max(1, (int)bandwidthOrQ / 2); i++)
                sections.Add(Design(type - 6, frequency, gain, Math.Sqrt(0.5), true, sampleRate));
        }
        else
            sections.Add(Design(type, frequency, gain, bandwidthOrQ, isQ, sampleRate));
        lock (s_sections)
            s_sections[(IntPtr)filter].AddRange(sections);
    }

    /// <summary>Removes the sections and their history.</summary>
    public static void Release(CIIRFilter* filter)
    {
        lock (s_sections)
            if (s_sections.TryGetValue((IntPtr)filter, out List<Section> sections))
                sections.Clear();
    }

    /// <summary>Runs the samples of a channel through the enabled filters on the input.</summary>
    public static void Apply(CPixAudio* source, int channel, double[] samples)
    {
        lock (s_sections)
        {
            foreach (var entry in s_sections)
            {
                CIIRFilter* filter = (CIIRFilter*)entry.Key;
                if (filter->Base.Source != source || !filter->Base.Enabled)
                    continue;
                foreach (Section s in entry.Value)
                {
                    for (int i = 0; i < samples.Length; i++)
                    {
                        double x = samples[i], y = s.B0 * x + s.Z1[channel];
                        s.Z1[channel] = s.B1 * x - s.A1 * y + s.Z2[channel];
                        s.Z2[channel] = s.B2 * x - s.A2 * y;
                        samples[i] = y;
                    }
                }
            }
        }
    }

    private static Section Design(int type, int frequency, double gain, double bandwidthOrQ, bool isQ, int sampleRate)
    {
        double a = Math.Pow(10, gain / 40), w0 = 2 * Math.PI * frequency / sampleRate;
        double cos = Math.Cos(w0), sin = Math.Sin(w0);
        double alpha = isQ ? sin / (2 * bandwidthOrQ) : sin * Math.Sinh(Math.Log(2) / 2 * bandwidthOrQ * w0 / sin);
        double r = 2 * Math.Sqrt(a) * alpha;
        double b0, b1, b2, a0, a1, a2;
        switch (type)
        {
            case 0: b0 = 1 + alpha * a; b1 = -2 * cos; b2 = 1 - alpha * a; a0 = 1 + alpha / a; a1 = -2 * cos; a2 = 1 - alpha / a; break;
            case 1: b0 = (1 - cos) / 2; b1 = 1 - cos; b2 = b0; a0 = 1 + alpha; a1 = -2 * cos; a2 = 1 - alpha; break;
            case 2: b0 = (1 + cos) / 2; b1 = -(1 + cos); b2 = b0; a0 = 1 + alpha; a1 = -2 * cos; a2 = 1 - alpha; break;
            case 3:
                b0 = a * (a + 1 - (a - 1) * cos + r); b1 = 2 * a * (a - 1 - (a + 1) * cos); b2 = a * (a + 1 - (a - 1) * cos - r);
                a0 = a + 1 + (a - 1) * cos + r; a1 = -2 * (a - 1 + (a + 1) * cos); a2 = a + 1 + (a - 1) * cos - r; break;
            case 4:
                b0 = a * (a + 1 + (a - 1) * cos + r); b1 = -2 * a * (a - 1 + (a + 1) * cos); b2 = a * (a + 1 + (a - 1) * cos - r);
                a0 = a + 1 - (a - 1) * cos + r; a1 = 2 * (a - 1 - (a + 1) * cos); a2 = a + 1 - (a - 1) * cos - r; break;
            case 5: b0 = 1; b1 = -2 * cos; b2 = 1; a0 = 1 + alpha; a1 = -2 * cos; a2 = 1 - alpha; break;
            case 6: b0 = alpha; b1 = 0; b2 = -alpha; a0 = 1 + alpha; a1 = -2 * cos; a2 = 1 - alpha; break;
            default: throw new ArgumentOutOfRangeException(nameof(type));
        }
        return new Section { B0 = b0 / a0, B1 = b1 / a0, B2 = b2 / a0, A1 = a1 / a0, A2 = a2 / a0 };
    }
}
