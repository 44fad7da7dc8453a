/*
 * Maps an Mpo level to one of three fixed display colors.
 */
using System.Windows.Media;

namespace Common.Data.Rem.Mpo
{
  // Display colors for Mpo curves, chosen by level
  public static class MpoCurveData
  {
    private static readonly Color[] MpoColors = new[]
    {
      Color.FromRgb(164, 0, 72),
      Color.FromRgb(128, 0, 64),
      Color.FromRgb(100, 0, 72)
    };

    /// <summary>
    /// Thresholds are tested from the top: 92 gives the first color, 87 the second, and anything
    /// below 85 the third.
    /// </summary>
    public static Color GetMpoColor(double level) =>
      level >= 90 ? MpoColors[0] : level >= 85 ? MpoColors[1] : MpoColors[2];
  }

}
