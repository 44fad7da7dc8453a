/*
 * A snapshot of the transducer used for a measurement: the device reference, its type, serial and
 * calibration date. One constructor reads the serial and calibration time for a given ear from the
 * transducer's calibration, and the other takes them as arguments. Equality and the hash both use
 * the transducer id, serial and calibration date, so two records for the same device with
 * different calibrations are unequal.
 */
using System;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Aud.Common
{
  public class TransducerData : PropertyChangeHelper
  {
    public TransducerData()
    {
    }

    /// <summary>
    /// A null transducer leaves serial, date and type at their defaults. A transducer without
    /// calibration leaves serial and date null but still sets the type.
    /// </summary>
    public TransducerData(ITransducer transducer, Earside earside)
    {
      m_transducer = transducer;
      if (transducer != null)
      {
        m_calibrationDate = transducer.Calibration?.GetTime(earside);
        m_serial = transducer.Calibration?.GetSerial(earside);
        m_type = m_transducer.Type;
      }
    }

    public TransducerData(ITransducer transducer, string serial = null, DateTime? calibrationTime = null)
    {
      m_transducer = transducer;
      m_serial = serial;
      m_calibrationDate = calibrationTime;
      if (transducer != null)
      {
        m_type = m_transducer.Type;
      }
    }

    private ITransducer m_transducer;

    public ITransducer Transducer
    {
      get => m_transducer;
      set
      {
        // Type follows the new transducer only when the reference changed and the new one has a
        // non-default type, so assigning null or an untyped transducer keeps the previous Type.
        if (SetProperty(value, ref m_transducer) && m_transducer != null &&
            m_transducer.Type != default(TransducerType))
          Type = m_transducer.Type;
      }
    }

    private string m_serial;
    public string Serial
    {
      get => m_serial;
      set => SetProperty(value, ref m_serial);
    }

    private DateTime? m_calibrationDate;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? CalibrationDate
    {
      get => m_calibrationDate;
      set => SetProperty(value, ref m_calibrationDate);
    }

    /// <summary>
    /// Json.NET consults this method, so the date is skipped when it is null or equal to DateTime's
    /// default value.
    /// </summary>
    public bool ShouldSerializeCalibrationDate()
    {
      if (m_calibrationDate == null)
        return false;
      return m_calibrationDate.Value != default;
    }

    private TransducerType m_type;
    public TransducerType Type
    {
      get => m_type;
      set => SetProperty(value, ref m_type);
    }

    /// <summary>
    /// These compare against the live transducer, not the stored Type, so they return false
    /// whenever Transducer is null, even if Type matches.
    /// </summary>
    public bool IsType(TransducerType type)
    {
      return m_transducer?.Type == type;
    }

    public bool IsSubType(TransducerSubType subType)
    {
      return m_transducer?.SubType == subType;
    }

    public string GetName(bool shortName = false)
    {
      if (Transducer == null)
      {
        // Without a transducer, the name is the localized TransducerType.Undefined, with the
        // "short" parameter when a short name is asked for.
        return EnumLocalizationConverter.Convert(TransducerType.Undefined, shortName ? "short" : null);
      }

      return shortName ? Transducer.LocalName : Transducer.LongLocalName;
    }

    /// <summary>
    /// Matches only when this record's id, serial and date equal the given transducer's id and its
    /// calibration for that ear; a null transducer never matches.
    /// </summary>
    public bool Equals(ITransducer transducer, Earside earside)
    {
      if (transducer == null)
        return false;
      if (!Equals(transducer.Id, m_transducer?.Id))
        return false;
      if (!Equals(m_serial, transducer.Calibration?.GetSerial(earside)))
        return false;
      return Equals(m_calibrationDate, transducer.Calibration?.GetTime(earside));
    }

    public override bool Equals(object o)
    {
      if (!(o is TransducerData transducerData))
        return false;
      if (!Equals(m_transducer?.Id, transducerData.Transducer?.Id))
        return false;
      if (!Equals(m_serial, transducerData.m_serial))
        return false;
      return Equals(m_calibrationDate, transducerData.m_calibrationDate);
    }

    public override int GetHashCode()
    {
      // The hash combines the same three values Equals compares, so equal records hash alike.
      return (m_transducer?.Id, m_serial, m_calibrationDate).GetHashCode();
    }
  }
}
