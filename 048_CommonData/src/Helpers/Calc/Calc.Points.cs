using System;
using System.Collections.Generic;
using System.Linq;

using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{
  public static partial class Calc
  {
    /// <summary>
    /// The points from <paramref name="firstFrequency"/> to <paramref name="lastFrequency"/>, both included.
    /// </summary>
    public static ProbePoint[] Trim(ProbePoint[] points, int firstFrequency, int lastFrequency)
    {
      return points?.Where(p => p.Frequency >= firstFrequency && p.Frequency <= lastFrequency).ToArray();
    }

    /// <summary>
    /// The value at <paramref name="frequency"/>, interpolated over log frequency between the points
    /// (ascending); null outside them.
    /// </summary>
    public static double? FindPoint<TPoint>(IList<TPoint> points, int frequency, Func<int, double> valuePredicate)
      where TPoint : IFrequencyPoint
      => FindPoint(points?.Count ?? 0, frequency, i => points[i].Frequency, valuePredicate, true);

    /// <summary>
    /// The mean of the values of the points from <paramref name="minFreq"/> to <paramref name="maxFreq"/>
    /// (0: no bound); 0 without points.
    /// </summary>
    public static double CalcMean<TPoint>(TPoint[] points, Func<int, double> valuePredicate, int minFreq = 0, int maxFreq = 0)
      where TPoint : IFrequencyPoint
      => CalcStdDev(points, valuePredicate, minFreq, maxFreq).average;

    /// <summary>
    /// The mean and the standard deviation of the values of the points from <paramref name="minFreq"/>
    /// to <paramref name="maxFreq"/> (0: no bound); zeros without points.
    /// </summary>
    public static (double average, double rms) CalcStdDev<TPoint>(TPoint[] points, Func<int, double> valuePredicate, int minFreq = 0, int maxFreq = 0)
      where TPoint : IFrequencyPoint
    {
      var values = Enumerable.Range(0, points?.Length ?? 0)
        .Where(i => (minFreq == 0 || points[i].Frequency >= minFreq) && (maxFreq == 0 || points[i].Frequency <= maxFreq))
        .Select(valuePredicate)
        .ToList();
      if (values.Count == 0)
        return (0, 0);
      var average = values.Average();
      return (average, Math.Sqrt(values.Sum(v => (v - average) * (v - average)) / values.Count));
    }
  }
}
