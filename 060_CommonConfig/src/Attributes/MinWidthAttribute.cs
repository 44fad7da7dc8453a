using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// MinWidthAttribute
    /// </summary>
    public class MinWidthAttribute : Attribute
    {
        /// <summary>
        /// MinWidthAttribute
        /// </summary>
        /// <param name="minWidth"></param>
        public MinWidthAttribute(int minWidth)
        {
            // The width is stored as given. Zero or negative values are not rejected here.
            this.MinWidth = minWidth;
        }
        /// <summary>
        /// MinWidth
        /// </summary>
        public int MinWidth { get; }
    }
}
