using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// AvailableValuesPropertyAttribute
    /// </summary>
    public class AvailableValuesPropertyAttribute : Attribute
    {
        /// <summary>
        /// AvailableValuesPropertyAttribute
        /// </summary>
        /// <param name="propertyName"></param>
        public AvailableValuesPropertyAttribute(string propertyName)
        {
            // Stores only the name. Reading the named property is left to the code that reads this
            // attribute.
            this.PropertyName = propertyName;
        }

        /// <summary>
        /// PropertyName
        /// </summary>
        public String PropertyName { get; }
    }
}
