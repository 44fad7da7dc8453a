using System;
// Stand-in for the C functions of the PixAudio engine that the decompiled C++/CLI code calls as
// members of <Module>.
public static unsafe partial class Module1
{
    /// <summary>Removes the sections of an IIR filter and their history.</summary>
    public static void pix_IIR_Release(CIIRFilter* filter)
    {
        if (filter != null)
            CIIRFilter.Release(filter);
    }

    /// <summary>Adds a section (its type as in the filter types of the FFT control) to an IIR filter.</summary>
    public static void pix_IIR_AddFilter(CIIRFilter* filter, int type, int frequency, double gain, double bandwidthOrQ, bool isQ)
    {
        CIIRFilter.AddSection(filter, type, frequency, gain, bandwidthOrQ, isQ, CPixMultiFilter.SampleRate);
    }

    /// <summary>Average input level of a channel as a fraction of full scale; 0 without input.</summary>
    public static double pix_GainControl_AverageDataLevel(CGainControlFilter* filter, int channel)
    {
        return filter != null ? filter->AverageLevel[channel] : 0.0;
    }

    /// <summary>The filter analyses what the audio (an input) records.</summary>
    public static void pix_Audio_AddFilter(CPixAudio* audio, CPixAudioFilter* filter, bool first)
    {
        filter->Source = audio;
    }
}

public static unsafe partial class Module1
{
    /// <summary>C++ operator delete of a native block of <paramref name="size"/> bytes.</summary>
    public static void delete(void* memory, uint size) => NativeHeap.Delete(memory, (int)size);

    /// <summary>The C runtime's rounding to the nearest integer.</summary>
    public static int froundi(double value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);
}
