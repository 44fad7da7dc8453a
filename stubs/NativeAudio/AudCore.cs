// Stand-in for the parts of the PixAudio engine that the audiometer core (Cores.AudCore) calls:
// its C functions (Helpers.Audio, Cores.CoreEx.Audio), the native event calls (Helpers.Native),
// the pulse, RMS and band filters, the input producer and reader, the tinnitus mux, the
// settings of sound producers, gain filters and muxes, and the std::vector buffers. With no sound
// device nothing is played or measured: the pulse gate never switches and no RMS is measured;
// the objects keep the settings they are given and the band filter computes its response.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Helpers
{
    /// <summary>C functions of the engine.</summary>
    public static unsafe class Audio
    {
        public static CPixContext* pixaudio_GetContext()
        {
            return CPixAudio.getContext();
        }

        /// <summary>An audio output without a device yet.</summary>
        public static CPixAudio* pixaudio_Create(CPixContext* context, CPixAudio.CPixAudioAPI api)
        {
            return CPixAudio.Create(context, null, api, IntPtr.Zero);
        }

        public static CPixAudioDevice* pixaudio_GetPixAudioDevice(CPixAudio* audio)
        {
            return audio->AudioDevice;
        }

        /// <summary>True for a device that is there.</summary>
        public static bool pixaudio_isIdevOk(CPixAudioDevice* device)
        {
            return device != null && device->IsConnected;
        }

        public static void pixaudioflt_setInput(CPixFilteredProducer* filteredProducer, CPixAudioProducer* producer, int channel)
        {
            CAudCoreCalls.SetProducer(filteredProducer, producer);
        }

        public static void pixaudioprod_append(CPixFilteredProducer* filteredProducer, CPixAudioFilter* filter, bool first)
        {
            CAudCoreCalls.AddFilter(filteredProducer, filter, first);
        }
    }
}

namespace Helpers.Native
{
    /// <summary>Events of the engine; a handle is a GCHandle of a managed wait handle.</summary>
    public static class Threading
    {
        public const uint WAIT_OBJECT_0 = 0;
        public const uint WAIT_TIMEOUT = 0x102;

        public static IntPtr CreateEvent()
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(new ManualResetEvent(false)));
        }

        public static void CloseHandle(IntPtr handle)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(handle);
            ((IDisposable)gcHandle.Target).Dispose();
            gcHandle.Free();
        }

        public static void SetEvent(IntPtr handle)
        {
            Get(handle).Set();
        }

        public static void ResetEvent(IntPtr handle)
        {
            Get(handle).Reset();
        }

        /// <summary>Waits for the event; uint.MaxValue waits without end.</summary>
        public static uint WaitForSingleObject(IntPtr handle, uint milliseconds)
        {
            int timeout = milliseconds == uint.MaxValue ? Timeout.Infinite : (int)Math.Min(milliseconds, int.MaxValue);
            return Get(handle).WaitOne(timeout) ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
        }

        private static EventWaitHandle Get(IntPtr handle)
        {
            return (EventWaitHandle)GCHandle.FromIntPtr(handle).Target;
        }
    }
}

namespace Cores.CoreEx
{
    /// <summary>C functions of the engine reached through the CoreEx assembly.</summary>
    public static unsafe class Audio
    {
        /// <summary>Fills the format the device plays; a device that is not there has none, so the format stays.</summary>
        public static void pixAudioDevice_getFormat(CPixAudioFormat* format, CPixAudioDevice* device)
        {
        }
    }
}

namespace std
{
    /// <summary>std::vector of frequencies (Hz).</summary>
    public unsafe struct FrequencyVector
    {
        public int Count;
        public double* Data;

        public static FrequencyVector* Create(int count)
        {
            FrequencyVector* vector = (FrequencyVector*)NativeHeap.New(sizeof(FrequencyVector));
            vector->Count = count;
            vector->Data = (double*)NativeHeap.New(count * sizeof(double));
            return vector;
        }

        public static void Destroy(FrequencyVector* vector)
        {
            if (vector == null)
                return;
            NativeHeap.Delete(vector->Data, 0);
            NativeHeap.Delete(vector, sizeof(FrequencyVector));
        }
    }

    /// <summary>std::vector of responses (dB).</summary>
    public unsafe struct ResponseVector
    {
        public int Count;
        public double* Data;

        public static ResponseVector* Create(int count)
        {
            ResponseVector* vector = (ResponseVector*)NativeHeap.New(sizeof(ResponseVector));
            vector->Count = count;
            vector->Data = (double*)NativeHeap.New(count * sizeof(double));
            return vector;
        }

        public static void Destroy(ResponseVector* vector)
        {
            if (vector == null)
                return;
            NativeHeap.Delete(vector->Data, 0);
            NativeHeap.Delete(vector, sizeof(ResponseVector));
        }
    }
}

/// <summary>Releases engine objects.</summary>
public static unsafe class NativeInterop
{
    public static void SafeRelease(void* instance)
    {
        CAudCoreCalls.Delete(instance);
    }
}

public static unsafe partial class CAudCoreCalls
{
    /// <summary>Frees an object of the given size (after its destructor).</summary>
    public static void Delete(void* instance, uint size)
    {
        NativeHeap.Delete(instance, (int)size);
    }
}

public unsafe partial struct CPixAudioDevices
{
    /// <summary>The default output device of the system.</summary>
    public CPixAudioDevice DefOut;
}

public unsafe partial struct CPixAudioProducer
{
    /// <summary>Sound type + 1 of a sound producer; 0 for other producers.</summary>
    public int SoundTypeId;

    /// <summary>The sound type of a sound producer; -1 for other producers.</summary>
    public SoundType GetSoundType()
    {
        return (SoundType)(SoundTypeId - 1);
    }
}

/// <summary>Crest factor compression of generated noise.</summary>
public unsafe struct CPixSoundCompressor
{
    public bool TryFFTCompress;

    public void setTryFFTCompress(bool tryFFTCompress)
    {
        TryFFTCompress = tryFFTCompress;
    }
}

/// <summary>Band filter of a sound producer, one band per channel.</summary>
public unsafe struct CBiQuadIIR
{
    public fixed double Frequency[2];
    public fixed double Bandwidth[2];
    public fixed double Slope[2];

    /// <summary>Band of width bandwidth (octaves) around the frequency; skirts falling by slope (dB/octave).</summary>
    public void SetBand(int channel, double frequency, double bandwidth, double slope)
    {
        Frequency[channel] = frequency;
        Bandwidth[channel] = bandwidth;
        Slope[channel] = slope;
    }

    /// <summary>Response (dB) at the frequency: 0 in the band, falling by the slope outside; a band without width passes all.</summary>
    public double GetResponse(int channel, double frequency)
    {
        if (Bandwidth[channel] <= 0.0)
            return 0.0;
        double octaves = Math.Abs(Math.Log(frequency / Frequency[channel], 2.0)) - Bandwidth[channel] / 2.0;
        return octaves <= 0.0 ? 0.0 : -Math.Abs(Slope[channel]) * octaves;
    }
}

public unsafe partial struct CPixSoundProducer
{
    public void SetWarbleParms(int modulationFrequency, int deviationPercent)
    {
        WarbleFrequency = modulationFrequency;
        WarbleDeviation = deviationPercent;
    }

    public static void setSoundType(CPixSoundProducer* producer, int signalType)
    {
        producer->SignalType = signalType;
    }

    public static CPixSoundCompressor* getCompressor(CPixSoundProducer* producer)
    {
        return &producer->Compressor;
    }

    public static CBiQuadIIR* GetIIR(CPixSoundProducer* producer)
    {
        return &producer->IIR;
    }
}

public unsafe partial struct CPixGainFilter
{
    /// <summary>Linear gain per channel, in dB.</summary>
    public fixed double GainDecibels[2];
    public fixed bool Muted[2];

    /// <summary>Level (dB) of channel 0 or 1; 2 sets both.</summary>
    public static void setLevel(CPixGainFilter* filter, double decibels, int channel)
    {
        for (int i = 0; i < 2; i++)
        {
            if (channel == i || channel >= 2)
                filter->Base.SetDecibels(decibels, i);
        }
    }

    /// <summary>Linear gain (0 silences) of channel 0 or 1; 2 sets both.</summary>
    public static void setGain(CPixGainFilter* filter, double gain, int channel)
    {
        for (int i = 0; i < 2; i++)
        {
            if (channel == i || channel >= 2)
                filter->GainDecibels[i] = 20.0 * Math.Log10(gain);
        }
    }

    public static void setMute(CPixGainFilter* filter, bool mute, int channel)
    {
        for (int i = 0; i < 2; i++)
        {
            if (channel == i || channel >= 2)
                filter->Muted[i] = mute;
        }
    }
}

public unsafe partial struct CPixAudioMux
{
    /// <summary>Output channel (0 left, 1 right, 2 both) of each input.</summary>
    public fixed int Outputs[MaxInputs];
    /// <summary>Source channel of each input; -1 takes all.</summary>
    public fixed int Sources[MaxInputs];

    public static int numChannels(CPixAudioMux* mux)
    {
        return mux->InputCount;
    }

    public static void connect(CPixAudioMux* mux, int input, int output, int source)
    {
        mux->Outputs[input] = output;
        mux->Sources[input] = source;
    }
}

/// <summary>Mux of the tone (input 0) and the noise (input 1) of a tinnitus signal.</summary>
public unsafe struct CTinnitusMux
{
    public CPixAudioMux Base;

    public static CTinnitusMux* Create(CPixContext* context)
    {
        CTinnitusMux* mux = (CTinnitusMux*)NativeHeap.New(sizeof(CTinnitusMux));
        mux->Base.InputCount = 2;
        return mux;
    }
}

/// <summary>Switches the sound of the selected channels on and off (pulsed presentation).</summary>
public unsafe struct CPixPulseFilter
{
    public CPixAudioFilter Base;
    public int OnTime;
    public int OffTime;
    /// <summary>Channels pulsed: 0 left, 1 right, 2 both, -1 none.</summary>
    public int ChannelMask;
    public bool OutputEnabled;
    /// <summary>Set when the output switches on or off.</summary>
    public IntPtr OutputEnabledEvent;

    public static CPixPulseFilter* Create(CPixContext* context)
    {
        CPixPulseFilter* filter = (CPixPulseFilter*)NativeHeap.New(sizeof(CPixPulseFilter));
        filter->Base.Enabled = true;
        filter->ChannelMask = -1;
        filter->OutputEnabled = true;
        filter->OutputEnabledEvent = Helpers.Native.Threading.CreateEvent();
        return filter;
    }

    public static void Destroy(CPixPulseFilter* filter)
    {
        if (filter == null)
            return;
        Helpers.Native.Threading.CloseHandle(filter->OutputEnabledEvent);
        NativeHeap.Delete(filter, sizeof(CPixPulseFilter));
    }

    public static void Setup(CPixPulseFilter* filter, int onTime, int offTime)
    {
        filter->set_Timing(onTime, offTime);
    }

    /// <summary>On and off time (ms); -1 leaves one as it is.</summary>
    public void set_Timing(int onTime, int offTime)
    {
        if (onTime >= 0)
            OnTime = onTime;
        if (offTime >= 0)
            OffTime = offTime;
    }

    public int GetChannelMask()
    {
        return ChannelMask;
    }

    public void SetChannelMask(int channelMask)
    {
        ChannelMask = channelMask;
    }

    public IntPtr get_OutputEnabledEvent()
    {
        return OutputEnabledEvent;
    }

    public bool GetOutputEnabled()
    {
        return OutputEnabled;
    }
}

/// <summary>Measures the RMS level of what runs through it.</summary>
public unsafe struct CPixRMSFilter
{
    public CPixAudioFilter Base;
    public int MeasuredBlocks;
    public double Level;

    public static CPixRMSFilter* Create(CPixContext* context)
    {
        CPixRMSFilter* filter = (CPixRMSFilter*)NativeHeap.New(sizeof(CPixRMSFilter));
        filter->Base.Enabled = true;
        return filter;
    }

    /// <summary>The level (dB) of the last block; false while none has been measured.</summary>
    public bool GetRms(double* level)
    {
        if (MeasuredBlocks == 0)
            return false;
        *level = Level;
        return true;
    }
}

/// <summary>Captures the input of a sound device.</summary>
public unsafe struct CPixInputProducer
{
    public CPixAudioProducer Base;
    public CPixAudioDevice* Device;

    public static CPixInputProducer* Create(CPixContext* context, CPixAudioDevice* device)
    {
        CPixInputProducer* producer = (CPixInputProducer*)NativeHeap.New(sizeof(CPixInputProducer));
        producer->Device = device;
        return producer;
    }
}

/// <summary>Pulls a producer's samples without playing them, so its filters see them.</summary>
public unsafe struct CPixAudioReader
{
    public CPixAudioProducer* Input;
    public bool IsRunning;

    public static CPixAudioReader* Create(CPixContext* context, CPixAudioProducer* input)
    {
        CPixAudioReader* reader = (CPixAudioReader*)NativeHeap.New(sizeof(CPixAudioReader));
        reader->Input = input;
        return reader;
    }

    public void Start()
    {
        IsRunning = Input != null;
    }

    public void Stop()
    {
        IsRunning = false;
    }
}

/// <summary>Converts the sample rate of its input.</summary>
public unsafe struct CPixResamplingProducer
{
    public CPixAudioProducer Base;
}
