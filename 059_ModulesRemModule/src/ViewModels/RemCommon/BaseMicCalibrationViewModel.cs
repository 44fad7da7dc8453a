/*
 * Drives a microphone calibration dialog for one or two ear sides. On activation it snapshots each
 * ready side's reference and probe data, hooks the per-side rms events and starts the core with a
 * 1 kHz test signal. Each rms callback updates the side's display and, during auto calibration,
 * feeds a per-microphone average; a full average yields a correction, computed against the target
 * level or against the opposite microphone, which goes into the side's data view model. OK saves
 * changed sides, while any other closing button restores the snapshots.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Cores.Core.RemHit;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Microsoft.Win32;

using Common.Icons;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Cores.Core.RemHit;

namespace Modules.RemModule.ViewModels.RemCommon
{
  public abstract class BaseMicCalibrationViewModel : BaseDialogViewModel
  {
    /// <summary>
    /// Settling time in seconds; OnNewRmsAvailable multiplies it by the core's sample rate to get
    /// the number of early callbacks to skip.
    /// </summary>
    protected const double c_SettlingSeconds = 0.5;
    protected const double c_AverageSeconds = 2.0;
    /// <summary>
    /// Core output level used while the opposite-microphone method auto calibrates, with the level
    /// regulator passive and the test signal muted.
    /// </summary>
    protected const double c_AutoLevel = 85.0;
    
    protected readonly IRemHitCore m_remCore;
    protected readonly IRemHitCalibration m_calibration;

    /// <summary>
    /// Per-side rms sources taken from the core in the constructor. Activate subscribes
    /// OnNewRmsAvailable on them and Deactivate unsubscribes it.
    /// </summary>
    private readonly IRmsMeasurement[] m_rmsMeasurement = new IRmsMeasurement[2];
    private int m_autoAverageNumber;

    // Observable:
    private double m_toneLevel = 70.0;
    /// <summary>
    /// One data view model per side, indexed by Earside cast to int. Besides the displayed rms and
    /// correction values, it holds per-microphone averaging state (counter, sum, auto flag), which
    /// this class writes directly.
    /// </summary>
    protected readonly MicCalibrationDataViewModel[] m_calDataVm = new MicCalibrationDataViewModel[2];
    /// <summary>
    /// Restore point for Rollback. It is filled in Activate for ready sides and refreshed after
    /// each successful Save. Values are clones, so later edits to the live calibration leave them
    /// untouched; an entry is null when GetData returned null.
    /// </summary>
    protected Dictionary<(Earside earside, RemHitCalibrationType type), RemHitMicrophoneData> m_savedCal = new();
    /// <summary>
    /// Baseline that Accept compares against to decide whether a side changed. It is seeded from
    /// m_savedCal in Activate and refreshed by SavePrevValues.
    /// </summary>
    protected Dictionary<(Earside earside, RemHitCalibrationType type), RemHitMicrophoneData> m_prevCal = new();
    private bool m_isTonePlaying;
    private bool m_isAutoCalibrating;
    protected RemHitMics m_activeMicrophones = RemHitMics.All;
    private bool m_useOppositeMicrophone;

    // Bindable properties:
    public abstract double TargetLevel { get; set; }
    public abstract List<RemHitMics> AvailableMicrophones { get; }

    /// <summary>
    /// Builds a data view model for each probe and takes its rms source; a side starts enabled only
    /// if the core reports it ready. The OK and Cancel buttons and the close check all refuse while
    /// IsProcessing is true.
    /// </summary>
    public BaseMicCalibrationViewModel(IRemHitCore remCore, IRemHitCalibration calibration)
    {
      m_remCore = remCore;
      m_calibration = calibration;

      for (int i = 0; i < ProbeNumber; ++i)
      {
        m_calDataVm[i] = new MicCalibrationDataViewModel(i.ToEarside(), calibration, this)
        {
          IsEnabled = RemHitCore.IsReady(i.ToEarside(), false, false)
        };
        m_rmsMeasurement[i] = m_remCore.RmsMeasurement[i];
      }

      // Replaces the base dialog's buttons. In Close, Import and Export do their work and keep the
      // dialog open.
      m_buttons.Clear();
      m_buttons.Add(new DialogButton(ButtonType.OK, () => { return !IsProcessing; }) { HorizontalAlignment = System.Windows.HorizontalAlignment.Right });
      m_buttons.Add(new DialogButton(ButtonType.Cancel, () => { return !IsProcessing; }) { HorizontalAlignment = System.Windows.HorizontalAlignment.Right });
      m_buttons.Add(new DialogButton(ButtonType.Import) { HorizontalAlignment = System.Windows.HorizontalAlignment.Left });
      m_buttons.Add(new DialogButton(ButtonType.Export) { HorizontalAlignment = System.Windows.HorizontalAlignment.Left });

      m_title = Resources.RemMicCorrection;
      m_icon = new CalibrationIcon();

      CanClose = (buttonType) =>
      {
        return !IsProcessing; // Avoid windows to close/re-activate during auto-calibration
      };

      // Auto calibration can start only when none is running, the core can start and nothing is
      // processing. Update re-evaluates this together with the base update.
      AutoCalibrateCommand = new ManualCommand(AutoCalibrate, () =>
      {
        return !IsAutoCalibrating && m_remCore.CanStart && !IsProcessing;
      });
    }

    protected bool IsActive { get; set; }

    /// <summary>
    /// Single-probe views bind to the left slot, index 0, the same object as
    /// LeftCalibrationDataViewModel.
    /// </summary>
    public MicCalibrationDataViewModel SingleCalibrationDataViewModel { get { return m_calDataVm[(int)Earside.Left]; } }
    public MicCalibrationDataViewModel LeftCalibrationDataViewModel { get { return m_calDataVm[(int)Earside.Left]; } }
    public MicCalibrationDataViewModel RightCalibrationDataViewModel { get { return m_calDataVm[(int)Earside.Right]; } }
    protected virtual bool IsProcessing { get; set; }

    public override void Update()
    {
      base.Update();
      AutoCalibrateCommand.Update();
    }

    /// <summary>
    /// Casts the injected core to the concrete type, which this class needs for IsReady, CanStart
    /// and the calibrator measurements.
    /// </summary>
    protected RemHitCore RemHitCore { get { return (RemHitCore)m_remCore; } }
    protected int ProbeNumber { get { return m_remCore.ProbeNumber; } }
    public IRemHitCalibration Calibration { get { return m_calibration; } }

    /// <summary>
    /// Runs each time the dialog becomes active. The -= before += keeps a single subscription per
    /// rms source, even if Activate runs twice without Deactivate.
    /// </summary>
    protected override void Activate()
    {
      IsActive = true;

      for (int i = 0; i < ProbeNumber; ++i)
      {
        m_rmsMeasurement[i].NewRmsValuesAvailable -= OnNewRmsAvailable;
        m_rmsMeasurement[i].NewRmsValuesAvailable += OnNewRmsAvailable;
        if (RemHitCore.CalibratorMeasurement[i] != null)
          RemHitCore.CalibratorMeasurement[i].Mode = CalibratorMeasurement.CalibratorMode.Measure;
      }

      // The core gets a fixed 1000 Hz tone and automatic probe gain; UpdateRemCoreOutput then
      // picks the signal type, regulator mode and level.
      m_remCore.TestSignal.Frequency = 1000;
      m_remCore.ProbeGainControlMode = GainControlMode.Auto;
      m_remCore.ProbeGainHint = GainHintType.Normal;
      UpdateRemCoreOutput();

      // Restrict active Earsides in case of missing device:
      UpdateActiveMicrophones();

      for (int i = 0; i < ProbeNumber; ++i)
      {
        Earside earside = i.ToEarside();
        m_calDataVm[i].Activate();
        // Only ready sides get snapshots and a serial. A side that is not ready gets no dictionary
        // entry, so Rollback leaves its calibration alone.
        if (RemHitCore.IsReady(earside, false, false))
        { // Allow user corrections
          m_savedCal[(earside, RemHitCalibrationType.Reference)] = m_calibration.GetData(earside, RemHitCalibrationType.Reference)?.MakeClone();
          m_savedCal[(earside, RemHitCalibrationType.Probe)] = m_calibration.GetData(earside, RemHitCalibrationType.Probe)?.MakeClone();
          // Init the prev values with the saved values
          m_prevCal[(earside, RemHitCalibrationType.Reference)] = m_savedCal[(earside, RemHitCalibrationType.Reference)]?.MakeClone();
          m_prevCal[(earside, RemHitCalibrationType.Probe)] = m_savedCal[(earside, RemHitCalibrationType.Probe)]?.MakeClone();
          // The reference microphone's serial becomes the side's displayed serial; Accept writes
          // it back to the reference entry.
          SetSerial(earside, m_calibration.GetSerial(earside, RemHitCalibrationType.Reference));
          m_calDataVm[i].IsEnabled = true;
        }
        else
          m_calDataVm[i].IsEnabled = false;
      }

      // This is the number of rms values that make up one auto average, c_AverageSeconds worth of
      // the core's samples (its FFT frames, one rms callback each). At 10 samples per second it is
      // 20. Averaging compares this number against the count of callbacks.
      m_autoAverageNumber = (int)Math.Round(m_remCore.SamplesPerSecond * c_AverageSeconds);
      // This handler starts or stops the core as its CanStart changes; the matching unsubscribe is
      // in Deactivate and Close.
      m_remCore.PropertyChanged += OnRemCorePropertyChanged;
      m_remCore.Start(false, Earside.Both);
    }

    /// <summary>
    /// Chooses one of two output setups. While the opposite method auto calibrates, the test signal
    /// is muted and switched to NoCorrection, the regulator goes passive and the core level is set
    /// to c_AutoLevel. Otherwise the test signal plays at ActualToneLevel with the regulator
    /// measuring.
    /// </summary>
    private void UpdateRemCoreOutput()
    {
      if (UseOppositeMicrophone && IsAutoCalibrating)
      {
        m_remCore.TestSignal.Level = 0.0;
        m_remCore.TestSignal.SignalType = SignalType.NoCorrection;
        m_remCore.LevelRegulator.Mode = LevelRegulatorMode.Passive;
        m_remCore.Level = c_AutoLevel;
      }
      else
      {
        m_remCore.TestSignal.SignalType = SignalType.Test;
        m_remCore.LevelRegulator.Mode = LevelRegulatorMode.Measure;
        m_remCore.TestSignal.Level = ActualToneLevel;
      }
    }

    /// <summary>
    /// Undoes Activate: stops the tone and the core, detaches both handlers, switches the
    /// calibrators off, deactivates the data view models and clears the gain control mode.
    /// </summary>
    protected override void Deactivate()
    {
      IsTonePlaying = false;
      IsActive = false;
      m_remCore.PropertyChanged -= OnRemCorePropertyChanged;

      m_remCore.Stop(Earside.Both);

      for (int i = 0; i < ProbeNumber; ++i)
      {
        m_rmsMeasurement[i].NewRmsValuesAvailable -= OnNewRmsAvailable;
        if (RemHitCore.CalibratorMeasurement[i] != null)
          RemHitCore.CalibratorMeasurement[i].Mode = CalibratorMeasurement.CalibratorMode.Off;
        m_calDataVm[i].Deactivate();
      }

      m_remCore.ProbeGainControlMode = null;
    }

    /// <summary>
    /// Zeroes the counter and sum of both data slots on every side, so the next auto average starts
    /// empty.
    /// </summary>
    private void ResetAveraging()
    {
      for (int i = 0; i < ProbeNumber; ++i)
      {
        for (int type = 0; type < 2; ++type)
        {
          m_calDataVm[i].m_data[type].m_averageCounter = 0;
          m_calDataVm[i].m_data[type].m_averagedRms = 0.0;
        }
      }
    }

    /// <summary>
    /// Resets the averages, flags each active microphone on each active side, then raises
    /// IsAutoCalibrating. ProcessMicrophone or ProcessOpposite clears each flag once its average
    /// completes, and UpdateIsAutoCalibrating lowers the overall flag when no flags remain.
    /// </summary>
    private void AutoCalibrate()
    {
      ResetAveraging();

      for (int i = 0; i < ProbeNumber; ++i)
      {
        if (m_activeMicrophones.HasSideOrDefault(i))
        {
          if (m_activeMicrophones.HasReference())
            m_calDataVm[i].m_data[RemHitCalibrationType.Reference.Index()].m_isAutoCalibrating = true;
          if (m_activeMicrophones.HasProbe())
            m_calDataVm[i].m_data[RemHitCalibrationType.Probe.Index()].m_isAutoCalibrating = true;
        }
      }
      IsAutoCalibrating = true;

      if (UseOppositeMicrophone)
        UpdateRemCoreOutput();

      // The core is reset after the flags and output setup are in place. Only after that does the
      // opposite method start the tone.
      m_remCore.Reset(true);

      if (UseOppositeMicrophone)
        IsTonePlaying = true;
    }

    /// <summary>
    /// Chooses between calibrating each microphone against TargetLevel and calibrating one
    /// microphone against the other on the same side. A change also raises notification for
    /// TargetLevel so its bindings refresh.
    /// </summary>
    public bool UseOppositeMicrophone
    {
      get
      {
        return m_useOppositeMicrophone;
      }
      set
      {
        if (SetProperty(value, ref m_useOppositeMicrophone))
        {
          OnPropertyChanged(nameof(TargetLevel));
        }
      }
    }
    /// <summary>
    /// With ReferenceBoth available, a ready left reference side selects the left reference plus
    /// the probe; in any other case the selection is left as it was. Without ReferenceBoth, the
    /// reference side is used if it is ready, otherwise left if ready, otherwise right.
    /// </summary>
    protected virtual void UpdateActiveMicrophones()
    {
      if (AvailableMicrophones.Contains(RemHitMics.ReferenceBoth))
      {
        if (m_remCore.ReferenceEarside == Earside.Left && m_remCore.IsReady(Earside.Left, false, false))
          ActiveMicrophones = RemHitMics.LeftRef | RemHitMics.Probe;
      }
      else
      {
        if (m_remCore.ReferenceEarside == Earside.Left && m_remCore.IsReady(Earside.Left, false, false))
          ActiveMicrophones = RemHitMics.Left;
        else if (m_remCore.ReferenceEarside == Earside.Right && m_remCore.IsReady(Earside.Right, false, false))
          ActiveMicrophones = RemHitMics.Right;
        else
          ActiveMicrophones = m_remCore.IsReady(Earside.Left, false, false) ? RemHitMics.Left : RemHitMics.Right;
      }
    }

    /// <summary>
    /// Copies the live calibration of the requested sides into m_prevCal, so Accept treats the
    /// current values as unchanged.
    /// </summary>
    protected void SavePrevValues(Earside earside)
    {
      for (int i = 0; i < 2; ++i)
      {
        if (m_calDataVm[i] != null)
        {
          if (earside.Includes(i))
          {
            var eside = i.ToEarside();
            m_prevCal[(eside, RemHitCalibrationType.Reference)] = m_calibration.GetData(eside, RemHitCalibrationType.Reference)?.MakeClone();
            m_prevCal[(eside, RemHitCalibrationType.Probe)] = m_calibration.GetData(eside, RemHitCalibrationType.Probe)?.MakeClone();
          }
        }
      }
    }
    /// <summary>
    /// Copies the live calibration of the requested sides into m_savedCal, making them the values a
    /// later cancel restores.
    /// </summary>
    protected void SaveRollbackValues(Earside earside)
    {
      for (int i = 0; i < 2; ++i)
      {
        if (m_calDataVm[i] != null)
        {
          if (earside.Includes(i))
          {
            var eside = i.ToEarside();
            m_savedCal[(eside, RemHitCalibrationType.Reference)] = m_calibration.GetData(eside, RemHitCalibrationType.Reference)?.MakeClone();
            m_savedCal[(eside, RemHitCalibrationType.Probe)] = m_calibration.GetData(eside, RemHitCalibrationType.Probe)?.MakeClone();
          }
        }
      }
    }
    public bool SupportSerial { get { return m_calibration.SupportSerial; } }

    /// <summary>
    /// Earside.Both writes the same serial into both slots; null slots are skipped.
    /// </summary>
    protected void SetSerial(Earside earside, string serial)
    {
      if (earside.Includes(Earside.Left) && m_calDataVm[(int)Earside.Left] != null)
        m_calDataVm[(int)Earside.Left].Serial = serial;
      if (earside.Includes(Earside.Right) && m_calDataVm[(int)Earside.Right] != null)
        m_calDataVm[(int)Earside.Right].Serial = serial;
    }

    /// <summary>
    /// Only Left or Right return a serial; any other value, such as Both, returns null.
    /// </summary>
    protected string GetSerial(Earside earside)
    {
      if(earside == Earside.Left)
        return m_calDataVm[(int)Earside.Left].Serial;
      else if (earside == Earside.Right)
        return m_calDataVm[(int)Earside.Right].Serial;
      else
        return null;
    }

    public virtual double ToneLevel
    {
      get
      {
        return m_toneLevel;
      }
      set
      {
        // Changing the value pushes the derived ActualToneLevel to the test signal at once.
        if (SetProperty(value, ref m_toneLevel))
          m_remCore.TestSignal.Level = ActualToneLevel;
      }
    }

    /// <summary>
    /// Maps ToneLevel, where 100 means the signal's maximum, into the test signal's range. For
    /// example, MaxLevel 110 and ToneLevel 70 give 110 - 30 = 80.
    /// </summary>
    public double ActualToneLevel => m_remCore.TestSignal.MaxLevel - (100.0 - ToneLevel);

    /// <summary>
    /// On a change, starting switches the signal to NoCorrection and, if the regulator is passive,
    /// sets ActualToneLevel; stopping switches it back to Test. Playback follows the new value
    /// last. If the value is unchanged, nothing happens.
    /// </summary>
    public bool IsTonePlaying
    {
      get
      {
        return m_isTonePlaying;
      }
      set
      {
        if (SetProperty(value, ref m_isTonePlaying))
        {
          m_remCore.TestSignal.SignalType = m_isTonePlaying ? SignalType.NoCorrection : SignalType.Test;
          if(m_isTonePlaying && m_remCore.LevelRegulator.Mode.IsPassive())
          {
            m_remCore.TestSignal.Level = ActualToneLevel;
          }
          m_remCore.TestSignal.IsPlaying = m_isTonePlaying;
        }
      }
    }

    public virtual RemHitMics ActiveMicrophones
    {
      get
      {
        return m_activeMicrophones;
      }
      set
      {
        // Only an actual change to All clears UseOppositeMicrophone; other values leave it as it
        // is.
        if (SetProperty(value, ref m_activeMicrophones) && m_activeMicrophones == RemHitMics.All)
          UseOppositeMicrophone = false;
      }
    }

    /// <summary>
    /// Repeated values are ignored. A change disables OK while running and refreshes the command.
    /// With the opposite method, finishing also stops the tone, and the output setup is reapplied,
    /// so once the flag is false the test-signal setup returns.
    /// </summary>
    public bool IsAutoCalibrating
    {
      get
      {
        return m_isAutoCalibrating;
      }
      set
      {
        if (m_isAutoCalibrating == value)
          return;

        m_isAutoCalibrating = value;
        Buttons.First(b => b.ButtonType == ButtonType.OK).IsEnabled = !m_isAutoCalibrating;
        AutoCalibrateCommand.Update();
        OnPropertyChanged(nameof(IsAutoCalibrating));

        if (UseOppositeMicrophone)
        {
          if (!m_isAutoCalibrating)
            IsTonePlaying = false;

          //	Revert or apply
          UpdateRemCoreOutput();
        }
      }
    }

    /// <summary>
    /// Recomputes the overall flag from the per-microphone flags of every side. It runs after each
    /// processed callback, so the last average to finish ends auto calibration.
    /// </summary>
    private void UpdateIsAutoCalibrating()
    {
      bool isAutoCal = false;
      for (int i = 0; i < ProbeNumber; ++i)
      {
        if (m_calDataVm[i].m_data[0].m_isAutoCalibrating || m_calDataVm[i].m_data[1].m_isAutoCalibrating)
          isAutoCal = true;
      }

      IsAutoCalibrating = isAutoCal;
    }

    /// <summary>
    /// Returns true for the microphones calibrated (all reference and/or probe, opposite or differential)
    /// </summary>
    private bool IsCalibrating(Earside earside)
    {
      return ActiveMicrophones.HasSideOrDefault(earside);
    }

    /// <summary>
    /// Returns true for the microphones calibrated (all reference and/or probe, opposite or differential)
    /// </summary>
    private bool IsCalibrating(RemHitCalibrationType calType)
    {
      return ActiveMicrophones.HasCalMic(calType);
    }

    /// <summary>
    /// Returns true for the microphones calibrated (specific reference or probe, opposite or differential)
    /// </summary>
    private bool IsCalibrating(Earside earside, RemHitCalibrationType calType)
    {
      return IsCalibrating(earside) && IsCalibrating(calType);
    }

    /// <summary>
    /// Handles one rms callback for one side. Inactive sides get both readings zeroed; active
    /// sides, once settled, go to the opposite or the direct method.
    /// </summary>
    private void OnNewRmsAvailable(Earside earside, double refRms, double probeRms)
    {
      if (!IsCalibrating(earside))
      {
        // Clear unused microphone
        var index = earside.Index();
        m_calDataVm[index].SetRms(RemHitCalibrationType.Reference, 0.0);
        m_calDataVm[index].SetRms(RemHitCalibrationType.Probe, 0.0);
        return;
      }

      // Rms callbacks that arrive within the first c_SettlingSeconds of samples are ignored so the
      // averages only see settled levels; with 10 samples per second this skips the first 5.
      if (m_remCore.GetTotalSampleCount(earside) < m_remCore.SamplesPerSecond * c_SettlingSeconds)
        return;

      if (UseOppositeMicrophone)
        ProcessOpposite(earside, refRms, probeRms);
      else
      {
        ProcessMicrophone(earside, RemHitCalibrationType.Reference, refRms);
        ProcessMicrophone(earside, RemHitCalibrationType.Probe, probeRms);
      }

      UpdateIsAutoCalibrating();
    }

    /// <summary>
    /// Adds rms to the slot's sum until m_autoAverageNumber values are in, then ignores further
    /// values; returns true once full. With 20 needed, calls 1 to 19 return false and call 20
    /// returns true, and it stays true until ResetAveraging. Callers divide the sum by the counter
    /// to get the mean.
    /// </summary>
    private bool UpdateAveraging(MicCalibrationDataViewModel calDataVm, int index, double rms)
    {
      if (calDataVm.m_data[index].m_averageCounter < m_autoAverageNumber)
      {
        ++calDataVm.m_data[index].m_averageCounter;
        calDataVm.m_data[index].m_averagedRms += rms;
      }

      return calDataVm.m_data[index].m_averageCounter >= m_autoAverageNumber;
    }

    /// <summary>
    /// Direct method. The displayed rms is updated on every callback; a microphone that is not
    /// selected is shown as 0 instead. Averaging happens only during auto calibration.
    /// </summary>
    private void ProcessMicrophone(Earside earside, RemHitCalibrationType calType, double rms)
    {
      var index = earside.Index();
      if (!IsCalibrating(calType))
      {
        // Clear unused microphone
        m_calDataVm[index].SetRms(calType, 0.0);
        return;
      }

      m_calDataVm[index].SetRms(calType, rms);
      if (!IsAutoCalibrating)
        return;

      var typeIndex = calType.Index();
      var calDataVm = m_calDataVm[index];
      if (UpdateAveraging(calDataVm, typeIndex, rms))
      {
        // The correction is TargetLevel minus the mean rms, plus the current cal value: target 94,
        // mean 90.5 and current value 1.0 give 4.5.
        double calValue = TargetLevel - calDataVm.m_data[typeIndex].m_averagedRms / calDataVm.m_data[typeIndex].m_averageCounter;
        calValue += m_calibration.GetCalValue(earside, calType);
        m_calDataVm[index].SetCalValue(calType, calValue);
        calDataVm.m_data[typeIndex].m_isAutoCalibrating = false;
      }
    }

    /// <summary>
    /// Opposite method. Both readings are shown on every callback; averaging waits for auto
    /// calibration and for the regulator to report its level reached.
    /// </summary>
    private void ProcessOpposite(Earside earside, double refRms, double probeRms)
    {
      var index = earside.Index();
      m_calDataVm[index].RefRms = refRms;
      m_calDataVm[index].TubeRms = probeRms;
      if (!IsAutoCalibrating || !m_remCore.LevelRegulator.IsLevelReached)
        return;

      // ToCalMic names the microphone being corrected; the other microphone serves as the level
      // reference.
      RemHitCalibrationType calMic = m_activeMicrophones.ToCalMic();
      RemHitCalibrationType calMicOpposite = calMic == RemHitCalibrationType.Reference ? RemHitCalibrationType.Probe : RemHitCalibrationType.Reference;
      var calDataVm = m_calDataVm[index];
      // Because && short-circuits, the probe slot only starts receiving values on the call that
      // fills the reference slot. With 20 needed, the result therefore first comes on the 39th
      // qualifying callback.
      if (UpdateAveraging(calDataVm, 0, refRms) && UpdateAveraging(calDataVm, 1, probeRms))
      {
        var rmsOpposite = calDataVm.m_data[calMicOpposite.Index()].m_averagedRms / calDataVm.m_data[calMicOpposite.Index()].m_averageCounter;
        var rms = calDataVm.m_data[calMic.Index()].m_averagedRms / calDataVm.m_data[calMic.Index()].m_averageCounter;
        // The correction is the opposite mean minus the calibrated microphone's mean, plus its
        // current value: opposite 84.0, own 82.5 and current 0.3 give 1.8.
        double calValue = rmsOpposite - rms;
        calValue += m_calibration.GetCalValue(earside, calMic);
        m_calDataVm[index].SetCalValue(calMic, calValue);
        calDataVm.m_data[calMic.Index()].m_isAutoCalibrating = false;
      }
    }

    /// <summary>
    /// Keeps the core running only while CanStart holds, and re-reads each side's readiness to
    /// enable or disable its panel.
    /// </summary>
    private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(m_remCore.CanStart))
      {
        if (RemHitCore.CanStart)
        { // Ready
          if (!m_remCore.IsRunning)
            m_remCore.Start(false, Earside.Both);
        }
        else
          m_remCore.Stop(Earside.Both);

        // Update enabled state
        for (int i = 0; i < 2; ++i)
        {
          if (m_calDataVm[i] != null)
            m_calDataVm[i].IsEnabled = RemHitCore.IsReady(i.ToEarside(), false, false);
        }
      }
    }

    protected abstract override FrameworkElement GenerateView();

    /// <summary>
    /// OK stops the tone and the core, then accepts. Export and Import leave the dialog open. Any
    /// other button stops, detaches the core handler, restores the snapshots and closes through the
    /// base class.
    /// </summary>
    public override void Close(ButtonType button)
    {
      void _Stop()
      {
        IsTonePlaying = false;
        m_remCore.Stop(Earside.Both);
      }

      switch (button)
      {
        case ButtonType.OK:
          _Stop();
          Accept();
          break;

        case ButtonType.Export:
          Export();
          break;

        case ButtonType.Import:
          Import();
          break;

        default:
          _Stop();
          m_remCore.PropertyChanged -= OnRemCorePropertyChanged;
          Rollback();
          base.Close(button);
          break;
      }
    }

    /// <summary>
    /// For each ready, enabled side, this compares the serial, reference value and probe value with
    /// m_prevCal. A missing or null baseline also counts as a change. Changed sides get their
    /// serial, times and device serial written, then the changed set is saved. The method returns
    /// false if the core cannot start or the save reports failure.
    /// </summary>
    protected virtual bool Accept()
    {
      if (!RemHitCore.CanStart)
        return false;

      SuiteProps.StartWaitCursor();
      Earside changed = Earside.None;
      for (int i = 0; i < ProbeNumber; ++i)
      {
        var currEarside = i.ToEarside();
        if (RemHitCore.IsReady(currEarside, false, false) && m_calDataVm[i].IsEnabled)
        {
          if (m_prevCal.TryGetValue((currEarside, RemHitCalibrationType.Reference), out RemHitMicrophoneData refMicData) &&
              refMicData != null &&
              refMicData.Serial == m_calDataVm[i].Serial &&
              refMicData.Value == m_calDataVm[i].RefCalValue &&
              m_prevCal.TryGetValue((currEarside, RemHitCalibrationType.Probe), out var probeCicData) &&
              probeCicData != null &&
              probeCicData.Value == m_calDataVm[i].ProbeCalValue)
          {
            continue;
          }
          else
          {
            changed = changed.Intersect(currEarside);
            m_calibration.SetSerial(currEarside, RemHitCalibrationType.Reference, m_calDataVm[i].Serial);
            m_calibration.SetCalibrationTime(currEarside, RemHitCalibrationType.Reference, DateTime.Now);
            m_calibration.SetCalibrationTime(currEarside, RemHitCalibrationType.Probe, DateTime.Now);
            var deviceSerial = m_remCore.Hardware.Device.GetInterface<Common.Interfaces.Hardware.IProductInfo>()?.Serial;
            m_calibration.SetDeviceSerial(currEarside, deviceSerial);
          }
        }
      }
      // A null result from Save skips both the warning and the export; only true triggers the
      // copy.
      if (changed != Earside.None)
      {
        bool? saved = Save(changed);
        if (saved != null)
        {
          if (!saved.Value)
          { // Actual failure
            SuiteProps.WarningMessageBox(@"Cannot save calibration to device.");
            return false;
          }
          else
          { // Format-specific version also saved on the PC
            // The copy goes to DataPath/Calibration/<prefix>/<prefix>Microphone<ext>, for example
            // Calibration/Rem/RemMicrophone.remcal.
            Export(System.IO.Path.Combine(SuiteProps.Configuration.DataPath, @"Calibration", CalPrefix, CalPrefix + "Microphone" + CalFileExtension));
          }
        }
      }

      // Restarts the core if it can run. A start failure is shown as a warning, but Accept still
      // returns true.
      try
      {
        if (m_remCore.CanStart && !m_remCore.IsRunning)
          m_remCore.Start(false, Earside.Both);
      }
      catch (System.Exception ex)
      {
        SuiteProps.WarningMessageBox(@"Cannot start, " + ex.Message);
      }

      return true;
    }

    /// <summary>
    /// A successful save becomes the new rollback point, so a later cancel does not undo it.
    /// </summary>
    protected virtual bool? Save(Earside earside)
    {
      var saved = m_calibration.Save(earside);
      if (saved == true)
        SaveRollbackValues(earside);
      return saved;
    }
    
    /// <summary>
    /// Restores the stored values for each side that has an entry; entries stored as null are
    /// passed to SetData as null.
    /// </summary>
    private void Rollback()
    {
      for (int i = 0; i < ProbeNumber; ++i)
      {
        Earside earside = i.ToEarside();
        if (m_savedCal.TryGetValue((earside, RemHitCalibrationType.Reference), out RemHitMicrophoneData refMicData))
          m_calibration.SetData(earside, RemHitCalibrationType.Reference, refMicData);
        if (m_savedCal.TryGetValue((earside, RemHitCalibrationType.Probe), out RemHitMicrophoneData probeMicData))
          m_calibration.SetData(earside, RemHitCalibrationType.Probe, probeMicData);
      }
    }

    /// <summary>
    /// The prefix comes from the calibration's interface: Rem, then Hit, else RemHit; if the object
    /// implements both interfaces, the first check wins.
    /// </summary>
    protected string CalPrefix => m_calibration is IRemCalibration ? "Rem" : (m_calibration is IHitCalibration ? "Hit" : "RemHit");
    /// <summary>
    /// Builds the extension from the prefix, so Rem gives .remcal.
    /// </summary>
    protected string CalFileExtension => "." + CalPrefix.ToLowerInvariant() + "cal";

    /// <summary>
    /// Without a path, the user picks one; a dialog that returns null or false exports nothing.
    /// </summary>
    private void Export(string path = null)
    {
      if (path == null)
      {
        var dlg = new SaveFileDialog() { DefaultExt = CalFileExtension, Filter = "*" + CalFileExtension + "|*" + CalFileExtension + "|*.*|*.*" };
        var result = dlg.ShowDialog();
        if (!result.HasValue || !result.Value)
          return;
        path = dlg.FileName;
      }

      SuiteProps.StartWaitCursor();
      m_calibration.Export(path);
    }

    /// <summary>
    /// Loads a file the user picks into the calibration; a false return from Import shows a
    /// warning.
    /// </summary>
    private void Import()
    {
      var dlg = new OpenFileDialog() { ShowReadOnly = true, DefaultExt = CalFileExtension, Filter = "*" + CalFileExtension + "|*" + CalFileExtension + "|*.*|*.*" };
      var result = dlg.ShowDialog();
      if (!result.HasValue || !result.Value)
        return;

      SuiteProps.StartWaitCursor();
      if (!m_calibration.Import(dlg.FileName))
        SuiteProps.WarningMessageBox(@"Cannot save calibration to device.");
    }

    public ManualCommand AutoCalibrateCommand { get; }
  }
}
