/*
 * Smooths successive point arrays recursively. The first array, or one whose length differs, is
 * copied as the new state, and each later array is folded into that state point by point through a
 * supplied delegate weighted by Alpha. The four subclasses supply delegates that take the newest
 * Frequency and blend the levels in dB or linearly through Calc.
 */
using System.Runtime.CompilerServices;

using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Data.Helpers.Calc;

public class PointAverager<T>
{
	private readonly AverageAction<T> m_averageProc;

	public PointAverager(AverageAction<T> action, double alpha = 0.5)
	{
		Alpha = alpha;
		m_averageProc = action;
	}

	public double Alpha { get; set; }

	public double Number 
	{ 
		// Number is the reciprocal of Alpha, e.g. Alpha 0.25 gives 4 and Number 4 sets Alpha to
		// 0.25; zero on either side maps to 1 so nothing is divided by zero.
		get => Alpha == 0.0 ? 1.0 : 1.0 / Alpha;
		set => Alpha = value == 0.0 ? 1.0 : 1.0 / value;
	}

	public int Count { get; private set; }
	public T[] Points { get; private set; }


	public static implicit operator T[] (PointAverager<T> averager) => averager.Points;


	public void Reset()
	{
		Count	= 0;
		Points	= null;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public T[] Average(T[] newPoints)
	{
		// A null frame changes nothing: the current state, possibly null, is returned and Count is
		// not advanced.
		if (newPoints == null)
			return Points;
		
		if (Points == null || Points.Length != newPoints.Length)
		{
			Points = new T[newPoints.Length];
			for(int n = 0; n < newPoints.Length; ++n)
			{
				Points[n] = newPoints[n];	
			}
		}
		else
		{
			for(int n = 0; n < newPoints.Length; ++n)
			{
				// The delegate writes the blend into the stored point, so every call after seeding
				// returns the same array instance.
				m_averageProc(ref newPoints[n], ref Points[n], Alpha);	
			}
		}

		++Count;

		return Points;
	}


}

public class ProbePointDbAverager : PointAverager<ProbePoint>
{
	public ProbePointDbAverager(double alpha = 1) : base((ref ProbePoint newValue, ref ProbePoint oldValue, double alpha) =>
	{
		oldValue.Frequency	= newValue.Frequency;
		oldValue.Input		= Calc.AverageDb(newValue.Input , oldValue.Input, alpha);
		oldValue.Output		= Calc.AverageDb(newValue.Output, oldValue.Output, alpha);
	}, alpha)
	{	}
}

public class ProbePointLinearAverager : PointAverager<ProbePoint>
{
	public ProbePointLinearAverager(double alpha = 1) : base((ref ProbePoint newValue, ref ProbePoint oldValue, double alpha) =>
	{
		oldValue.Frequency	= newValue.Frequency;
		oldValue.Input		= Calc.AverageLinear(newValue.Input , oldValue.Input, alpha);
		oldValue.Output		= Calc.AverageLinear(newValue.Output, oldValue.Output, alpha);
	}, alpha)
	{	}
}

public class GainPointDbAverager : PointAverager<GainPoint>
{
	public GainPointDbAverager(double alpha = 1) : base((ref GainPoint newValue, ref GainPoint oldValue, double alpha) =>
	{
		oldValue.Frequency	= newValue.Frequency;
		oldValue.Gain	    = Calc.AverageDb(newValue.Gain, oldValue.Gain, alpha);
	}, alpha)
	{	}
}

public class GainPointLinearAverager : PointAverager<GainPoint>
{
	public GainPointLinearAverager(double alpha = 1) : base((ref GainPoint newValue, ref GainPoint oldValue, double alpha) =>
	{
		oldValue.Frequency	= newValue.Frequency;
		oldValue.Gain	    = Calc.AverageLinear(newValue.Gain, oldValue.Gain, alpha);
	}, alpha)
	{	}
}
