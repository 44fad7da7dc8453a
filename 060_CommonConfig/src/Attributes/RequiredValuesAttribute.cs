using System;
using System.Collections.Generic;

namespace Common.Config.Attributes
{
    /// <summary>
    /// RequiredValuesAttribute
    /// </summary>
    public class RequiredValuesAttribute : Attribute
    {
        /// <summary>
        /// RequiredValuesAttribute
        /// </summary>
        /// <param name="values"></param>
        public RequiredValuesAttribute(params object[] values)
        {
            Values = new List<object>(values);
        }

        /// <summary>
        /// RequiredValuesAttribute
        /// </summary>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <param name="stepSize"></param>
        public RequiredValuesAttribute(int start, int stop, int stepSize)
        {
            Values = new List<object>();
            // Inclusive while i <= stop: (10, 30, 10) gives 10, 20, 30. stepSize must be positive
            // or the loop never ends.
            for (int i = start; i <= stop; i += stepSize)
            {
                Values.Add(i);
            }
        }

        /// <summary>
        /// Values
        /// </summary>
        public List<object> Values { get; }
    }
}
