// Stand-in for the PixAudio engine's audio graph: generated sounds, mux, filtered producers and
// filters. The objects keep the settings they are given; with no sound device nothing is
// played. The multi filter analyses what the microphones of a plugged Avant device pick up
// (CModeSwitch.Device.Microphones).
using System;

/// <summary>Tone, warble or noise generator; all its fields stand here, so that it starts with its base.</summary>
public unsafe partial struct CPixSoundProducer
{
    public CPixAudioProducer Base;
    public CPixAudioProducer.SoundType Type;
    public int Frequency;
    /// <summary>Signal type number (the audiometer's) of the sound.</summary>
    public int SignalType;
    public int WarbleFrequency;
    public int WarbleDeviation;
    public CPixSoundCompressor Compressor;
    public CBiQuadIIR IIR;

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
    /// <summary>The input whose recording the filter analyses; null when it analyses none</summary>
    public CPixAudio* Source;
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

/// <summary>
/// FFT, RMS and sample-stream analysis of an input, reporting through a callback. While running it
/// takes, TransformsPerSecond times a second, the next block that the microphones of its source's
/// device pick up (reference on channel 0, probe on 1; its Channel is the side), raised by the gain
/// of each channel, and reports new RMS values (1) and new spectra (0). Without a source or a feed
/// it reports nothing.
/// </summary>
public unsafe struct CPixMultiFilter
{
    public const int SampleRate = 44100;
    public const int BlockLength = 8192;
    /// <summary>Samples of the RMS of a streamed point (about 5.8 ms)</summary>
    public const int StreamWindow = 256;
    private const double c_referencePressure = 20e-6;

    public CPixAudioFilter Base;
    public int Channel;
    public int TransformsPerSecond;
    public int BufferLength;
    public IntPtr DataReady;
    public bool IsRunning;
    public double Latency;
    /// <summary>Streams the RMS: the blocks follow on each other and give a point each millisecond</summary>
    public bool RmsStreaming;

    /// <summary>The engine thread and the last block of a running filter, by filter.</summary>
    private sealed class Analysis
    {
        public volatile bool Running;
        public System.Threading.Thread Thread;
        public DateTime Start;
        /// <summary>Power [Pa^2] per FFT bin of the reference (0) and probe (1) block</summary>
        public readonly double[][] Power = new double[2][];
        /// <summary>Time [ms], reference and probe RMS [dB SPL] of the blocks not read yet</summary>
        public readonly System.Collections.Generic.List<RmsPoint> Rms = new System.Collections.Generic.List<RmsPoint>();
        /// <summary>Samples streamed so far and the last ones of each input (the RMS window)</summary>
        private long m_streamed;
        private readonly double[][] m_tail = { new double[StreamWindow], new double[StreamWindow] };
        private int[] m_ends;
        private long m_first;

        /// <summary>Takes the next block into the stream: one point per millisecond ending in it.</summary>
        public int Stream(int count)
        {
            long first = m_streamed * 1000 / SampleRate + 1, last = (m_streamed + count) * 1000 / SampleRate;
            m_first = first;
            m_ends = new int[Math.Max(0, last - first + 1)];
            for (int i = 0; i < m_ends.Length; i++)
                m_ends[i] = (int)((first + i) * SampleRate / 1000 - m_streamed);
            m_streamed += count;
            return m_ends.Length;
        }

        /// <summary>The RMS [dB SPL] of the StreamWindow samples up to each millisecond of the block.</summary>
        public void StreamRms(int input, double[] samples, double gain, RmsPoint[] points)
        {
            double[] tail = m_tail[input];
            var square = new double[StreamWindow + samples.Length + 1];
            for (int i = 0; i < square.Length - 1; i++)
            {
                double x = i < StreamWindow ? tail[i] : samples[i - StreamWindow] * gain;
                square[i + 1] = square[i] + x * x;
            }
            for (int i = 0; i < points.Length; i++)
            {
                int end = StreamWindow + m_ends[i];
                double level = ToLevel((square[end] - square[end - StreamWindow]) / StreamWindow);
                points[i].Time = (int)(m_first + i);
                if (input == 0) points[i].ReferenceRms = level; else points[i].ProbeRms = level;
            }
            for (int i = 0; i < StreamWindow; i++)
                tail[i] = i + samples.Length < StreamWindow ? tail[i + samples.Length] : samples[samples.Length - StreamWindow + i] * gain;
        }
    }

    private struct RmsPoint
    {
        public int Time;
        public double ReferenceRms;
        public double ProbeRms;
    }

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    private delegate void DataReadyCallback(int kind);

    private static readonly System.Collections.Generic.Dictionary<IntPtr, Analysis> s_analyses = new System.Collections.Generic.Dictionary<IntPtr, Analysis>();

    public static CPixMultiFilter* Create(CPixContext* context, int channel, int transformsPerSecond, int bufferLength, IntPtr dataReady)
    {
        CPixMultiFilter* filter = (CPixMultiFilter*)NativeHeap.New(sizeof(CPixMultiFilter));
        filter->Channel = channel;
        filter->TransformsPerSecond = transformsPerSecond;
        filter->BufferLength = bufferLength;
        filter->DataReady = dataReady;
        filter->Latency = (double)BlockLength / SampleRate * 1000.0;
        return filter;
    }

    private IntPtr Self
    {
        get
        {
            fixed (CPixMultiFilter* self = &this)
                return (IntPtr)self;
        }
    }

    private Analysis Current
    {
        get
        {
            lock (s_analyses)
                return s_analyses.TryGetValue(Self, out Analysis analysis) ? analysis : null;
        }
    }

    public void Start()
    {
        if (IsRunning)
            return;
        IsRunning = true;
        CModeSwitch.Device device = null;
        if (Base.Source != null && Base.Source->AudioDevice != null && Base.Source->AudioDevice->IsConnected)
            device = CModeSwitch.Find(new string(Base.Source->AudioDevice->Device.HardwareId));
        if (device == null || DataReady == IntPtr.Zero)
            return;
        var analysis = new Analysis { Running = true, Start = DateTime.Now };
        // The engine calls back the delegate behind the pointer (Mono hands back the managed delegate itself).
        Delegate callback = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(DataReady, typeof(DataReadyCallback));
        CPixMultiFilter* self = (CPixMultiFilter*)Self;
        int side = Channel == 1 ? 1 : 0;
        int period = 1000 / Math.Max(1, TransformsPerSecond);
        analysis.Thread = new System.Threading.Thread(() =>
        {
            while (analysis.Running)
            {
                System.Threading.Thread.Sleep(period);
                CModeSwitch.MicrophoneFeed feed = device.Microphones;
                if (!analysis.Running || feed == null)
                    continue;
                var rms = new RmsPoint { Time = (int)(DateTime.Now - analysis.Start).TotalMilliseconds };
                bool streaming = self->RmsStreaming;
                var stream = new RmsPoint[streaming ? analysis.Stream(BlockLength) : 0];
                for (int input = 0; input < 2; input++)
                {
                    double[] samples = feed(side, input, SampleRate, BlockLength) ?? new double[BlockLength];
                    CIIRFilter.Apply(self->Base.Source, input, samples);
                    double gain = Math.Pow(10, self->Base.Decibels[input] / 20);
                    double level = Analyse(samples, gain, out analysis.Power[input]);
                    if (input == 0) rms.ReferenceRms = level; else rms.ProbeRms = level;
                    if (streaming)
                        analysis.StreamRms(input, samples, gain, stream);
                }
                lock (analysis.Rms)
                {
                    if (streaming)
                        analysis.Rms.AddRange(stream);
                    else
                        analysis.Rms.Add(rms);
                }
                if (!analysis.Running)
                    break;
                callback.DynamicInvoke(1);
                if (analysis.Running)
                    callback.DynamicInvoke(0);
            }
        }) { IsBackground = true, Name = "PixAudio multi filter" };
        lock (s_analyses)
            s_analyses[Self] = analysis;
        analysis.Thread.Start();
    }

    /// <summary>Stops the analysis; called from outside its thread it waits for the thread to end.</summary>
    public void Stop()
    {
        IsRunning = false;
        Analysis analysis;
        lock (s_analyses)
        {
            if (!s_analyses.TryGetValue(Self, out analysis))
                return;
            s_analyses.Remove(Self);
        }
        analysis.Running = false;
        if (analysis.Thread != System.Threading.Thread.CurrentThread)
            analysis.Thread.Join();
    }

    public void SetGain(int channel, double decibels)
    {
        Base.SetDecibels(decibels, channel);
    }

    public void SetRmsStreaming(bool streaming)
    {
        RmsStreaming = streaming;
    }

    /// <summary>
    /// Fractional-octave bands (centres 1000 Hz * 2^(k / octaveDivider)) of a channel's last block:
    /// the level [dB SPL] of the FFT bins in each band; a band without a bin takes its nearest bin
    /// when empty bins are filled, else it is left out. None before the first block.
    /// </summary>
    public int GetBands(int channel, int minFrequency, int maxFrequency, int octaveDivider, bool fillEmptyBins, int* frequencies, double* levels, int capacity)
    {
        double[] power = Current?.Power[channel];
        if (power == null || octaveDivider <= 0)
            return 0;
        double binWidth = (double)SampleRate / BlockLength;
        int count = 0;
        int first = (int)Math.Ceiling(octaveDivider * Math.Log(minFrequency / 1000.0, 2) - 1e-9);
        for (int k = first; count < capacity; k++)
        {
            double centre = 1000.0 * Math.Pow(2, (double)k / octaveDivider);
            if (centre > maxFrequency * (1 + 1e-9))
                break;
            double half = Math.Pow(2, 0.5 / octaveDivider);
            int low = (int)Math.Ceiling(centre / half / binWidth);
            int high = Math.Min(power.Length - 1, (int)Math.Floor(centre * half / binWidth));
            double sum = 0;
            for (int bin = low; bin <= high; bin++)
                sum += power[bin];
            if (low > high)
            {
                if (!fillEmptyBins)
                    continue;
                sum = power[Math.Min(power.Length - 1, (int)Math.Round(centre / binWidth))];
            }
            frequencies[count] = (int)Math.Round(centre);
            levels[count] = ToLevel(sum);
            count++;
        }
        return count;
    }

    /// <summary>The RMS values [dB SPL] of the blocks since the last read: time [ms], reference, probe.</summary>
    public int ReadRms(void* points, int capacity)
    {
        Analysis analysis = Current;
        if (analysis == null)
            return 0;
        lock (analysis.Rms)
        {
            int count = Math.Min(capacity, analysis.Rms.Count);
            for (int i = 0; i < count; i++)
                ((RmsPoint*)points)[i] = analysis.Rms[i];
            analysis.Rms.RemoveRange(0, count);
            return count;
        }
    }

    public int ReadSamples(void* points, int capacity)
    {
        return 0;
    }

    /// <summary>Power per bin of the Hann-windowed block (scaled so that the bins add up to the mean square) and its RMS level.</summary>
    private static double Analyse(double[] samples, double gain, out double[] power)
    {
        int n = BlockLength;
        var re = new double[n];
        var im = new double[n];
        double window = 0, square = 0;
        for (int i = 0; i < n; i++)
        {
            double x = i < samples.Length ? samples[i] * gain : 0;
            double w = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / n);
            re[i] = x * w;
            window += w * w;
            square += x * x;
        }
        Fft(re, im);
        power = new double[n / 2];
        for (int i = 0; i < n / 2; i++)
            power[i] = (re[i] * re[i] + im[i] * im[i]) * (i == 0 ? 1 : 2) / (n * window);
        return ToLevel(square / n);
    }

    private static double ToLevel(double meanSquare)
    {
        return 10 * Math.Log10(Math.Max(meanSquare, 1e-30) / (c_referencePressure * c_referencePressure));
    }

    /// <summary>In-place radix-2 FFT (the tests make the sound of their speakers with it too).</summary>
    public static void Fft(double[] re, double[] im)
    {
        int n = re.Length;
        for (int i = 1, j = 0; i < n; i++)
        {
            int bit = n >> 1;
            for (; (j & bit) != 0; bit >>= 1)
                j ^= bit;
            j |= bit;
            if (i < j)
            {
                (re[i], re[j]) = (re[j], re[i]);
                (im[i], im[j]) = (im[j], im[i]);
            }
        }
        for (int length = 2; length <= n; length <<= 1)
        {
            double angle = -2 * Math.PI / length;
            for (int i = 0; i < n; i += length)
            {
                for (int k = 0; k < length / 2; k++)
                {
                    double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                    int a = i + k, b = a + length / 2;
                    double tr = re[b] * wr - im[b] * wi, ti = re[b] * wi + im[b] * wr;
                    re[b] = re[a] - tr;
                    im[b] = im[a] - ti;
                    re[a] += tr;
                    im[a] += ti;
                }
            }
        }
    }
}

/// <summary>Measures the average input level for the probe gain ranging.</summary>
public unsafe struct CGainControlFilter
{
    public CPixAudioFilter Base;
    public fixed double AverageLevel[2];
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
