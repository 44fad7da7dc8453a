// Stand-in for the PixAudio engine's audio graph: generated sounds, mux, filtered producers and
// filters. The objects keep the settings they are given; with no sound device nothing is
// computed or played, and no analysis ever reports data.
using System;

/// <summary>Tone, warble or noise generator.</summary>
public unsafe partial struct CPixSoundProducer
{
    public CPixAudioProducer Base;
    public CPixAudioProducer.SoundType Type;
    public int Frequency;

    public static CPixSoundProducer* Create(CPixContext* context, CPixAudioProducer.SoundType type)
    {
        CPixSoundProducer* producer = (CPixSoundProducer*)NativeHeap.New(sizeof(CPixSoundProducer));
        producer->Type = type;
        producer->Base.SoundTypeId = (int)type + 1;
        return producer;
    }

    public void SetFrequency(int frequency)
    {
        Frequency = frequency;
    }
}

/// <summary>Adds its inputs (by id) into one signal.</summary>
public unsafe partial struct CPixAudioMux
{
    public const int MaxInputs = 8;

    public CPixAudioProducer Base;
    public int InputCount;
    public fixed long Inputs[MaxInputs];

    public static CPixAudioMux* Create(CPixContext* context, int inputCount)
    {
        CPixAudioMux* mux = (CPixAudioMux*)NativeHeap.New(sizeof(CPixAudioMux));
        mux->InputCount = inputCount;
        return mux;
    }

    public void SetInput(int id, CPixAudioProducer* producer)
    {
        if (id < 0 || id >= InputCount)
            throw new ArgumentOutOfRangeException(nameof(id));
        Inputs[id] = (long)producer;
    }
}

/// <summary>A producer whose signal runs through a chain of filters.</summary>
public unsafe struct CPixFilteredProducer
{
    public const int MaxFilters = 8;

    public CPixAudioProducer Base;
    public CPixAudioProducer* Input;
    public int FilterCount;
    public fixed long Filters[MaxFilters];

    public static CPixFilteredProducer* Create(CPixContext* context)
    {
        return (CPixFilteredProducer*)NativeHeap.New(sizeof(CPixFilteredProducer));
    }
}

/// <summary>Plays what a managed stream delivers through the callback of its root.</summary>
public unsafe struct CPixExternalStreamProducer
{
    public CPixAudioProducer Base;
    public CPixAudioFormat* Format;
    public ExternalAudioStreamWrapperRoot* Root;

    public static CPixExternalStreamProducer* Create(CPixContext* context, CPixAudioFormat* format, ExternalAudioStreamWrapperRoot* root)
    {
        CPixExternalStreamProducer* producer = (CPixExternalStreamProducer*)NativeHeap.New(sizeof(CPixExternalStreamProducer));
        producer->Format = format;
        producer->Root = root;
        return producer;
    }
}

/// <summary>Native holder of the managed read callback of an external stream.</summary>
public unsafe struct ExternalAudioStreamWrapperRoot
{
    public IntPtr ReadCallback;

    public static ExternalAudioStreamWrapperRoot* Create(IntPtr readCallback)
    {
        ExternalAudioStreamWrapperRoot* root = (ExternalAudioStreamWrapperRoot*)NativeHeap.New(sizeof(ExternalAudioStreamWrapperRoot));
        root->ReadCallback = readCallback;
        return root;
    }
}

/// <summary>Common part of the filters: enable flag and a gain per channel.</summary>
public unsafe struct CPixAudioFilter
{
    public bool Enabled;
    public fixed double Decibels[2];

    public void SetDecibels(double decibels, int channel)
    {
        Decibels[channel] = decibels;
    }
}

public unsafe partial struct CPixGainFilter
{
    public CPixAudioFilter Base;

    public static CPixGainFilter* Create(CPixContext* context)
    {
        CPixGainFilter* filter = (CPixGainFilter*)NativeHeap.New(sizeof(CPixGainFilter));
        filter->Base.Enabled = true;
        return filter;
    }
}

public unsafe struct CPixCompressorFilter
{
    public CPixAudioFilter Base;
    public double Threshold;
    public double Ratio;
    public double Gain;
    public double AttackTime;
    public double ReleaseTime;

    public static CPixCompressorFilter* Create(CPixContext* context)
    {
        return (CPixCompressorFilter*)NativeHeap.New(sizeof(CPixCompressorFilter));
    }

    public void SetParameters(double threshold, double ratio, double gain, double attackTime, double releaseTime)
    {
        Threshold = threshold;
        Ratio = ratio;
        Gain = gain;
        AttackTime = attackTime;
        ReleaseTime = releaseTime;
    }
}

/// <summary>Equalizer with one set of equalization data per channel.</summary>
public unsafe struct CPixEqualizer
{
    /// <summary>Equalization points (frequency, gain) with input and output gain.</summary>
    public struct CEqData
    {
        public int Count;
        public double* Frequencies;
        public double* Gains;
        public double InputGain;
        public double OutputGain;

        public static CEqData* Create(int count, double* frequencies, double* gains, double inputGain, double outputGain)
        {
            CEqData* data = (CEqData*)NativeHeap.New(sizeof(CEqData));
            data->Count = count;
            data->Frequencies = (double*)NativeHeap.New(count * sizeof(double));
            data->Gains = (double*)NativeHeap.New(count * sizeof(double));
            for (int i = 0; i < count; i++)
            {
                data->Frequencies[i] = frequencies[i];
                data->Gains[i] = gains[i];
            }
            data->InputGain = inputGain;
            data->OutputGain = outputGain;
            return data;
        }
    }

    public CPixAudioFilter Base;
    public fixed long Data[2];

    public static CPixEqualizer* Create(CPixContext* context)
    {
        CPixEqualizer* filter = (CPixEqualizer*)NativeHeap.New(sizeof(CPixEqualizer));
        filter->Base.Enabled = true;
        return filter;
    }

    public void SetEqData(int channel, CEqData* data)
    {
        Data[channel] = (long)data;
    }

    /// <summary>The filter response is not computed by the stand-in: flat.</summary>
    public double GetResponse(int channel, double frequency)
    {
        return 0.0;
    }
}

/// <summary>FFT, RMS and sample-stream analysis of an input, reporting through a callback.</summary>
public unsafe struct CPixMultiFilter
{
    public CPixAudioFilter Base;
    public int Channel;
    public int TransformsPerSecond;
    public int BufferLength;
    public IntPtr DataReady;
    public bool IsRunning;
    public double Latency;

    public static CPixMultiFilter* Create(CPixContext* context, int channel, int transformsPerSecond, int bufferLength, IntPtr dataReady)
    {
        CPixMultiFilter* filter = (CPixMultiFilter*)NativeHeap.New(sizeof(CPixMultiFilter));
        filter->Channel = channel;
        filter->TransformsPerSecond = transformsPerSecond;
        filter->BufferLength = bufferLength;
        filter->DataReady = dataReady;
        return filter;
    }

    public void Start()
    {
        IsRunning = true;
    }

    public void Stop()
    {
        IsRunning = false;
    }

    public void SetGain(int channel, double decibels)
    {
        Base.SetDecibels(decibels, channel);
    }

    /// <summary>Fractional-octave bands of a channel; none without input.</summary>
    public int GetBands(int channel, int minFrequency, int maxFrequency, int octaveDivider, bool fillEmptyBins, int* frequencies, double* levels, int capacity)
    {
        return 0;
    }

    public int ReadRms(void* points, int capacity)
    {
        return 0;
    }

    public int ReadSamples(void* points, int capacity)
    {
        return 0;
    }
}

/// <summary>Measures the average input level for the probe gain ranging.</summary>
public unsafe struct CGainControlFilter
{
    public CPixAudioFilter Base;
    public fixed double AverageLevel[2];
}

public unsafe struct CIIRFilter
{
    public CPixAudioFilter Base;
}

/// <summary>Helper calls of the audio core on engine objects.</summary>
public static unsafe partial class CAudCoreCalls
{
    public static void SetProducer(CPixFilteredProducer* filteredProducer, CPixAudioProducer* producer)
    {
        filteredProducer->Input = producer;
    }

    public static void AddFilter(CPixFilteredProducer* filteredProducer, CPixAudioFilter* filter, bool first)
    {
        if (filteredProducer->FilterCount == CPixFilteredProducer.MaxFilters)
            throw new InvalidOperationException("Too many filters");
        filteredProducer->Filters[filteredProducer->FilterCount++] = (long)filter;
    }

    public static void RemoveAllFilters(CPixFilteredProducer* filteredProducer)
    {
        filteredProducer->FilterCount = 0;
    }

    /// <summary>Destructor of equalization data: frees its points; the data itself is freed by a sized Delete.</summary>
    public static void DestroyEqData(CPixEqualizer.CEqData* data)
    {
        if (data == null)
            return;
        NativeHeap.Delete(data->Frequencies, 0);
        NativeHeap.Delete(data->Gains, 0);
        data->Frequencies = null;
        data->Gains = null;
    }

    /// <summary>Deletes an engine object; null is ignored.</summary>
    public static void Delete(void* instance)
    {
        NativeHeap.Delete(instance, 0);
    }
}
