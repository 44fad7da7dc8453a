/*
 * HIT curve data backed by an array of probe points. Its HFA calculation delegates to Calc, and
 * its clone gives the copy its own point array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common.Data.Helpers.Calc;
using Common.Interfaces;
using Common.Interfaces.Core.Common;

namespace Common.Data.Hit.Common
{
    public class HitProbeCurveData : BaseHitCurveData
    {
        protected ProbePoint[] m_points;
        public HitProbeCurveData()
        {
        }

        public HitProbeCurveData(ProbePoint[] points)
        {
            // Stores the given array as is, without copying it and without raising a change
            // notification.
            m_points = points;
        }

        public ProbePoint[] Points
        {
            get { return m_points; }
            set
            {
                m_points = value;
                OnPropertyChanged("Points");
            }
        }

        public double? CalculateHfa(IEnumerable<int> hfaFrequencies, ProbePoint.Type pointType)
        {
            // Returns null instead of calculating when either input is missing.
            if (hfaFrequencies == null || Points == null)
            {
                return null;
            }

            return Calc.CalculateHfa(hfaFrequencies, Points, pointType);
        }

        public override object Clone()
        {
            var newData = (HitProbeCurveData) base.Clone();
            if (m_points != null)
            {
                // Array.Clone gives the copy a separate array, so replacing an element in one
                // curve leaves the other unchanged. Assigning through Points also raises its
                // notification on the copy.
                newData.Points = (ProbePoint[]) m_points.Clone();
            }

            return newData;
        }
    }
}
