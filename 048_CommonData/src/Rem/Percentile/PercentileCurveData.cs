/*
 * Holds a percentile curve as a list of percentiles, per-frequency PercentileDataPoint entries and
 * an optional SII value. PercentileDataPoint is a plain mutable holder that raises no
 * notifications, so code that edits points in place calls NotifyPointsUpdated afterwards to signal
 * the change through Points.
 */
using Common.Data.Rem.Common;
using Common.Interfaces.JsonConverters;
using Newtonsoft.Json;
using Common.Interfaces.Core.Common;

namespace Common.Data.Rem.Percentile
{
  public class PercentileCurveData : BaseRemCurveData, IRemSII
  {
    private int[] m_percentiles;
    private PercentileDataPoint[] m_points;
    private double? m_sii;

    public int[] Percentiles
    {
      get => m_percentiles;
      set => SetProperty(value, ref m_percentiles);
    }

    public PercentileDataPoint[] Points
    {
      get => m_points;
      set => SetProperty(value, ref m_points);
    }

    [JsonConverter(typeof(NumberPrecisionConverter), 4)]
    public double? SII
    {
      get => m_sii;
      set => SetProperty(value, ref m_sii);
    }

    /// <summary>
    /// Needed after mutating entries of the existing Points array, since that change bypasses the
    /// setter and the points themselves notify nothing.
    /// </summary>
    public void NotifyPointsUpdated()
    {
      OnPropertyChanged(nameof(Points));
    }
  }

  public class PercentileDataPoint
  {
    private int m_frequency;
    private double? m_inputLtas;
    private double? m_outputLtas;
    private int[] m_percentages;
    private double[] m_inputPercentiles;
    private double[] m_outputPercentiles;

    public int Frequency
    {
      get => m_frequency;
      set => m_frequency = value;
    }

    /// <summary>
    /// Omitted from the JSON when null. InputLtas, OutputLtas and InputPercentiles follow the same
    /// rule.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int[] Percentages
    {
      get => m_percentages;
      set => m_percentages = value;
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(NumberPrecisionConverter), 2)]
    public double? InputLtas
    {
      get => m_inputLtas;
      set => m_inputLtas = value;
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(NumberPrecisionConverter), 2)]
    public double? OutputLtas
    {
      get => m_outputLtas;
      set => m_outputLtas = value;
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(NumberPrecisionConverter), 2)]
    public double[] InputPercentiles
    {
      get => m_inputPercentiles;
      set => m_inputPercentiles = value;
    }

    /// <summary>
    /// Unlike the other reference and nullable members, a null value here is written as an explicit
    /// JSON null.
    /// </summary>
    [JsonConverter(typeof(NumberPrecisionConverter), 2)]
    public double[] OutputPercentiles
    {
      get => m_outputPercentiles;
      set => m_outputPercentiles = value;
    }
  }
}
