/*
 * Windowed average over 16 frames of plain dB values, taken in the amplitude domain: each value
 * passes through Calc.Db2Amp before it is summed, and the mean goes back through Calc.Amp2Db.
 */
namespace Common.Data.Helpers.Calc;

public class LtasDb : GenericLtas<double, double>
{
	protected override double[] CreatePoints(int length) => new double[length];
	protected override double[] CreateSumPoints(int length) => new double[length];

	protected override void Copy(ref double toPoint, ref double fromPoint) => toPoint = Calc.Db2Amp(fromPoint);

	protected override void Add(ref double toPoint, ref double fromPoint) => toPoint += Calc.Db2Amp(fromPoint);

	protected override void Subtract(ref double toPoint, ref double fromPoint) => toPoint -= Calc.Db2Amp(fromPoint);

	protected override void Average(ref double point, ref double sum, double divisor)	
	{
		point = Calc.Amp2Db(sum / divisor);		
	}
	
	public LtasDb() : base(16)
	{	}
}
