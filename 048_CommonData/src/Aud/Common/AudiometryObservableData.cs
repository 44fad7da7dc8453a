/*
 * Observable data holding one transducer record, whose setter ignores writes while the base flag
 * m_isReadOnly is set.
 */
using Common.Data.Helpers;

namespace Common.Data.Aud.Common
{
  public class AudiometryObservableData :ObservableData
  {
    private TransducerData m_transducerData;
    public TransducerData TransducerData
    {
      get => m_transducerData;
      set
      {
        if (m_isReadOnly) return;
        SetProperty(value, ref m_transducerData);
      }
    }
  }
}
