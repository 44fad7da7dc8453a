using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// DefaultAttribute
    /// </summary>
    public class DefaultAttribute : Attribute
    {
        /// <summary>
        /// DefaultAttribute
        /// </summary>
        /// <param name="value"></param>
        public DefaultAttribute(Object value)
        {
            // The value is stored as given. Nothing checks it against the property type.
            this.Value = value;
        }

        /// <summary>
        /// Value
        /// </summary>
        public Object Value { get; }
    }
}
