/*
 * Windowed average over 16 frames of GainPoint arrays, taking the plain arithmetic mean of Gain.
 * Only Gain is written back, and Frequency keeps whatever the output array held when it was seeded
 * from the first frame.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc;

public class LtasGainPointLinear : GenericLtas<GainPoint, double>
{
	protected override GainPoint[] CreatePoints(int length) => new GainPoint[length];
	protected override double[] CreateSumPoints(int length) => new double[length];

	protected override void Copy(ref double toPoint, ref GainPoint fromPoint)
	{
		toPoint = fromPoint.Gain;
	}
	
	protected override void Add(ref double toPoint, ref GainPoint fromPoint)
	{
		toPoint += fromPoint.Gain;
	}
	
	protected override void Subtract(ref double toPoint, ref GainPoint fromPoint)
	{
		toPoint -= fromPoint.Gain;
	}

	protected override void Average(ref GainPoint point, ref double sum, double divisor)
	{
		point.Gain = sum/divisor;
	}
    
	public LtasGainPointLinear() : base(16)
	{	}
}
