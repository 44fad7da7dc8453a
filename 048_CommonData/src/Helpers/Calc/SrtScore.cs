namespace Common.Data.Helpers.Calc
{
  /// <summary>
  /// Immutable speech-reception result. A null MaskingLevel means no masking was recorded.
  /// </summary>
  public class SrtScore
  {
    public SrtScore(double srtLevel, double score, double? maskingLevel = null)
    {
      Level = srtLevel;
      Score = score;
      MaskingLevel = maskingLevel;
    }

    public double Level { get; }
    public double? MaskingLevel { get; }
    public double Score { get; }
  }
}
