/*
 * Holds one live speech map curve as peak and LTAS probe point arrays, an optional SII value and
 * percentile ranges, raising a property change when each is set.
 */
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.JsonConverters;
using Newtonsoft.Json;

namespace Common.Data.Rem.Lsm
{
  public class LsmCurveData : BaseRemCurveData, IRemSII
  {
    private ProbePoint[] m_peaks;
    private ProbePoint[] m_ltas;
    private double? m_sii;
    private RangePoint[] m_percentiles;

    public ProbePoint[] Peaks
    {
      get => m_peaks;
      set
      {
        // Only a null assigned over null is skipped. Any other assignment, including the same
        // array again, is stored and notifies. The same holds for Ltas.
        if (value == null && m_peaks == null)
          return;
        m_peaks = value;
        OnPropertyChanged();
      }
    }

    public ProbePoint[] Ltas
    {
      get => m_ltas;
      set
      {
        if (value == null && m_ltas == null)
          return;
        m_ltas = value;
        OnPropertyChanged();
      }
    }

    [JsonConverter(typeof(NumberPrecisionConverter), 4)]
    public double? SII
    {
      get => m_sii;
      set => SetProperty(value, ref m_sii);
    }

    [JsonConverter(typeof(NumberPrecisionConverter), 1)]
    public RangePoint[] Percentiles
    {
      get => m_percentiles;
      set => SetProperty(value, ref m_percentiles);
    }
  }
}
