/*
 * One SISI measurement at a frequency and level, with an optional masking level, presentation and
 * detection counts, and the modulation size. Every setter is ignored while m_isReadOnly is set,
 * and the optional values are left out of JSON when null.
 */
using Common.Data.Helpers;
using Newtonsoft.Json;

namespace Common.Data.Aud.Sisi
{
  public class SisiDataPoint : ObservableData
  {
    private int m_level;
    private int? m_maskingLevel;
    private int m_frequency;
    private int? m_presentationCount;
    private int? m_detectionCount;
    private double m_modulationSize;

    public int Level
    {
      get => m_level;
      set
      {
        if (m_isReadOnly) return;
        SetProperty(value, ref m_level);
      }
    }

    public int Frequency
    {
      get => m_frequency;
      set
      {
        if (m_isReadOnly) return;
        SetProperty(value, ref m_frequency);
      }
    }

    [JsonIgnore]
    public bool IsMasked => m_maskingLevel.HasValue;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? MaskingLevel
    {
      get => m_maskingLevel;
      set
      {
        if (m_isReadOnly) return;
        SetProperty(value, ref m_maskingLevel);
      }
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? PresentationCount
    {
      get => m_presentationCount;
      set
      {
        if (m_isReadOnly) return;
        SetProperty(value, ref m_presentationCount);
      }
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? DetectionCount
    {
      get => m_detectionCount;
      set
      {
        if (m_isReadOnly) return;
        SetProperty(value, ref m_detectionCount);
      }
    }

    public double ModulationSize
    {
      get => m_modulationSize;
      set
      {
        if (m_isReadOnly) return;
        SetProperty(value, ref m_modulationSize);
      }
    }

    /// <summary>
    /// Resets only the two counts to null, keeping level, frequency, masking and modulation; it is
    /// ignored when the point is read-only.
    /// </summary>
    public void Clear()
    {
      PresentationCount = default;
      DetectionCount = default;
    }
  }
}
