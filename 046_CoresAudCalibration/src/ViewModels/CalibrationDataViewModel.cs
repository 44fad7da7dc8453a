/*
 * Wraps one transducer calibration for display: the constructor looks up the matching transducer,
 * then Update copies the name, per-ear dates and serials into notifying string properties and
 * works out the days until expiry. The expiry period comes either from a fixed month count or from
 * CalibrationSettings, depending on which constructor was used. Text joins these values into a
 * multi-line summary.
 */
using Common.Config.Suite;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using System;

namespace Cores.AudCalibration.ViewModels
{
  public class CalibrationDataViewModel : PropertyChangeHelper
  {
    private readonly ITransducerCalibration m_transducerCalibration;
    private readonly ITransducer m_transducer;
    private readonly CalibrationSettings m_calibrationSettings;
    /// <summary>
    /// Set only by the first constructor; when it is null, ExpirationMonths falls back to the
    /// settings' CalibrationPeriod.
    /// </summary>
    private readonly int? m_expirationMonths;

    #region Constructor/Destructor
    /// <summary>
    /// Any int here, 0 included, gives ExpirationMonths a value, so expiry is always computed; 0
    /// makes the expiry equal the calibration time.
    /// </summary>
    public CalibrationDataViewModel(ITransducerCalibration calibration, int expirationMonths)
    {
      m_transducerCalibration = calibration;
      m_transducer = TransducerManager.FindTransducer(calibration.TransducerId);
      m_expirationMonths = expirationMonths;
      Update();
    }

    /// <summary>
    /// Leaves m_expirationMonths null, so expiry depends on calibrationSettings; a null settings
    /// object or period means no expiry is computed or shown.
    /// </summary>
    public CalibrationDataViewModel(ITransducerCalibration calibration, CalibrationSettings calibrationSettings)
    {
      m_transducerCalibration = calibration;
      m_transducer = TransducerManager.FindTransducer(calibration.TransducerId);
      m_calibrationSettings = calibrationSettings;
      Update();
    }
    #endregion

    #region Properties
    /// <summary>
    /// Resolved from the service provider on each access; the constructors read it once to find the
    /// transducer.
    /// </summary>
    ITransducerManager TransducerManager => SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
    public ITransducerCalibration Calibration => m_transducerCalibration;
    public ITransducer Transducer => m_transducer;

    string m_leftCalibrationTime;
    public string LeftCalibrationTime
    {
      get => m_leftCalibrationTime;
      set => SetProperty(value, ref m_leftCalibrationTime);
    }

    string m_rightCalibrationTime;
    public string RightCalibrationTime
    {
      get => m_rightCalibrationTime;
      set => SetProperty(value, ref m_rightCalibrationTime);
    }

    string m_leftSerial;
    public string LeftSerial
    {
      get => m_leftSerial;
      set => SetProperty(value, ref m_leftSerial);
    }

    string m_rightSerial;
    public string RightSerial
    {
      get => m_rightSerial;
      set => SetProperty(value, ref m_rightSerial);
    }

    string m_expiresIn;
    public string ExpiresIn
    {
      get => m_expiresIn;
      set => SetProperty(value, ref m_expiresIn);
    }

    string m_name;
    public string Name
    {
      get => m_name;
      set => SetProperty(value, ref m_name);
    }

    public int? ExpirationMonths => m_expirationMonths ?? m_calibrationSettings?.CalibrationPeriod;

    /// <summary>
    /// Rebuilt on every read from the current property values, so it reflects the last Update. The
    /// right serial is added after a slash only when non-empty, and the Expires line only when a
    /// period exists.
    /// </summary>
    public string Text
    {
      get
      {
        var text = Name + "\n";
        text += Resources.Serial + ": " + LeftSerial;
        if (!string.IsNullOrEmpty(RightSerial))
          text += "/" + RightSerial;

        text += "\n" + Resources.CalibrationDate + ": ";
        text += m_transducerCalibration.GetTime().ToShortDateString();

        if (ExpirationMonths.HasValue)
          text += "\n" + Resources.Expires + ": " + ExpiresIn;

        // The equipment and technician lines are each optional and are skipped when the notes or
        // the entry are null.
        if (m_transducerCalibration.CalibrationNotes?.Equipment != null)
          text += "\n" + Resources.SPLMeter + ": " + m_transducerCalibration.CalibrationNotes.Equipment.ToString();

        if (m_transducerCalibration.CalibrationNotes?.Technician != null)
          text += "\n" + Resources.Operator + ": " + m_transducerCalibration.CalibrationNotes.Technician.ToString();

        return text;
      }
    }

    #endregion

    internal void Update()
    {
      // Falls back to the raw TransducerId when no transducer matched.
      Name = m_transducer?.LongLocalName ?? m_transducerCalibration.TransducerId;
      var time = m_transducerCalibration.GetTime(Earside.Left);
      LeftCalibrationTime = time.ToShortDateString();

      time = m_transducerCalibration.GetTime(Earside.Right);
      RightCalibrationTime = time.ToShortDateString();
      LeftSerial = m_transducerCalibration.GetSerial(Earside.Left);
      RightSerial = m_transducerCalibration.GetSerial(Earside.Right);

      if (ExpirationMonths.HasValue)
      {
        // Expiry counts from the combined GetTime() value, not from the per-ear times.
        time = m_transducerCalibration.GetTime();
        time = time.AddMonths(ExpirationMonths.Value);
        var diff = time.Subtract(DateTime.Now);

        // Days truncates: with the calibration time plus the period 40.6 days ahead this shows
        // "40", while 0.6 days ahead gives 0 and shows Expired. Without a period ExpiresIn is
        // never set.
        ExpiresIn = diff.Days > 0 ? diff.Days.ToString() : Resources.Expired;
      }
    }
  }
}
