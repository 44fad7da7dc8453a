/*
 * Specialises PointAverager for GainPoint by supplying the per-point update. The update always
 * overwrites the stored frequency with the new one, and folds the new gain into the stored gain
 * through Calc.AverageDb using the weight passed as a (alpha, default 1.0).
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{
  public class GainPointAverager : PointAverager<GainPoint>
  {
    public GainPointAverager(double alpha = 1.0) : base(action: (ref GainPoint newValue, ref GainPoint oldValue, double a) =>
                                                                 {
                                                                   oldValue.Frequency = newValue.Frequency;
                                                                   oldValue.Gain = Calc.AverageDb(newValue.Gain, oldValue.Gain, a);
                                                                 },
                                                      alpha: alpha) { }
  }
}
