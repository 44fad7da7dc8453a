/*
 * Declares the aux device and its playback control, which feeds two sources through a mux with
 * adjustable input gain and balance. Activate selects the audio devices, opens the hardware and
 * activates the base control. If a noise producer then exists, it applies the stored level, gain
 * and balance and starts playback. Gain and balance live in Settings and reach the native filters
 * through UpdateInputGain and UpdateBalance. EnumerateDevices lists streaming devices not already
 * claimed by selected hardware.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;
using Common.Interfaces.Hardware.AuxControl;
using Common.Interfaces.OutputRouter;
using Common.Interfaces.Settings;

using Cores.CoreEx;

using Hardware.WinHardware;


namespace Modules.VROA.AUXControl
  {
  /// <summary>
  /// Vroa auxiliary input device.
  /// </summary>
  public partial class VROAAuxDevice : BaseWinDevice
    {
    public override
    bool Open(bool quickOpen)
    {
      return base.Open(quickOpen);
    } // Open

    public override T GetInterface<T>()
    {
      return default(T);
    } // GetInterface

    public override uint PlaybackLatency
    {
      get { uint __ret = m_auxControl.PlaybackLatency; GC.KeepAlive(this); return __ret;} // PlaybackLatency
    }

    public override bool IsConnected
    {
      get { bool __ret = m_auxControl.IsDeviceConnected; GC.KeepAlive(this); return __ret;}
    }
    } // class VROAAuxDevice


  //--------------------------------------------------
  // aux control

  /// <summary>
  /// Vroa auxiliary playback control.
  /// </summary>
  public partial class VROAAuxControl : PlaybackControl, IPlaybackControl
    {
    void DisposeManaged()
    {
      // Explicit disposal takes the same unmanaged release as the finalizer path; Dispose then
      // disposes the base class.
      ReleaseUnmanaged();
    } // DisposeManaged

    public VROAAuxControlSettings Settings { get { return m_settings; } set { m_settings = value; } }

    #region IPlaybackControl Members

    public
    override
    unsafe void Activate()
    {
      if(!IsActive)
        {
        // For a simulated device no hardware is opened and base.Activate is not called.
        if(Device.IsSimulated)
          {
          GC.KeepAlive(this);
          }
        else
          {
          try
            {
            // Devices are selected and the hardware opened before base.Activate; the mixer and
            // noise-producer checks that follow run only after it.
            SelectAudioDevices(m_pixAudioDevices);
            m_hardware.Device.Open(false);
            base.Activate();
            if(m_vraInputMixer != null)
              CPix.SetVolumeMax(m_vraInputMixer, true);
            if(IsAudioActive)
              {
              // The stored level, gain and balance are pushed only when a noise producer exists,
              // since IsAudioActive tests exactly that.
              Level = Settings.Level;
              UpdateInputGain();
              UpdateBalance();
              IsPlaying = true;
              }
            }
          catch(System.Exception)
            {
            // Any exception is swallowed here and Deactivate undoes a partial activation, so
            // Activate never throws to its caller.
            Deactivate();
            }
          }
        }
    } // Activate

    #endregion


    #region IReactivatable Members

    public
    void Reactivate()
    {
      // An active control is torn down first; an inactive one is simply activated.
      if(IsActive)
        Deactivate();
      Activate();
    } // Reactivate

    #endregion


    //============================================
    // PlaybackControl

    #region PlaybackControl Members

    public static IList<IStreamingDeviceInfo> EnumerateDevices(bool isCapture)
    {
      // The enumerated list is filtered in place with RemoveAt, and that same list is returned.
      IList<IStreamingDeviceInfo> deviceInfos = StreamingDeviceInformation.Enumerate(isCapture);
      IHardwareManager mgr = SuiteTools.SuiteProps.Resolve<IHardwareManager>();
      // With no hardware manager or no selection, the list comes back unfiltered.
      IList<IHardware> selectedDevices = (mgr != null) ? mgr.SelectedDevices : null;
      if(selectedDevices != null)
        {
        for(int i = 0; i < selectedDevices.Count; ++i)
          {
          for(int k = 0; k < deviceInfos.Count; ++k)
            {
            // Hardware with a single id removes only the first matching entry, then stops scanning
            // for that hardware.
            if(selectedDevices[i].HardwareIds == null)
              {
              string id = selectedDevices[i].HardwareId;
              if(StreamingDeviceInformation.Match(deviceInfos[k].HardwareId, id))
                {
                deviceInfos.RemoveAt(k);
                break;
                }
              }
            else
              {
              // Hardware with several ids removes every entry matching any of them.
              string[] ids = selectedDevices[i].HardwareIds;
              bool matched = false;
              for(int n = 0; n < ids.Length; ++n)
                {
                if(StreamingDeviceInformation.Match(deviceInfos[k].HardwareId, ids[n]))
                  {
                  matched = true;
                  break;
                  }
                }
              if(matched)
                {
                deviceInfos.RemoveAt(k);
                // Stepping back re-checks the entry that shifted into this slot: for [A, B, C]
                // with A and B matching, A is removed at k 0, k returns to 0, and B is removed
                // there next.
                --k;
                }
              }
            }
          }
        }
      return deviceInfos;
    } // EnumerateDevices

    public IStreamingDeviceInfo OutputDeviceInfo
    {
      get { return m_outputDeviceInfo; }
    } // OutputDeviceInfo

    public IStreamingDeviceInfo InputDeviceInfo
    {
      get { return m_inputDeviceInfo; }
    } // InputDeviceInfo

    public Tuple<double, double> OutputLevelRange { get { return m_vraOutputRange; } }
    public Tuple<double, double> InputGainRange { get { return m_vraInputRange; } }

    public double InputGain
    {
      // Reads the stored setting, not the native filter, so it works while inactive.
      get { double __ret = Settings.InputGain; GC.KeepAlive(this); return __ret;}
      set
      {
      Settings.InputGain = value;
      // The value is stored first so UpdateInputGain applies the new setting.
      UpdateInputGain();
      }
    } // InputGain

    public double NoiseToMicBalance
    {
      get { double __ret = Settings.Balance; GC.KeepAlive(this); return __ret;}
      set
      {
      Settings.Balance = value;
      UpdateBalance();
      }
    } // NoiseToMicBalance

    public IVuMeter InputVuMeter { get { return m_auxInputVuMeter; } }

    public
    unsafe bool IsAudioActive
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return (m_vraNoiseProducer != null); }
    } // IsAudioActive


    public
    unsafe bool IsInputActive
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return (m_vraInputProducer != null); }
    } // IsInputActive


    public
    unsafe bool IsInputEnabled
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { bool __ret = Settings.IsInputEnabled; GC.KeepAlive(this); return __ret;}

      [param: MarshalAs(UnmanagedType.U1)]
      set
      {
      // The gain filter is muted when the input is disabled; the setting is stored so the getter
      // and reactivation read it from Settings.IsInputEnabled.
      Settings.IsInputEnabled = value;
      // Enabled and muted are opposites; with no gain filter yet, only the setting changes.
      if(m_vraInputGainFilter != null)
        CPix.SetGainMute(m_vraInputGainFilter, !value, 2);
        GC.KeepAlive(this);
      }
    } // IsInputEnabled


    public
    unsafe bool IsNoiseEnabled
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return m_isNoiseEnabled; }

      [param: MarshalAs(UnmanagedType.U1)]
      set
      {
      // Unlike the input flag, this one is kept in a field, not Settings, and the filter is
      // touched only when the value changes.
      if(m_isNoiseEnabled != value)
        {
        m_isNoiseEnabled = value;
        if(m_vraNoiseGainFilter != null)
          CPix.SetGainMute(m_vraNoiseGainFilter, !value, 2);
          GC.KeepAlive(this);
        }
      }
    } // IsNoiseEnabled

    protected
    override
    void CreateAudioMixer()
    {
      // Mixer monitoring is switched off before the base class creates the mixer.
      m_isMixerMonitorEnabled = false;
      base.CreateAudioMixer();
    } // CreateAudioMixer

    protected
    override
    void ActivateAudioMixer([MarshalAs(UnmanagedType.U1)] bool setMaxVolume)
    {             
      // The caller's setMaxVolume is ignored and false is always passed on; Activate maximises the
      // input mixer's volume separately.
      base.ActivateAudioMixer(false);
    } // ActivateAudioMixer

    unsafe private void UpdateBalance()
    {
      // Balance is scaled by 100: a Balance of 30 gives source 0 a volume of 0.3 on both channels,
      // and source 1, if present, gets 0.7.
      double d = Settings.Balance/100d;
    
      CPix.SetSourceVolume(m_vraMux, 0, d, d);
      // A mux with only one input sets just source 0.
      if(CPix.GetInputCount(m_vraMux) > 1)
        {
        double e = 1d - d;
        CPix.SetSourceVolume(m_vraMux, 1, e, e);
        }
      GC.KeepAlive(this);
    } // UpdateBalance

    #endregion

    [HandleProcessCorruptedStateExceptions]
    protected
    override
    void Dispose([MarshalAs(UnmanagedType.U1)] bool explicitDisposing)
    {
      // In both branches the finally block ensures the base class is disposed even if releasing
      // the native resources throws.
      if(explicitDisposing)
        try
          {
          DisposeManaged();
          }
        finally
          {
          base.Dispose(true);
          }
      else
        try
          {
          // On the finalizer path only the unmanaged release runs.
          ReleaseUnmanaged();
          }
        finally
          {
          base.Dispose(false);
          }
    } // Dispose
    } // VROAAuxControl
  } // namespace Modules.VROA.AUXControl
