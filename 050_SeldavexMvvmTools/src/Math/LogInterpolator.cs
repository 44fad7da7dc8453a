using System;
using System.Linq;

namespace Seldavex.MvvmTools.Math
{
    /// <summary>
    /// Interpolates y linearly over log(x) between known points, given in ascending x; outside
    /// them the end values hold.
    /// </summary>
    public class LogInterpolator
    {
        private readonly double[] m_x;
        private readonly double[] m_y;

        public LogInterpolator(int[] x, double[] y) : this(x.Select(v => (double)v).ToArray(), y)
        {
        }

        public LogInterpolator(double[] x, double[] y)
        {
            m_x = x;
            m_y = y;
        }

        public double this[double x] => CalculateY(x, () => System.Math.Min(m_x.Length, m_y.Length), i => m_x[i], i => m_y[i]);

        /// <summary>
        /// y at <paramref name="x"/> from <paramref name="count"/> points read through the getters;
        /// NaN without points.
        /// </summary>
        public static double CalculateY(double x, Func<int> count, Func<int, double> getX, Func<int, double> getY)
        {
            int n = count();
            if (n == 0)
                return double.NaN;
            if (x <= getX(0))
                return getY(0);
            for (int i = 1; i < n; i++)
            {
                double x1 = getX(i);
                if (x <= x1)
                {
                    double x0 = getX(i - 1);
                    double y0 = getY(i - 1);
                    return y0 + (getY(i) - y0) * System.Math.Log(x / x0) / System.Math.Log(x1 / x0);
                }
            }
            return getY(n - 1);
        }
    }
}
