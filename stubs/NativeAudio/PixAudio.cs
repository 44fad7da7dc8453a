// Stand-in for the PixAudio engine: its context, the sound devices of the system and the audio
// output of one device. The system has no sound device unless a run or test plugs one in
// (CPixAudioDevices.Plug: render or capture, name, device id, hardware id): only plugged devices
// are listed and selected, the first plugged render device is the default output, and a device
// plays only while it is connected. A plugged Avant device (CModeSwitch.Plug) has both endpoints.
using System;
using System.Collections.Generic;

/// <summary>Process-wide state of the engine.</summary>
public unsafe struct CPixContext
{
    private int m_reserved;
}

/// <summary>Name, ids and GUID of a sound endpoint.</summary>
public unsafe struct __CPixDeviceData
{
    public struct GUID
    {
        public uint Id1;
        public ushort Id2;
        public ushort Id3;
        public fixed byte Id4[8];
    }

    public fixed char Name[128];
    public fixed char MMDeviceId[128];
    public fixed char HardwareId[128];
    public GUID Guid;
}

public unsafe struct CPixAudioDevice
{
    public __CPixDeviceData Device;
    public bool IsConnected;
}

/// <summary>
/// The endpoints of one direction (capture or render) as listed when created, and the selected
/// one. The listed endpoints follow the object in the same block of memory.
/// </summary>
public unsafe partial struct CPixAudioDevices
{
    /// <summary>The endpoints plugged in: render or capture, name, device id, hardware id.</summary>
    private static readonly List<(bool isCapture, string name, string deviceId, string hardwareId)> s_plugged = new List<(bool, string, string, string)>();

    public CPixAudioDevice Device;
    public int Count;
    public bool IsCapture;

    public static void Plug(bool isCapture, string name, string deviceId, string hardwareId)
    {
        lock (s_plugged)
            s_plugged.Add((isCapture, name, deviceId, hardwareId));
    }

    public static void Unplug(string hardwareId)
    {
        lock (s_plugged)
            s_plugged.RemoveAll(endpoint => endpoint.hardwareId == hardwareId);
    }

    public static CPixAudioDevices* Create(CPixContext* context, bool isCapture)
    {
        lock (s_plugged)
        {
            var endpoints = s_plugged.FindAll(endpoint => endpoint.isCapture == isCapture);
            CPixAudioDevices* devices = (CPixAudioDevices*)NativeHeap.New(sizeof(CPixAudioDevices) + endpoints.Count * sizeof(CPixAudioDevice));
            devices->IsCapture = isCapture;
            devices->Count = endpoints.Count;
            CPixAudioDevice* list = (CPixAudioDevice*)(devices + 1);
            for (int i = 0; i < endpoints.Count; i++)
            {
                Copy(endpoints[i].name, list[i].Device.Name);
                Copy(endpoints[i].deviceId, list[i].Device.MMDeviceId);
                Copy(endpoints[i].hardwareId, list[i].Device.HardwareId);
                list[i].IsConnected = true;
            }
            if (!isCapture && endpoints.Count > 0)
                devices->DefOut = list[0];
            return devices;
        }
    }

    private static void Copy(string text, char* target)
    {
        for (int i = 0; text != null && i < text.Length && i < 127; i++)
            target[i] = text[i];
    }

    public CPixAudioDevice* GetDevice(int index)
    {
        if (index < 0 || index >= Count)
            throw new ArgumentOutOfRangeException(nameof(index));
        fixed (CPixAudioDevices* devices = &this)
            return (CPixAudioDevice*)(devices + 1) + index;
    }

    /// <summary>Selects the endpoint of the hardware id into Device; false when there is none.</summary>
    public bool Select(string hardwareId)
    {
        Device.IsConnected = false;
        for (int i = 0; i < Count; i++)
        {
            CPixAudioDevice* device = GetDevice(i);
            if (hardwareId != null && string.Equals(new string(device->Device.HardwareId), hardwareId, StringComparison.OrdinalIgnoreCase))
            {
                Device = *device;
                return true;
            }
        }
        // A plugged Avant device plays through its speakers and records through its microphones:
        // both its endpoints carry its id.
        if (hardwareId == null || CModeSwitch.Find(hardwareId) == null || hardwareId.Length >= 128)
            return false;
        fixed (char* id = Device.Device.HardwareId)
        {
            for (int i = 0; i < hardwareId.Length; i++)
                id[i] = hardwareId[i];
            id[hardwareId.Length] = '\0';
        }
        Device.IsConnected = true;
        return true;
    }
}

/// <summary>Audio output of one device, fed by one producer.</summary>
public unsafe struct CPixAudio
{
    public enum CPixAudioAPI
    {
        WASAPI_Shared,
        WASAPI_Exclusive,
        RemHitStreamApi,
    }

    private static CPixContext* s_context;

    public CPixAudioDevice* AudioDevice;
    public CPixAudioAPI Api;
    public CPixAudioProducer* Producer;
    public bool IsRunning;

    public static CPixContext* getContext()
    {
        if (s_context == null)
            s_context = (CPixContext*)NativeHeap.New(sizeof(CPixContext));
        return s_context;
    }

    public static CPixAudio* Create(CPixContext* context, CPixAudioDevice* device, CPixAudioAPI api, IntPtr hwnd)
    {
        CPixAudio* audio = (CPixAudio*)NativeHeap.New(sizeof(CPixAudio));
        audio->AudioDevice = device;
        audio->Api = api;
        return audio;
    }

    public void SetProducer(CPixAudioProducer* producer)
    {
        Producer = producer;
    }

    /// <summary>Playing needs a connected device.</summary>
    public void Start()
    {
        IsRunning = AudioDevice != null && AudioDevice->IsConnected;
    }

    public void Stop()
    {
        IsRunning = false;
    }

    public double GetLatency()
    {
        return 0.0;
    }
}

/// <summary>Format of a stream of samples.</summary>
public unsafe struct CPixAudioFormat
{
    public int SamplesPerSecond;
    public int Channels;
    public int BitsPerSample;
    public bool IsFloat;

    public static CPixAudioFormat* Create(int samplesPerSecond, int channels, int bitsPerSample, bool isFloat)
    {
        CPixAudioFormat* format = (CPixAudioFormat*)NativeHeap.New(sizeof(CPixAudioFormat));
        format->SamplesPerSecond = samplesPerSecond;
        format->Channels = channels;
        format->BitsPerSample = bitsPerSample;
        format->IsFloat = isFloat;
        return format;
    }
}

/// <summary>Volume control of the device.</summary>
public unsafe struct CPixAudioMixer
{
    public CPixAudio* Audio;
    public bool IsMonitorEnabled;
    public bool IsActive;
    public CPixMixerLine OutputLine;

    public static CPixAudioMixer* Create(CPixAudio* audio, bool monitor)
    {
        CPixAudioMixer* mixer = (CPixAudioMixer*)NativeHeap.New(sizeof(CPixAudioMixer));
        mixer->Audio = audio;
        mixer->IsMonitorEnabled = monitor;
        return mixer;
    }

    public CPixMixerLine* GetOutputLine()
    {
        fixed (CPixMixerLine* line = &OutputLine)
            return line;
    }

    public void Activate(bool setMaxVolume)
    {
        IsActive = true;
    }
}

/// <summary>Per-channel volume (dB) and mute of a mixer line.</summary>
public unsafe struct CPixMixerLine
{
    public fixed double Volume[2];
    public fixed bool Muted[2];

    public void SetVolume(int channel, double decibels, bool mute)
    {
        Volume[channel] = decibels;
        Muted[channel] = mute;
    }
}
