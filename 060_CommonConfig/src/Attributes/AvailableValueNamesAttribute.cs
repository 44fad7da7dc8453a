using System;
using System.Collections.Generic;

namespace Common.Config.Attributes
{
    /// <summary>
    /// AvailableValueNamesAttribute
    /// </summary>
    public class AvailableValueNamesAttribute : Attribute
    {
        /// <summary>
        /// AvailableValueNamesAttribute
        /// </summary>
        /// <param name="values"></param>
        public AvailableValueNamesAttribute(params string[] values)
        {
            // Copies the arguments. With none, Values is empty rather than null.
            Values = new List<string>(values);
        }

        /// <summary>
        /// Values
        /// </summary>
        public List<string> Values { get; }
    }

}
