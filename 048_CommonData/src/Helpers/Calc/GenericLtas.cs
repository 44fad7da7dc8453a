/*
 * Keeps a sliding-window average over the last AverageCount frames of equal-length point arrays.
 * Process stores a copy of each frame and keeps a running sum per point, subtracting the oldest
 * frame when the window overflows, so a call costs one add and at most one subtract per point.
 * Subclasses pick the point and sum types and how values enter and leave the sum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Seldavex.MvvmTools.Helpers.Implementations;

using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc;

public abstract class GenericLtas<TPoint, TSumPoint> : PropertyChangeHelper
{
	private int m_averageCount;

	private readonly Queue<TPoint[]> m_measurements = new Queue<TPoint[]>();
	private TSumPoint[] m_sum;
	private TPoint[] m_points;


	public GenericLtas(int averageCount = 16)
	{
		m_averageCount = averageCount;
	}

	public double AverageCount
	{
		get => m_averageCount;
		set
		{
			// Fractional counts are rounded, e.g. 2.5 becomes 3; a real change clears the output
			// so the next Process reseeds the window.
			int newAverageCount = (int)Math.Round(value, MidpointRounding.AwayFromZero);
            if (newAverageCount == m_averageCount)
				return;

			m_averageCount = newAverageCount;
			Reset();

			OnPropertyChanged("AverageCount");
		}
	}

	public void Reset()
	{
		m_points = null;
	}

	public int Count => m_measurements.Count;
    
	public TPoint[] Points => m_points;
    

	protected abstract TPoint[] CreatePoints(int length);
	protected abstract TSumPoint[] CreateSumPoints(int length);

	protected abstract void Copy(ref TSumPoint toPoint, ref TPoint fromPoint);
	protected abstract void Add(ref TSumPoint toPoint, ref TPoint fromPoint);
	protected abstract void Subtract(ref TSumPoint toPoint, ref TPoint fromPoint);
	
	protected abstract void Average(ref TPoint point, ref TSumPoint sumPoint, double divisor);
    
	public TPoint[] Process(TPoint[] points)
	{
		// With a window of one or less the input array is returned unchanged and no state is kept.
		if (m_averageCount <= 1)
			return points;

		if (m_points == null || m_points.Length != points.Length)
		{
			m_points = CreatePoints(points.Length);
			points.CopyTo(m_points, 0);

			m_measurements.Clear();
			m_measurements.Enqueue(points.ToArray());

			m_sum = CreateSumPoints(points.Length);		
			for(int n = 0; n < points.Length; ++n)
			{
				Copy(ref m_sum[n], ref points[n]);	
			}		
		}
		else
		{
			m_measurements.Enqueue(points.ToArray());
            
			// E.g. with a window of 3, the fourth frame makes the queue hold 4, the oldest is
			// removed, and the divisor is 3.
			if (m_measurements.Count > m_averageCount)
			{
				var remove = m_measurements.Dequeue();
				for(int n = 0; n < remove.Length; ++n)
				{
					Subtract(ref m_sum[n], ref remove[n]);	
				}
			}
            
			var avg = (double)m_measurements.Count;
			for(int n = 0; n < points.Length; ++n)
			{
				Add(ref m_sum[n], ref points[n]);
				Average(ref m_points[n], ref m_sum[n], avg);
			}
		}

		
		return m_points;
	}
}
