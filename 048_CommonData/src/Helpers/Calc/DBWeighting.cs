using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;

using Common.Interfaces.Enums;
using Common.Interfaces.Core.Common;


namespace Common.Data.Helpers.Calc;

/// <summary>
/// Core class to handle A and C weighting
/// </summary>
/// <remarks>
/// This class can be used to apply A or C weighting to the supplied points of any kind as long as they provide:
/// * A Frequency (int)
/// * Gain
/// Every raw value gain is just added to the initial value.
/// </remarks>
public class DBWeighting
{
	private WeightingType m_type;
	private IList<GainPoint> m_gains;


	public DBWeighting(WeightingType type = WeightingType.Undefined)
	{
		m_type = type; 
	}


	public WeightingType Type
	{
		get => m_type; 
		set
		{ 
			m_type = value;
			// Dropping the cached gains makes the next Process rebuild them for the new type.
			m_gains = null;
		}
	}

	// Proc that applies weighing to the supplied points (usually a linear input)
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Process(ProbePoint[] points)
	{
		if (!IsValid(points))
			return;

		for(int n = 0; n < points.Length; ++n)
		{
			// Gains are matched by index, not frequency, so the cache holds only while the point
			// frequencies keep the same order as when it was built.
			var w = m_gains[n].Gain;
			points[n].Input  += w;
			points[n].Output += w;
		}		
	}

	// Proc that applies weighing to the supplied points using a supplied DB -> Point setter
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Process<TPoint>(TPoint[] points, Action<int,double> setValuePredicate) where TPoint : IProbePoint
	{
		if (!IsValid(points))
			return;

		for(int n = 0; n < points.Length; ++n)
		{
			setValuePredicate(n, m_gains[n].Gain);
		}

	}
    
    
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool IsValid<TPoint>(TPoint[] points) where TPoint : IProbePoint
	{
		if (m_type == WeightingType.Undefined)
			return false;

		if (points == null || points.Length == 0)
			return false;

		// The cache is rebuilt only when the point count changes. A new set of frequencies with
		// the same count reuses the old gains.
		if (m_gains == null || m_gains.Count != points.Length)
		{
			Init(points.Select(x => x.Frequency));
		}

		return true;
	}
    
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void Init(IEnumerable<int> frequencies)
	{
		m_gains = new List<GainPoint>();
		foreach(var freq in frequencies)
		{
			m_gains.Add(new GainPoint(freq, CalcWeight(m_type, freq)));
		}

	}
    

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static double CalcWeight(WeightingType type, int frequency)
	{
		// From: https://en.wikipedia.org/wiki/A-weighting
		double f = (double)frequency;
		// This is the square of 12194 Hz, the upper pole shared by the A, B and C curves.
		double f2 = 1.48693636e+8;
    
		double f_2 = f * f;
		double f_4 = f_2 * f_2;
    
		switch(type)
		{
			case WeightingType.A:
			// Any type without its own case, None included, falls back to A weighting.
			default:
			{
				double v = f_4;
				double w = (f_2 + 424.36) * (f_2 + f2) * Math.Sqrt((f_2 + 11599.29) * (f_2 + 544496.41));
				// The +2.0, +0.17 and +0.06 offsets normalise each curve to about 0 dB at 1 kHz.
				return 2.0 + Calc.Amp2Db(f2 * v/ w);
			}
			case WeightingType.B:
			{
				double f_3 = f * f_2;
				return 0.17 + Calc.Amp2Db( f2 * f_3 / (((f_2 + 424.36) * (f_2 + f2)) * Math.Sqrt(f_2 + 25122.25)) );
			}
			case WeightingType.C:
				return 0.06 + Calc.Amp2Db( f2 * f_2 / ((f_2 + 424.36) * (f_2 + f2)) );
			case WeightingType.Z:
				return 0.0;
		}
	}


}
