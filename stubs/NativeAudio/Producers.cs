// Stand-in for the PixAudio engine's producers (the sources of its audio graph). No sound is
// made, as with no sound device: a producer only keeps the state that it is given, and only a file
// producer calls back, at the end a test gives. A derived producer starts with its base, as in the
// native layout.
using System;
using System.IO;

/// <summary>File types the media file producer decodes.</summary>
public enum AudioFileType
{
    eNoFileType,
    eWaveFile,
    eMp3File,
    eFlacFile,
}

public unsafe partial struct CPixAudioProducer
{
    public const int EState_IsClosed = 0;
    public const int EState_IsOpen = 1;

    public enum SoundType
    {
        eSoundTone,
        eSoundWarble,
        eSoundNarrowBand,
        eSoundWhiteNoise,
        eSoundPinkNoise,
        eSoundSpeechNoise,
    }

    public int State;
}

public unsafe struct CPixAudioFileProducer
{
    public CPixAudioProducer Base;
}

/// <summary>Plays silence; stands in while no file or disc is open.</summary>
public unsafe struct CPixNullAudioFileProducer
{
    public CPixAudioFileProducer Base;

    public CPixNullAudioFileProducer* Construct()
    {
        fixed (CPixNullAudioFileProducer* self = &this)
            return self;
    }

    public void Destruct()
    {
    }
}

/// <summary>
/// Plays a wave, mp3 or flac file. The file isn't decoded, so it plays until a test ends it
/// (<see cref="EndFiles"/>), when the engine tells the player through its playing callback.
/// </summary>
public unsafe struct CPixMediaFileProducer
{
    public CPixAudioFileProducer Base;
    public double Duration;
    public bool IsAtEnd;
    public bool IsPlaying;
    private double m_position;
    private IntPtr m_isPlayingCallback;

    /// <summary>The producers playing a file.</summary>
    private static readonly System.Collections.Generic.HashSet<IntPtr> s_playing = new System.Collections.Generic.HashSet<IntPtr>();

    private delegate void IsPlayingCallback([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isPlaying);

    private IntPtr Self
    {
        get
        {
            fixed (CPixMediaFileProducer* self = &this)
                return (IntPtr)self;
        }
    }

    public CPixMediaFileProducer* Construct(IntPtr timeCallback, IntPtr isPlayingCallback)
    {
        m_isPlayingCallback = isPlayingCallback;
        return (CPixMediaFileProducer*)Self;
    }

    /// <summary>Opens an existing file; the decoder itself is not stood in, so the duration stays 0.</summary>
    public void Open(string path, AudioFileType type)
    {
        Stop();
        bool open = type != AudioFileType.eNoFileType && File.Exists(path);
        Base.Base.State = open ? CPixAudioProducer.EState_IsOpen : CPixAudioProducer.EState_IsClosed;
        Duration = 0;
        m_position = 0;
        IsAtEnd = false;
    }

    public void Play()
    {
        IsPlaying = Base.Base.State == CPixAudioProducer.EState_IsOpen;
        IsAtEnd = false;
        lock (s_playing)
            if (IsPlaying) s_playing.Add(Self);
    }

    public void Stop()
    {
        IsPlaying = false;
        lock (s_playing)
            s_playing.Remove(Self);
    }

    /// <summary>The files playing have played to their end: each stops and its player is called back (on the caller's thread).</summary>
    public static void EndFiles()
    {
        IntPtr[] playing;
        lock (s_playing)
        {
            playing = new IntPtr[s_playing.Count];
            s_playing.CopyTo(playing);
        }
        foreach (IntPtr self in playing)
        {
            var producer = (CPixMediaFileProducer*)self;
            producer->Stop();
            producer->IsAtEnd = true;
            if (producer->m_isPlayingCallback != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(producer->m_isPlayingCallback, typeof(IsPlayingCallback)).DynamicInvoke(false);
        }
    }

    public void SetAbsolutePosition(double seconds)
    {
        m_position = seconds;
    }

    public void Destruct()
    {
        Stop();
    }
}

/// <summary>Plays an audio CD; no drive is read, so no disc is ever open.</summary>
public unsafe struct CPixCDProducer
{
    public CPixAudioProducer Base;
    public bool IsOpen;
    public int PreferedTrack;
    public int CurrentTrack;
    public int TrackCount;
    public uint VolumeId;
    public double Duration;
    public bool ContinuousRetry;
    private double m_position;

    public CPixCDProducer* Construct(char driveLetter, IntPtr timeCallback, IntPtr isPlayingCallback, IntPtr isOpenCallback)
    {
        IsOpen = false;
        fixed (CPixCDProducer* self = &this)
            return self;
    }

    public void Play()
    {
    }

    public void Stop()
    {
    }

    public void Eject()
    {
    }

    public void SetAbsolutePosition(double seconds)
    {
        m_position = seconds;
    }

    public void Destruct()
    {
    }
}

/// <summary>Converts compressed sound files.</summary>
public unsafe struct MediaFileDecompressor
{
    public bool IsAborted;

    public void Abort()
    {
        IsAborted = true;
    }
}
