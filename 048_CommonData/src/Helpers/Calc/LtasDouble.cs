/*
 * Windowed average over 16 frames of plain double values, summed and divided as they stand with no
 * unit conversion, so the result is the arithmetic mean of the frames in the window.
 */
namespace Common.Data.Helpers.Calc;

public class LtasDouble : GenericLtas<double, double>
{
	protected override double[] CreatePoints(int length) => new double[length];
	protected override double[] CreateSumPoints(int length) => new double[length];

	protected override void Copy(ref double toPoint, ref double fromPoint) => toPoint = fromPoint;

	protected override void Add(ref double toPoint, ref double fromPoint) => toPoint += fromPoint;

	protected override void Subtract(ref double toPoint, ref double fromPoint) => toPoint -= fromPoint;

	
	protected override void Average(ref double point, ref double sum, double divisor)	
	{
		point = sum / divisor;		
	}
	
	public LtasDouble() : base(16)
	{	}
}
