using Common.Interfaces.Enums;

namespace Common.Data.Helpers.Calc
{
  /// <summary>
  /// Speech-reception result. A null MaskingLevel means no masking was recorded.
  /// </summary>
  public class SrtScore
  {
    public SrtScore(double srtLevel, double score, double? maskingLevel = null)
    {
      Level = srtLevel;
      Score = score;
      MaskingLevel = maskingLevel;
    }

    public SrtScore(double srtLevel, double score, double? maskingLevel, AudStatus status)
      : this(srtLevel, score, maskingLevel)
    {
      Status = status;
    }

    public double Level { get; }
    public double? MaskingLevel { get; }
    public double Score { get; }
    public AudStatus Status { get; }

    /// <summary>
    /// How the score was worked out from the curve.
    /// </summary>
    public SrtCalculationMethod Method { get; set; }

    /// <summary>
    /// The number of words the score rests on, when known.
    /// </summary>
    public int? WordCount { get; set; }
  }
}
