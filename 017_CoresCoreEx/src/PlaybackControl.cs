/*
 * Holds the playback settings of one routed hardware device, such as signal type, level,
 * frequency, output selection and per-side gains, alongside native audio pipeline pointers, and
 * exposes them through IPlaybackControl. Each setter that sees a real change ORs ChangeFlags bits
 * into m_changeFlags and then calls Update, so the pending work is described by the accumulated
 * bits. SuspendUpdate and ResumeUpdate form a nesting counter. It lets callers batch several
 * setters and get one Update when the outermost resume ends. Constructors only store the API mode,
 * device, hardware and window handle, and they dispose the instance before an exception escapes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Tools.Players;
using static CPixAudio;

namespace Cores.CoreEx
{
  public partial class PlaybackControl : IPlaybackControl
  {
    /// <summary>
    /// One bit per kind of pending change. ChangesMinMax groups the signal, output, frequency and
    /// three equalization bits (8+16+32+64+128+256 = 504) and leaves out Level, InputGain and
    /// OutputGain.
    /// </summary>
    [Flags]
    public enum ChangeFlags : uint
    {
      None = (0),
      Level = (1 << 0),
      InputGain = (1 << 1),
      OutputGain = (1 << 2),
      Signal = (1 << 3),
      Output = (1 << 4),
      Frequency = (1 << 5),
      SignalEqualization = (1 << 6),
      OutputEqualization1 = (1 << 7),
      OutputEqualization2 = (1 << 8),
      ChangesMinMax = (Signal | Output | Frequency | SignalEqualization | OutputEqualization1 | OutputEqualization2),
      All = 0xffffffff
    }

    public enum MuxId
    {
      MUX_ID_MAIN,
      MUX_ID_BEEP,
      MUX_ID_USER
    }

    protected bool m_isActive;
    protected bool m_isPlaying;
    protected int m_frequency = 1000;
    protected double m_level = 0.0;
    protected CPixAudioAPI m_audioApi;
    protected SignalType m_signalType = SignalType.WhiteNoise;
    protected OutputType m_outputType = OutputType.Main;
    protected OutputType m_oldOutputType = OutputType.Main;
    /// <summary>
    /// Replaced by a one-element list holding the new value whenever OutputType changes, and null
    /// before that.
    /// </summary>
    protected IList<OutputType> m_outputTypes = null;
    protected Earside m_enabledOutput = Earside.Both;
    protected double m_maxLevel;
    protected IHardware m_hardware = null;
    protected IRoutedHardwareDevice m_device = null;
    protected unsafe CPixAudioDevices* m_pixAudioDevices;
    protected unsafe CPixAudio* m_pixAudio;
    protected unsafe CPixAudioMixer* m_audioMixer;
    protected bool m_isMixerMonitorEnabled = true;
    protected unsafe CPixMixerLine* m_outputMixerLine;
    protected unsafe CPixAudioMux* m_muxProducer;
    protected unsafe CPixGainFilter* m_inputGainFilter;
    protected unsafe CPixCompressorFilter* m_compressorFilter;
    protected unsafe CPixEqualizer* m_inEqualizerFilter;
    protected unsafe CPixEqualizer*[] m_outEqualizerFilters;
    protected unsafe CPixFilteredProducer* m_filteredInputProducer;
    protected unsafe CPixFilteredProducer* m_beepProducer;
    protected unsafe CPixAudioProducer* m_signalProducer;
    protected unsafe CPixEqualizer.CEqData*[] m_inEqData;
    protected unsafe CPixEqualizer.CEqData*[][] m_outEqData;
    /// <summary>
    /// Per-side output gains, index 0 for Left and 1 for Right as SetOutputGain writes them; that
    /// setter rejects positive values.
    /// </summary>
    protected double[] m_outputGain = new[] { 0.0, 0.0 };
    /// <summary>
    /// Per-channel values handed to the gain filter's SetDecibels, indexed by channel.
    /// </summary>
    protected double[] m_inputGains = new[] { 0.0, 0.0 };
    protected IntPtr m_hwnd;
    protected CDPlayer m_cdPlayer = null;
    protected WavePlayer m_wavePlayer = null;
    protected ICustomSignalManager m_customSignalManager = null;
    /// <summary>
    /// Pending ChangeFlags bits kept as an int; setters OR into it before calling Update.
    /// </summary>
    protected int m_changeFlags = 0;
    /// <summary>
    /// Nesting depth of SuspendUpdate calls, where zero means not suspended.
    /// </summary>
    protected int m_isUpdateSuspended;

    #region Constructors

    protected unsafe PlaybackControl()
    {

    }

    /// <summary>
    /// A null device throws. The finally block then disposes the half-built instance, because
    /// succeeded is still false.
    /// </summary>
    public unsafe PlaybackControl(IRoutedHardwareDevice device, IntPtr hwnd, bool exclusive) : this()
    {
      var succeeded = false;

      try
      {
        // use device as provided
        m_audioApi = exclusive ? CPixAudioAPI.WASAPI_Exclusive : CPixAudioAPI.WASAPI_Shared;
        m_device = device;

        // particularly this interface
        if (m_device == null)
        {
          throw new Exception("PlaybackControl:: Cannot get required device implementations");
        }

        m_hardware = m_device.Hardware;

        m_hwnd = hwnd;

        succeeded = true;
      }
      finally
      {
        if (!succeeded)
        {
          Dispose();
        }
      }
    }

    public unsafe PlaybackControl(IHardware hardware, IntPtr hwnd) : this(hardware, hwnd, false)
    {
    }

    public unsafe PlaybackControl(IHardware hardware, IntPtr hwnd, bool exclusive) : this()
    {
      var succeeded = false;

      try
      {
        var audioApi = exclusive ? CPixAudioAPI.WASAPI_Exclusive : CPixAudioAPI.WASAPI_Shared;
        m_audioApi = audioApi;

        m_hardware = hardware;

        // With null hardware, m_device stays null and the check below throws.
        if (hardware != null)
        {
          // try advanced interface first
          m_device = hardware.Device as IRoutedHardwareDevice;

          // Falls back to GetInterface when the device object does not implement the interface
          // directly.
          if (m_device == null)
          {
            m_device = hardware.Device.GetInterface<IRoutedHardwareDevice>();
          }
        }

        // quit on error
        if (m_device == null)
        {
          throw new Exception("PlaybackControl:: Cannot get required device implementations");
        }

        m_hwnd = hwnd;

        succeeded = true;
      }
      finally
      {
        if (!succeeded)
        {
          Dispose();
        }
      }
    }

    /// <summary>
    /// Deactivate runs first. Then the wave and CD players are disposed and their fields nulled,
    /// and native resources are released last.
    /// </summary>
    private void ReleasePlayers()
    {
      Deactivate();

      if (m_wavePlayer != null)
      {
        var meh = m_wavePlayer;
        meh?.Dispose();

        m_wavePlayer = null;
      }

      if (m_cdPlayer != null)
      {
        var meh = m_cdPlayer;
        meh?.Dispose();

        m_cdPlayer = null;
      }

      ReleaseNativeResources();
    }

    #endregion


    #region Public Properties

    public virtual IRoutedHardwareDevice Device => m_device;

    /// <summary>
    /// The pointer is checked before it is dereferenced, so a missing device list reads as
    /// disconnected.
    /// </summary>
    public unsafe bool IsDeviceConnected => m_pixAudioDevices != null && m_pixAudioDevices->Device.IsConnected;

    public unsafe bool IsAudioActive => m_pixAudio != null;

    public virtual IList<OutputType> Outputs => Device.Outputs;

    public virtual SignalType SignalType
    {
      get => m_signalType;

      set
      {
        if (m_signalType != value)
        {
          // Leaving SignalType.None also flags Output. For example, None to WhiteNoise gives
          // Signal|Output = 8|16 = 24; any other change flags Signal alone.
          var sChanges = ChangeFlags.Signal;

          if (m_signalType == SignalType.None)
          {
            sChanges |= ChangeFlags.Output;
          }

          m_signalType = value;

          m_changeFlags |= (int)sChanges;

          Update();
        }
      }
    }

    public virtual Earside EnableOutput
    {
      get => m_enabledOutput;

      set
      {
        if (m_enabledOutput != value)
        {
          m_enabledOutput = value;

          m_changeFlags |= (int)ChangeFlags.OutputGain;

          Update();
        }
      }
    }

    public virtual double Level
    {
      get => m_level;

      set
      {
        // Exact comparison, so assigning the current value adds no flag and skips Update.
        if (m_level != value)
        {
          m_level = value;

          m_changeFlags |= (int)ChangeFlags.Level;

          Update();
        }
      }
    }

    public virtual OutputType OutputType
    {
      get => m_outputType;

      set
      {
        if (m_outputType != value)
        {
          m_outputType = value;

          m_outputTypes = new List<OutputType> { m_outputType };

          m_changeFlags |= (int)ChangeFlags.Output;

          Update();
        }
      }
    }

    public virtual double MaxLevel => m_maxLevel;

    public virtual bool IsActive => m_isActive;

    public virtual bool IsPlaying
    {
      get => m_isPlaying;

      set
      {
        if (m_isPlaying != value)
        {
          m_isPlaying = value;

          // Starting or stopping playback marks both the signal and the output gain as changed.
          m_changeFlags |= (int)(ChangeFlags.Signal | ChangeFlags.OutputGain);

          Update();
        }
      }
    }

    public virtual int Frequency
    {
      get => m_frequency;

      set
      {
        if (value != m_frequency)
        {
          m_frequency = value;

          m_changeFlags |= (int)ChangeFlags.Frequency;

          Update();
        }
      }
    }

    public virtual IMediaPlayer WavePlayer => m_wavePlayer;

    public IMediaPlayer CdPlayer => m_cdPlayer;

    public virtual ICustomSignalManager CustomSignalManager
    {
      get => m_customSignalManager;

      set => m_customSignalManager = value;
    }

    public virtual double LevelLatency => Device.LevelLatency;

    #endregion


    #region Public methods

    public virtual void SetOutputEqualization(IEqualization equalization, Earside earside)
    {
      SetOutputEqualization(0, equalization, earside);
    }

    // suspends update to allow player state changing operations
    public virtual void SuspendUpdate(Action action)
    {
      // A null action returns without touching the counter.
      if (action == null)
      {
        return;
      }

      // The finally block resumes with doUpdate true even if action throws. When calls nest, only
      // the resume that brings the counter to zero runs Update.
      SuspendUpdate();

      try
      {
        action();
      }
      finally
      {
        ResumeUpdate(true);
      }
    }

    public virtual void SuspendUpdate()
    {
      m_isUpdateSuspended += 1;
    }

    public virtual void ResumeUpdate(bool doUpdate)
    {
      // Example: two SuspendUpdate calls leave the counter at 2. The first ResumeUpdate(true)
      // drops it to 1 and does nothing more, and the second drops it to 0 and calls Update.
      // Passing false at that point ends the suspension without an Update.
      m_isUpdateSuspended -= 1;

      if (m_isUpdateSuspended < 0)
      {
        throw new Exception("Resume called more times than suspend");
      }

      // do update if required
      if (m_isUpdateSuspended == 0 && doUpdate)
      {
        Update();
      }
    }

    // indicates if update is accepted
    public bool IsUpdateSuspended => m_isUpdateSuspended > 0 ? true : false;

    public virtual double GetInputGain(int channel)
    {
      // itt csak az adott csatornát kérdezem le
      if (channel < 0 || channel >= (int)Earside.Both)
      {
        // A negative channel, or one at or above the value of Earside.Both, reads the Left entry
        // instead of failing.
        channel = ((int)Earside.Left); // default to left
      }

      return m_inputGains[channel];
    }

    public virtual void SetOutputGain(Earside earside, double gain)
    {
      // Zero is accepted, and a positive value throws before any state changes.
      if (gain > 0)
      {
        throw new ArgumentException($"Output gain can only be negative, {gain} provided.");
      }

      // Each side is compared on its own. For example, earside Left with gain -6 while both
      // entries are 0 writes only index 0. Update runs once, and only if at least one side
      // changed.
      var changed = false;

      // compare and update only what we need, possibly individually for each channel
      if (earside.Includes(Earside.Left) && m_outputGain[0] != gain)
      {
        m_outputGain[0] = gain;
        changed = true;
      }

      if (earside.Includes(Earside.Right) && m_outputGain[1] != gain)
      {
        m_outputGain[1] = gain;
        changed = true;
      }

      if (changed)
      {
        m_changeFlags |= (int)ChangeFlags.OutputGain;

        Update();
      }
    }

    public unsafe CPixAudioMixer* GetAudioMixer()
    {
      return m_audioMixer;
    }

    public unsafe CPixMixerLine* GetOutputMixerLine()
    {
      return m_outputMixerLine;
    }

    public unsafe CPixAudioMux* GetOutputMux()
    {
      return m_muxProducer;
    }

    public unsafe CPixGainFilter* GetOutputGainFilter()
    {
      return m_inputGainFilter;
    }

    #endregion


    #region protected methods

    protected void Update(ChangeFlags flags)
    {
      m_changeFlags |= (int)flags;

      Update();
    }

    protected unsafe void UpdateInputGain(int channel)
    {
      if (m_inputGainFilter != null)
      {
        // this manipulates the input gain of any (internal) channel
        if (channel >= 0 && channel < (int)Earside.Both)
        {
          m_inputGainFilter->Base.SetDecibels(m_inputGains[channel], channel);
        }
        else
        {
          // An out-of-range channel reapplies the stored gain of every channel from Left up to,
          // but not including, Both.
          for (var ch = (int)Earside.Left; ch < (int)Earside.Both; ++ch)
          {
            m_inputGainFilter->Base.SetDecibels(m_inputGains[ch], ch);
          }
        }

        // Keeps this instance reachable until after the native calls made through its pointer
        // field.
        System.GC.KeepAlive(this);
      }
    }

    protected void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a change of the Producer property triggers work; other property names are ignored.
      if (e.PropertyName == "Producer")
      {
        UpdateProducer();
      }
    }

    protected virtual unsafe CPixContext* GetContext()
    {
      return CPixAudio.getContext();
    }

    protected unsafe CPixAudioProducer* CreateProducer(SignalType signal)
    {
      return CreateProducer(signal, -1);
    }

    protected virtual void Dispose(bool disposing)
    {
      // With disposing true, ReleasePlayers runs, and it ends with ReleaseNativeResources.
      // Otherwise only native resources are released and the managed players are left alone.
      if (disposing)
      {
        ReleasePlayers();
      }
      else
      {
        ReleaseNativeResources();
      }
    }

    #endregion


    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
