/*
 * Windowed average over 16 frames of ProbePoint arrays, taking the plain arithmetic mean of Input
 * and of Output with no dB conversion.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc;

public class LtasProbePointLinear : GenericLtas<ProbePoint, LtasProbePointLinear.SumPoint>
{
	/// <summary>
	/// Running sums for one point, i for Input and o for Output, divided by the frame count in
	/// Average.
	/// </summary>
	public struct SumPoint
	{
		internal double i;
		internal double o;
	}

	protected override ProbePoint[] CreatePoints(int length) => new ProbePoint[length];
	protected override SumPoint[] CreateSumPoints(int length) => new SumPoint[length];

	protected override void Copy(ref SumPoint toPoint, ref ProbePoint fromPoint)
	{
		toPoint.i = fromPoint.Input;
		toPoint.o = fromPoint.Output;
	}
	
	protected override void Add(ref SumPoint toPoint, ref ProbePoint fromPoint)
	{
		toPoint.i += fromPoint.Input;
		toPoint.o += fromPoint.Output;
	}
	
	protected override void Subtract(ref SumPoint toPoint, ref ProbePoint fromPoint)
	{
		toPoint.i -= fromPoint.Input;
		toPoint.o -= fromPoint.Output;
	}

	protected override void Average(ref ProbePoint point, ref SumPoint sumPoint, double divisor)	
	{
		point.Input	 = sumPoint.i/divisor;
		point.Output = sumPoint.o/divisor;
	}
    
	public LtasProbePointLinear() : base(16)
	{	}
}
