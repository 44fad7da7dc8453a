using System;

namespace Common.Config.Attributes
{
    /// <summary>
    ///DateTimeValuesAttribute
    /// </summary>
    public class DateTimeValuesAttribute : Attribute
    {
        /// <summary>
        /// m_min
        /// </summary>
        protected readonly DateTime? m_min;
        /// <summary>
        /// m_max
        /// </summary>
        protected readonly DateTime? m_max;

        /// <summary>
        /// DateTimeValuesAttribute
        /// </summary>
        public DateTimeValuesAttribute()
        {
        }

        /// <summary>
        /// DateTimeValuesAttribute
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public DateTimeValuesAttribute(DateTime? min, DateTime? max)
        {
            // Either bound may be null. With the parameterless constructor both stay null.
            // DateTime? cannot be an attribute argument, so this overload can only be called from
            // code.
            this.m_min = min;
            this.m_max = max;
        }

        /// <summary>
        /// Min
        /// </summary>
        public DateTime? Min => m_min;

        /// <summary>
        /// Max
        /// </summary>
        public DateTime? Max => m_max;
    }
}
