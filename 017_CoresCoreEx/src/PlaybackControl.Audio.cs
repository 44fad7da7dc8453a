using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Tools.Players;

namespace Cores.CoreEx
{
  /// <summary>
  /// Rest of PlaybackControl: the audio graph on the sound device of the hardware. The signal
  /// producer feeds the main input of the mux; the mux feeds the filtered producer (input gain,
  /// compressor, output equalizers) that the device plays. Level and routing go to the hardware.
  /// </summary>
  public partial class PlaybackControl
  {
    private bool m_ownsSignalProducer;
    private readonly IEqualization[][] m_outEqualizations = { new IEqualization[2], new IEqualization[2] };
    /// <summary>
    /// Threshold, ratio, gain, attack and release time; null while compression is off.
    /// </summary>
    private double[] m_compressor;

    #region Activation

    /// <summary>
    /// Opens the device if it is closed (as the audiometer does), creates the players and, when
    /// the sound device of the hardware is there, the audio graph; every stored setting is then
    /// applied. Without the device the control is active but IsAudioActive stays false.
    /// </summary>
    public virtual unsafe void Activate()
    {
      if (m_isActive)
      {
        return;
      }

      if (!m_device.IsOpen)
      {
        m_device.Open(false);
      }

      if (m_wavePlayer == null)
      {
        m_wavePlayer = new WavePlayer();
        m_wavePlayer.PropertyChanged += OnPlayerPropertyChanged;
      }

      if (m_cdPlayer == null)
      {
        m_cdPlayer = new CDPlayer();
        m_cdPlayer.PropertyChanged += OnPlayerPropertyChanged;
      }

      var context = GetContext();

      if (m_pixAudioDevices == null)
      {
        m_pixAudioDevices = CPixAudioDevices.Create(context, false);
      }

      if (m_pixAudioDevices->Select(m_hardware?.HardwareId) && IsDeviceConnected)
      {
        m_pixAudio = CPixAudio.Create(context, &m_pixAudioDevices->Device, m_audioApi, m_hwnd);

        CreateAudioMixer();

        m_muxProducer = CPixAudioMux.Create(context, 3);
        m_inputGainFilter = CPixGainFilter.Create(context);
        m_compressorFilter = CPixCompressorFilter.Create(context);
        m_outEqualizerFilters = new[] { CPixEqualizer.Create(context), CPixEqualizer.Create(context) };
        m_outEqData = new[] { new CPixEqualizer.CEqData*[2], new CPixEqualizer.CEqData*[2] };

        m_filteredInputProducer = CPixFilteredProducer.Create(context);
        CAudCoreCalls.SetProducer(m_filteredInputProducer, (CPixAudioProducer*)m_muxProducer);
        CAudCoreCalls.AddFilter(m_filteredInputProducer, (CPixAudioFilter*)m_inputGainFilter, false);
        CAudCoreCalls.AddFilter(m_filteredInputProducer, (CPixAudioFilter*)m_compressorFilter, false);
        CAudCoreCalls.AddFilter(m_filteredInputProducer, (CPixAudioFilter*)m_outEqualizerFilters[0], false);
        CAudCoreCalls.AddFilter(m_filteredInputProducer, (CPixAudioFilter*)m_outEqualizerFilters[1], false);

        m_pixAudio->SetProducer((CPixAudioProducer*)m_filteredInputProducer);
        ActivateAudioMixer(true);
        UpdateCompressor();
        m_pixAudio->Start();
      }

      m_isActive = true;

      Update(ChangeFlags.All);
    }

    public virtual unsafe void Deactivate()
    {
      if (!m_isActive)
      {
        return;
      }

      m_wavePlayer?.Stop();
      m_cdPlayer?.Stop();

      if (m_pixAudio != null)
      {
        m_pixAudio->Stop();
      }

      if (m_outputTypes != null)
      {
        m_device.MuteOutputs(m_outputTypes, true, false);
        m_device.Apply();
      }

      ReleaseNativeResources();

      m_isActive = false;
    }

    protected virtual unsafe void CreateAudioMixer()
    {
      m_audioMixer = CPixAudioMixer.Create(m_pixAudio, m_isMixerMonitorEnabled);
      m_outputMixerLine = m_audioMixer->GetOutputLine();
    }

    protected virtual unsafe void ActivateAudioMixer(bool setMaxVolume)
    {
      m_audioMixer->Activate(setMaxVolume);
    }

    /// <summary>
    /// Frees the audio graph; the producers of the players belong to the players.
    /// </summary>
    protected virtual unsafe void ReleaseNativeResources()
    {
      if (m_pixAudio != null)
      {
        m_pixAudio->Stop();
        CAudCoreCalls.Delete(m_pixAudio);
        m_pixAudio = null;
      }

      ReleaseSignalProducer();

      CAudCoreCalls.Delete(m_filteredInputProducer);
      m_filteredInputProducer = null;
      CAudCoreCalls.Delete(m_muxProducer);
      m_muxProducer = null;
      CAudCoreCalls.Delete(m_inputGainFilter);
      m_inputGainFilter = null;
      CAudCoreCalls.Delete(m_compressorFilter);
      m_compressorFilter = null;

      if (m_outEqualizerFilters != null)
      {
        for (var index = 0; index < m_outEqualizerFilters.Length; ++index)
        {
          CAudCoreCalls.Delete(m_outEqualizerFilters[index]);
          for (var ch = 0; ch < m_outEqData[index].Length; ++ch)
          {
            CAudCoreCalls.DestroyEqData(m_outEqData[index][ch]);
          }
        }

        m_outEqualizerFilters = null;
        m_outEqData = null;
      }

      m_outputMixerLine = null;
      CAudCoreCalls.Delete(m_audioMixer);
      m_audioMixer = null;

      CAudCoreCalls.Delete(m_pixAudioDevices);
      m_pixAudioDevices = null;

      System.GC.KeepAlive(this);
    }

    #endregion

    #region Settings

    public virtual void SetInputGain(double gain, int channel)
    {
      if (channel >= 0 && channel < (int)Earside.Both)
      {
        m_inputGains[channel] = gain;
      }
      else
      {
        m_inputGains[0] = gain;
        m_inputGains[1] = gain;
      }

      m_changeFlags |= (int)ChangeFlags.InputGain;

      Update();
    }

    /// <summary>
    /// Index 0 and 1 are two equalizations that add up on each ear; a null one is flat.
    /// </summary>
    public virtual void SetOutputEqualization(int index, IEqualization equalization, Earside earside)
    {
      if (earside.Includes(Earside.Left))
      {
        m_outEqualizations[index][0] = equalization;
      }

      if (earside.Includes(Earside.Right))
      {
        m_outEqualizations[index][1] = equalization;
      }

      m_changeFlags |= (int)(index == 0 ? ChangeFlags.OutputEqualization1 : ChangeFlags.OutputEqualization2);

      Update();
    }

    /// <summary>
    /// A null threshold switches compression off; missing values default to attack 10, release
    /// 100 and ratio 0.025.
    /// </summary>
    public virtual void SetCompressor(double? threshold, double? ratio, double? gain, double? attackTime, double? releaseTime)
    {
      m_compressor = threshold == null ? null : new[] { threshold.Value, ratio ?? 0.025, gain ?? 0.0, attackTime ?? 10.0, releaseTime ?? 100.0 };

      UpdateCompressor();
    }

    public virtual unsafe double PlaybackLatency => m_pixAudio != null ? m_pixAudio->GetLatency() : 0.0;

    #endregion

    #region Update

    /// <summary>
    /// Applies the changes collected in m_changeFlags. While updates are suspended or the control
    /// is not active they stay pending.
    /// </summary>
    protected virtual unsafe void Update()
    {
      if (m_isUpdateSuspended > 0 || !m_isActive)
      {
        return;
      }

      var changes = (ChangeFlags)m_changeFlags;
      m_changeFlags = 0;

      if (m_outputTypes == null)
      {
        m_outputTypes = new List<OutputType> { m_outputType };
      }

      if ((changes & ChangeFlags.Output) != 0)
      {
        if (m_oldOutputType != m_outputType)
        {
          m_device.MuteOutputs(new List<OutputType> { m_oldOutputType }, true, false);
          m_oldOutputType = m_outputType;
        }

        m_device.MuteOutputs(m_outputTypes, false, false);
      }

      if ((changes & ChangeFlags.ChangesMinMax) != 0)
      {
        var maxLevel = double.MaxValue;
        foreach (var outputType in m_outputTypes)
        {
          maxLevel = Math.Min(maxLevel, m_device.GetMaxLevel(outputType, m_signalType, m_frequency));
        }

        m_maxLevel = maxLevel;
      }

      if ((changes & (ChangeFlags.Level | ChangeFlags.Output | ChangeFlags.ChangesMinMax)) != 0)
      {
        foreach (var outputType in m_outputTypes)
        {
          m_device.SetLevel(outputType, Math.Min(m_level, m_maxLevel));
        }
      }

      if ((changes & (ChangeFlags.Signal | ChangeFlags.Frequency)) != 0)
      {
        UpdateProducer();
      }

      if (m_pixAudio != null)
      {
        if ((changes & (ChangeFlags.OutputGain | ChangeFlags.Signal)) != 0)
        {
          for (var ch = 0; ch < 2; ++ch)
          {
            var enabled = m_isPlaying && m_enabledOutput.Includes(ch == 0 ? Earside.Left : Earside.Right);
            m_outputMixerLine->SetVolume(ch, m_outputGain[ch], !enabled);
          }
        }

        if ((changes & ChangeFlags.InputGain) != 0)
        {
          UpdateInputGain(-1);
        }

        for (var index = 0; index < 2; ++index)
        {
          if ((changes & (index == 0 ? ChangeFlags.OutputEqualization1 : ChangeFlags.OutputEqualization2)) != 0)
          {
            UpdateOutputEqualization(index);
          }
        }
      }

      m_device.Apply();

      System.GC.KeepAlive(this);
    }

    /// <summary>
    /// Puts the producer of the current signal on the main input of the mux; nothing while not
    /// playing.
    /// </summary>
    protected unsafe void UpdateProducer()
    {
      if (m_muxProducer == null)
      {
        return;
      }

      m_muxProducer->SetInput((int)MuxId.MUX_ID_MAIN, null);
      ReleaseSignalProducer();

      if (m_isPlaying)
      {
        m_signalProducer = CreateProducer(m_signalType, m_frequency);
        m_muxProducer->SetInput((int)MuxId.MUX_ID_MAIN, m_signalProducer);
      }

      System.GC.KeepAlive(this);
    }

    /// <summary>
    /// Files and CDs come from the players; tones and noises from a sound producer of the
    /// engine. A negative frequency takes the current one. Signals without a source give null.
    /// </summary>
    protected unsafe CPixAudioProducer* CreateProducer(SignalType signal, int frequency)
    {
      switch (signal)
      {
        case SignalType.Wave:
          return m_wavePlayer.Producer;
        case SignalType.Cd:
          return m_cdPlayer.Producer;
      }

      if (!TryGetSoundType(signal, out var soundType))
        return null;

      var producer = CPixSoundProducer.Create(GetContext(), soundType);
      producer->SetFrequency(frequency < 0 ? m_frequency : frequency);
      m_ownsSignalProducer = true;

      return (CPixAudioProducer*)producer;
    }

    /// <summary>
    /// The engine's sound type for a tone or noise signal; false for a signal that has none. The
    /// tone sweep and the microphone calibration tone (with or without correction) are tones; the
    /// RECD's noise warble is white noise; REUR's pulse pink and its dynamic signal speech noise, as
    /// are the ANSI and Byrne noises.
    /// </summary>
    public static bool TryGetSoundType(SignalType signal, out CPixAudioProducer.SoundType soundType)
    {
      switch (signal)
      {
        case SignalType.Tone:
        case SignalType.ToneSweep:
        case SignalType.Test:
        case SignalType.NoCorrection:
          soundType = CPixAudioProducer.SoundType.eSoundTone;
          break;
        case SignalType.Warble:
          soundType = CPixAudioProducer.SoundType.eSoundWarble;
          break;
        case SignalType.NarrowBand:
        case SignalType.NarrowbandMasking:
          soundType = CPixAudioProducer.SoundType.eSoundNarrowBand;
          break;
        case SignalType.WhiteNoise:
        case SignalType.BbnWhite:
        case SignalType.PrnWhite:
        case SignalType.NoiseWarble:
          soundType = CPixAudioProducer.SoundType.eSoundWhiteNoise;
          break;
        case SignalType.PinkNoise:
        case SignalType.BbnPink:
        case SignalType.PrnPink:
        case SignalType.Pulse:
          soundType = CPixAudioProducer.SoundType.eSoundPinkNoise;
          break;
        case SignalType.SpeechNoise:
        case SignalType.Dynamic:
        case SignalType.BbnAnsi:
        case SignalType.BbnByrne:
        case SignalType.PrnAnsi:
        case SignalType.PrnByrne:
          soundType = CPixAudioProducer.SoundType.eSoundSpeechNoise;
          break;
        default:
          soundType = default;
          return false;
      }

      return true;
    }

    private unsafe void ReleaseSignalProducer()
    {
      if (m_ownsSignalProducer)
      {
        CAudCoreCalls.Delete(m_signalProducer);
        m_ownsSignalProducer = false;
      }

      m_signalProducer = null;
    }

    private unsafe void UpdateCompressor()
    {
      if (m_compressorFilter == null)
      {
        return;
      }

      if (m_compressor == null)
      {
        m_compressorFilter->Base.Enabled = false;
      }
      else
      {
        m_compressorFilter->SetParameters(m_compressor[0], m_compressor[1], m_compressor[2], m_compressor[3], m_compressor[4]);
        m_compressorFilter->Base.Enabled = true;
      }

      System.GC.KeepAlive(this);
    }

    private unsafe void UpdateOutputEqualization(int index)
    {
      for (var ch = 0; ch < 2; ++ch)
      {
        var oldData = m_outEqData[index][ch];
        m_outEqData[index][ch] = CreateEqData(m_outEqualizations[index][ch]);
        m_outEqualizerFilters[index]->SetEqData(ch, m_outEqData[index][ch]);
        CAudCoreCalls.DestroyEqData(oldData);
      }
    }

    /// <summary>
    /// Native copy of an equalization: its points and its input and output gains; null for none.
    /// </summary>
    private static unsafe CPixEqualizer.CEqData* CreateEqData(IEqualization equalization)
    {
      var points = equalization?.EqualizationPoints;
      if (points == null)
      {
        return null;
      }

      var frequencies = new double[points.Length];
      var gains = new double[points.Length];
      for (var i = 0; i < points.Length; ++i)
      {
        frequencies[i] = points[i].Frequency;
        gains[i] = points[i].Gain;
      }

      fixed (double* f = frequencies, g = gains)
      {
        return CPixEqualizer.CEqData.Create(points.Length, f, g, equalization.InputGain, equalization.OutputGain);
      }
    }

    #endregion
  }
}
