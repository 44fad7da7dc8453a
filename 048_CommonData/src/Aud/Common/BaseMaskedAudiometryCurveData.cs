/*
 * Adds masking settings to an audiometry curve: the masking ear, signal and transducer, each
 * guarded by IsReadOnly like the base properties. Whether a curve counts as masked is derived from
 * the masking ear rather than stored. Cloning extends the base copy with these three fields.
 */
using System.Windows.Threading;

using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Aud.Common
{
  public class BaseMaskedAudiometryCurveData<T> : BaseAudiometryCurveData<T>, IBaseAudiometryMaskedCurveData
    where T : class, Interfaces.Data.IData
  {
    public BaseMaskedAudiometryCurveData()
    {

    }

    internal BaseMaskedAudiometryCurveData(Dispatcher dispatcher) : base(dispatcher)
    {
    }

    /// <summary>
    /// True exactly when MaskingEarside is anything but None. The protected setter discards its
    /// value, so derived types can override the getter, but assigning it changes nothing.
    /// </summary>
    [JsonIgnore]
    public virtual bool HaveMasked
    {
      get => m_maskingEarside != Earside.None;
      protected set
      {
        //nothing
      }
    }

    protected SignalType m_maskingSignal;
    /// <summary>
    /// Order 1 makes Json.NET write the masking properties after the properties that have no
    /// explicit order.
    /// </summary>
    [JsonProperty(Order = 1)]
    public SignalType MaskingSignal
    {
      get => m_maskingSignal;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_maskingSignal);
      }
    }

    protected Earside m_maskingEarside = Earside.None;

    [JsonProperty(Order = 1)]
    public Earside MaskingEarside
    {
      get => m_maskingEarside;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_maskingEarside);
      }
    }

    protected TransducerData m_maskingTransducerData;
    [JsonProperty(Order = 1)]
    public TransducerData MaskingTransducerData
    {
      get => m_maskingTransducerData;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_maskingTransducerData);
      }
    }

    protected override void SetClone(BaseAudiometryCurveData<T> clone)
    {
      base.SetClone(clone);
      // The clone may be a base-only curve, in which case only the base fields are copied and the
      // masking fields are skipped.
      if (!(clone is BaseMaskedAudiometryCurveData<T> cloned)) return;
      cloned.MaskingEarside = m_maskingEarside;
      cloned.MaskingSignal = m_maskingSignal;
      // The masking transducer is shared by reference, not copied.
      cloned.MaskingTransducerData = m_maskingTransducerData;
    }
  }
}
