/*
 * Keeps per-ear IMC measurement data for the database's selected client and links it to the REM
 * core and to audiometry data. GetSession finds or creates the session for an ear and module, so
 * most members here add missing sessions as a side effect. Add builds a curve from given probe
 * points or the core's latest result, attaches signal and calibration conditions, and places it in
 * a ReXr data set by index. Store stamps each non-empty session with the core's last stop time
 * before saving it. The remaining members find or create audiogram curves in the audiometry
 * session and compute an SII from a probe result and the ear's common audiogram.
 */
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Imc
{
  internal class ImcData
  {
    private readonly IModuleController m_moduleController;
    private readonly IRemCore m_remCore;

    public ImcData(IModuleController moduleController, IRemCore remCore)
    {
      this.m_moduleController = moduleController;
      this.m_remCore = remCore;
      // Going through GetSession creates any missing IMC session for each ear before clearing it,
      // so both ears start empty.
      for (int earside = 0; earside < 2; ++earside)
      {
        ISession session = this.GetSession(earside.ToEarside(), ModuleId.Imc);
        session?.Clear(false);
      }
    }

    private IRemCore RemCore => this.m_remCore;

    private IDatabase Database => this.m_moduleController.Database;

    private IClient Client => this.Database?.SelectedClient;

    private IObservableCollection<ISession> Sessions => this.Client?.Sessions;

    /// <summary>
    /// Returns null only when no client is selected; otherwise it returns the first session
    /// matching module and ear, or creates one through the database and adds it to the client.
    /// </summary>
    internal ISession GetSession(Earside earside, ModuleId moduleId = ModuleId.Imc)
    {
      if (this.Client == null)
        return (ISession) null;
      ISession session = this.Sessions?.FirstOrDefault<ISession>((Func<ISession, bool>) (s => s.ModuleId == moduleId && s.Earside == earside));
      if (session != null)
        return session;
      session = this.Database.CreateSession(moduleId, earside);
      this.Client.Add(session);
      return session;
    }

    public bool HaveData
    {
      // Right is checked first and left only if right is empty; reading this property can create
      // empty sessions through GetSession.
      get
      {
        ISession session1 = this.GetSession(Earside.Right);
        if (session1 != null && Enumerable.Any<IDataSet>((IEnumerable<IDataSet>) session1))
          return true;
        ISession session2 = this.GetSession(Earside.Left);
        return session2 != null && Enumerable.Any<IDataSet>((IEnumerable<IDataSet>) session2);
      }
    }

    /// <summary>
    /// Returns false for TestId.None, when there is no client, when no points are available, or
    /// when an exception is thrown and logged.
    /// </summary>
    public bool Add(TestId testId, Earside earside, int index = -1, ProbePoint[] points = null, double? refLevel = null)
    {
      try
      {
        if (testId == TestId.None)
          return false;
        ISession session1 = this.GetSession(earside);
        if (session1 == null)
          return false;
        RemCurveData reXrCurveData = this.CreateReXrCurveData(earside, points, refLevel);
        if (reXrCurveData == null)
          return false;
        // The test id is mapped to its data-set id so it matches stored sets; a matching set is
        // reused, otherwise a new one is added to the session.
        testId = testId.ToDataSetId();
        ReXrDataSet reXrDataSet = Enumerable.FirstOrDefault<IDataSet>((IEnumerable<IDataSet>) session1, (Func<IDataSet, bool>) (d =>
        {
          if (d == null)
            return false;
          return d.TestId == testId;
        })) as ReXrDataSet;
        if (reXrDataSet == null)
        {
          reXrDataSet = new ReXrDataSet(testId);
          session1.Add((IDataSet) reXrDataSet, false);
        }
        // A negative index or an empty set appends; index 0 with exactly one curve replaces it;
        // any other index pads with empty curves up to the index and then replaces. Example: with
        // Count 2 and index 4, the loop adds curves at 2, 3 and 4, and slot 4 then takes the new
        // curve, giving Count 5.
        if (index < 0 || reXrDataSet.Count == 0)
          ((CollectionDataSet<RemCurveData>) reXrDataSet).Add(reXrCurveData);
        else if (index == 0 && ((CollectionDataSet<RemCurveData>) reXrDataSet).Count == 1)
        {
          ((CollectionDataSet<RemCurveData>) reXrDataSet)[index] = reXrCurveData;
        }
        else
        {
          if (index >= ((CollectionDataSet<RemCurveData>) reXrDataSet).Count)
          {
            for (int count = ((CollectionDataSet<RemCurveData>) reXrDataSet).Count; count < index + 1; ++count)
              ((CollectionDataSet<RemCurveData>) reXrDataSet).Add(new RemCurveData());
          }
          ((CollectionDataSet<RemCurveData>) reXrDataSet)[index] = reXrCurveData;
        }
        return true;
      }
      catch (Exception ex)
      {
        SuiteProps.LogWindow?.WriteLine(ex.ToString());
      }
      return false;
    }

    /// <summary>
    /// Handles an earside such as Both by calling the per-ear Add for each included ear without
    /// points, so each ear uses the core's latest result; it returns true if at least one ear was
    /// added.
    /// </summary>
    public bool Add(TestId testId, Earside earside, int index = -1)
    {
      SuiteProps.LogWindow?.WriteLineEx((string) null, nameof (Add));
      if (testId == TestId.None)
        return false;
      bool flag = false;
      for (int earside1 = 0; earside1 < 2; ++earside1)
      {
        Earside earside2 = earside1.ToEarside();
        if (earside.Includes(earside2) && this.Add(testId, earside2, index, (ProbePoint[]) null, new double?()))
          flag = true;
      }
      return flag;
    }

    /// <summary>
    /// Clears every IMC session found, one for each ear.
    /// </summary>
    public void ClearAll()
    {
      // ToList takes a snapshot of the matching sessions before any of them are cleared.
      this.Sessions?.Where<ISession>((Func<ISession, bool>) (s => s.ModuleId == ModuleId.Imc)).ToList<ISession>().ForEach(s => s.Clear(false));
    }

    /// <summary>
    /// TestId.None clears the whole session; otherwise a negative index clears the matching data
    /// set, an in-range index removes that one curve so later curves shift down, and an
    /// out-of-range index changes nothing.
    /// </summary>
    public void Clear(TestId testId, Earside earside, int index = -1)
    {
      for (int earside1 = 0; earside1 < 2; ++earside1)
      {
        Earside earside2 = earside1.ToEarside();
        if (earside.Includes(earside2))
        {
          ISession session = this.GetSession(earside2);
          if (session != null)
          {
            if (testId == TestId.None)
              session.Clear(false);
            else if (Enumerable.FirstOrDefault<IDataSet>((IEnumerable<IDataSet>) session, (Func<IDataSet, bool>) (n => n.TestId == testId.ToDataSetId())) is ReXrDataSet reXrDataSet)
            {
              if (index < 0)
                ((BaseDataSet) reXrDataSet).Clear();
              else if (index < ((CollectionDataSet<RemCurveData>) reXrDataSet).Count)
                ((CollectionDataSet<RemCurveData>) reXrDataSet).RemoveAt(index);
            }
          }
        }
      }
    }

    private RemCurveData CreateReXrCurveData(
      Earside earside,
      ProbePoint[] extPoints = null,
      double? refLevel = null)
    {
      // Supplied points take precedence over the core's current result; with neither, no curve is
      // made.
      ProbePoint[] probePointArray = extPoints ?? this.RemCore.GetResult(earside)?.Points;
      if (probePointArray == null)
        return (RemCurveData) null;
      IRemHitCore.IResult result = this.RemCore.GetResult(earside);
      // The signal level uses refLevel, then the result's target level, then its reference level.
      // Microphone signal types are recorded as linear output and all other types as
      // multi-channel.
      RemCurveData data = new RemCurveData()
      {
        Points = probePointArray,
        Conditions = new RemCurveConditions()
        {
          SignalType = this.RemCore.TestSignal.SignalType,
          OutputType = this.RemCore.TestSignal.SignalType.IsMicrophone() ? RemOutputType.Linear : RemOutputType.MultiChannel,
          SignalLevel = new double?(refLevel ?? result.TargetLevel ?? result.ReferenceLevel)
        }
      };
      this.SetCalConditions((BaseRemCurveData) data, earside);
      return data;
    }

    private void SetCalConditions(BaseRemCurveData curve, Earside earside)
    {
      IRemHitCalibration calibration = this.RemCore.Hardware.Device.GetInterface<IRemHitCalibration>();
      // Calibration details are copied only when the device offers a calibration that is valid for
      // both ears; otherwise CalConditions is set to null so that no calibration data stays on the
      // curve.
      if (calibration != null && calibration.IsValid(Earside.Both))
      {
        // An existing conditions object is reused and only the device and probe fields are
        // overwritten.
        curve.CalConditions = curve.CalConditions ?? new RemCalibrationConditions();
        curve.CalConditions.DeviceName = this.RemCore.Hardware.Name;
        curve.CalConditions.DeviceSerial = calibration.GetDeviceSerial(earside);
        curve.CalConditions.MicrophoneSerial = calibration.GetSerial(earside, RemHitCalibrationType.Probe);
        curve.CalConditions.CalibrationTime = calibration.GetCalibrationTime(earside, RemHitCalibrationType.Probe);
      }
      else
        curve.CalConditions = (RemCalibrationConditions) null;
    }

    public bool Store()
    {
      // A read-only database or no selected client returns false; otherwise the result is true
      // even when no session held data.
      if (this.Database.IsReadOnly || this.Database.SelectedClient == null)
        return false;
      for (int earside = 0; earside < 2; ++earside)
      {
        Earside earside1 = earside.ToEarside();
        ISession session = this.GetSession(earside1);
        if (Enumerable.Any<IDataSet>((IEnumerable<IDataSet>) session))
        {
          // Both ears saved in one call get the same group time, taken from the core's last stop
          // time.
          session.Group = new DateTime?(this.RemCore.LastStopTime);
          session.Save(true);
        }
      }
      return true;
    }

    public IJournal Journal => DatabaseManager.Journal;

    private ITransducerManager TransducerManager
    {
      get
      {
        return SuiteProps.Resolve<IAudCore>().TransducerManager;
      }
    }

    internal AudiometryDataSet GetAudiometryDataSet()
    {
      // Audiometry is read from the first audiometry-module session in DatabaseManager.Sessions,
      // not from this class's selected-client sessions.
      ISession source = DatabaseManager.Sessions?.FirstOrDefault<ISession>((Func<ISession, bool>) (n => n.ModuleId == ModuleId.Aud));
      return (AudiometryDataSet) source?.FirstOrDefault<IDataSet>((Func<IDataSet, bool>) (d => d.TestId == TestId.Audiometry));
    }

    /// <summary>
    /// Returns the audiogram curve for the ear and threshold type, creating and adding it when
    /// absent. TransducerType.Undefined matches any transducer.
    /// </summary>
    internal AudiometryCurveData GetCurrentAudiometryCurve(
      Earside earside,
      ThresholdType thresholdType,
      TransducerType transducerType)
    {
      ISession session = DatabaseManager.Sessions?.FirstOrDefault<ISession>((Func<ISession, bool>) (n => n.ModuleId == ModuleId.Aud));
      AudiometryDataSet data = (AudiometryDataSet) session?.FirstOrDefault<IDataSet>((Func<IDataSet, bool>) (d => d.TestId == TestId.Audiometry));
      // A missing audiometry data set is created and added to the audiometry session when one
      // exists.
      if (data == null)
      {
        data = new AudiometryDataSet();
        session?.Add((IDataSet) data, false);
      }
      AudiometryCurveData curve = data != null ? Enumerable.FirstOrDefault(data, (Func<AudiometryCurveData, bool>) (c =>
      {
        if (c.Earside != earside || c.ThresholdType != thresholdType)
          return false;
        // TransducerType.Undefined accepts a curve with any transducer; otherwise the curve's
        // transducer type must match.
        return transducerType == TransducerType.Undefined || c.TransducerData?.Transducer.Type == transducerType;
      })) : (AudiometryCurveData) null;
      if (curve == null)
      {
        // A new curve takes the requested ear and threshold type, gets its transducer from the
        // audiometry core's transducer manager, and is added to the data set before it is
        // returned.
        curve = data.CreateCurve();
        curve.Earside = earside;
        curve.ThresholdType = thresholdType;
        curve.TransducerData = new TransducerData(this.TransducerManager.GetTransducer(transducerType));
        ((CollectionDataSet<AudiometryCurveData>) data).Add(curve);
      }
      return curve;
    }

    internal double? CalculateSII(Earside earside, ProbePoint[] points = null)
    {
      // Without supplied points, the core's current result for that ear is used; the result is
      // null when there are no points or the ear has no common audiogram.
      if (points == null)
        points = this.RemCore.GetResult(earside)?.Points;
      if (points == null)
        return new double?();
      AudiometryCurveData audiogram = this.GetAudiometryDataSet()?.GetCommonAudiogram(earside);
      if (audiogram == null)
        return new double?();
      return REMSIICalculator.CalculateSII(audiogram, points);
    }
  }
}
