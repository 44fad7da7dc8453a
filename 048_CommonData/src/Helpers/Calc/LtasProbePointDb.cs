/*
 * Windowed average over 16 frames of ProbePoint arrays, averaging Input and Output independently
 * in the amplitude domain and converting each mean back to dB.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc;

public class LtasProbePointDb : GenericLtas<ProbePoint, LtasProbePointDb.SumPoint>
{
	/// <summary>
	/// Running sums for one point: i holds the summed amplitudes of Input and o those of Output,
	/// and both stay linear until Average divides and converts them.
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
		toPoint.i = Calc.Db2Amp(fromPoint.Input);
		toPoint.o = Calc.Db2Amp(fromPoint.Output);
	}
	
	protected override void Add(ref SumPoint toPoint, ref ProbePoint fromPoint)
	{
		toPoint.i += Calc.Db2Amp(fromPoint.Input);
		toPoint.o += Calc.Db2Amp(fromPoint.Output);
	}
	
	protected override void Subtract(ref SumPoint toPoint, ref ProbePoint fromPoint)
	{
		toPoint.i -= Calc.Db2Amp(fromPoint.Input);
		toPoint.o -= Calc.Db2Amp(fromPoint.Output);
	}	

	protected override void Average(ref ProbePoint point, ref SumPoint sumPoint, double divisor)
	{
		point.Input  = Calc.Amp2Db(sumPoint.i/divisor);
		point.Output = Calc.Amp2Db(sumPoint.o/divisor);
	}
    
	public LtasProbePointDb() : base(16)
	{	}
}
