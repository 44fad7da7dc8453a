using System;
using System.Collections.Generic;

namespace Common.Config.Attributes
{
    /// <summary>
    /// AvailableValuesAttribute
    /// </summary>
    public class AvailableValuesAttribute : Attribute
    {
        /// <summary>
        /// m_values
        /// </summary>
        protected IList<object> m_values;
        /// <summary>
        /// m_min
        /// </summary>
        protected readonly double? m_min;
        /// <summary>
        /// m_max
        /// </summary>
        protected readonly double? m_max;

        /// <summary>
        /// AvailableValuesAttribute
        /// </summary>
        public AvailableValuesAttribute()
        {
        }

        /// <summary>
        /// AvailableValuesAttribute
        /// </summary>
        /// <param name="values"></param>
        public AvailableValuesAttribute(params object[] values)
        {
            // Copies the arguments. Min and Max stay null for a fixed list.
            this.m_values = new List<object>(values);
        }

        /// <summary>
        /// AvailableValuesAttribute
        /// </summary>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="step"></param>
        public AvailableValuesAttribute(int start, int stop, int step)
        {
            // The range includes stop only when a step lands on it. (0, 10, 5) gives 0, 5, 10 and
            // (0, 10, 3) gives 0, 3, 6, 9. step must be positive or the loop never ends.
            this.m_min = start;
            this.m_max = stop;
            m_values = new List<object>();
            for (int i = start; i <= stop; i += step)
            {
                m_values.Add(i);
            }
        }

        /// <summary>
        /// AvailableValuesAttribute
        /// </summary>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="step"></param>
        public AvailableValuesAttribute(double start, double stop, double step)
        {
            this.m_min = start;
            this.m_max = stop;
            // Values are built by repeated addition. (0, 1, 0.1) gives entries such as
            // 0.30000000000000004 rather than exact tenths.
            m_values = new List<object>();
            for (double i = start; i <= stop; i += step)
            {
                m_values.Add(i);
            }
        }

        /// <summary>
        /// AvailableValuesAttribute
        /// </summary>
        /// <param name="objects"></param>
        public AvailableValuesAttribute(List<object> objects)
        {
            // Keeps the caller's list itself, so later changes to it show up in Values.
            this.m_values = objects;
        }
        /// <summary>
        /// Values
        /// </summary>
        public IList<object> Values => m_values;

        /// <summary>
        /// GetValues
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public virtual IList<object> GetValues(object settings = null)
        {
            // The base version ignores settings. Subclasses override this to compute values.
            return m_values;
        }

        /// <summary>
        /// Min
        /// </summary>
        public double? Min => m_min;

        /// <summary>
        /// Max
        /// </summary>
        public double? Max => m_max;
    }
}
