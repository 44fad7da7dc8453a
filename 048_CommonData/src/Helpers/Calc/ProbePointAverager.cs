/*
 * Specialises PointAverager for ProbePoint. Its update copies the new frequency onto the stored
 * point. It then folds Input and Output separately into the stored values through Calc.AverageDb,
 * each with the same weight a taken from alpha (default 1.0).
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{
  public class ProbePointAverager : PointAverager<ProbePoint>
  {
    public ProbePointAverager(double alpha = 1.0) : base(action: (ref ProbePoint newValue, ref ProbePoint oldValue, double a) =>
                                                                   {
                                                                     oldValue.Frequency = newValue.Frequency;
                                                                     oldValue.Input = Calc.AverageDb(newValue.Input, oldValue.Input, a);
                                                                     oldValue.Output = Calc.AverageDb(newValue.Output, oldValue.Output, a);
                                                                   },
                                                        alpha: alpha) { }
  }
}
