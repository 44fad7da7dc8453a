/*
 * Windowed average over 16 frames of GainPoint arrays where only Gain is averaged, in the
 * amplitude domain through Calc.Db2Amp and Calc.Amp2Db. Frequency keeps whatever the output array
 * held when it was seeded from the first frame.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc;

public class LtasGainPointDb : GenericLtas<GainPoint, double>
{
	protected override GainPoint[] CreatePoints(int length) => new GainPoint[length];
	protected override double[] CreateSumPoints(int length) => new double[length];

	protected override void Copy(ref double toPoint, ref GainPoint fromPoint)
	{
		toPoint = Calc.Db2Amp(fromPoint.Gain);
	}
	
	protected override void Add(ref double toPoint, ref GainPoint fromPoint)
	{
		toPoint += Calc.Db2Amp(fromPoint.Gain);
	}
	
	protected override void Subtract(ref double toPoint, ref GainPoint fromPoint)
	{
		toPoint -= Calc.Db2Amp(fromPoint.Gain);
	}

	protected override void Average(ref GainPoint point, ref double sum, double divisor)
	{
		point.Gain = Calc.Amp2Db(sum/divisor);
	}
    
	public LtasGainPointDb() : base(16)
	{	}
}
