using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// MinHeightAttribute
    /// </summary>
    public class MinHeightAttribute : Attribute
    {
        /// <summary>
        /// MinHeightAttribute
        /// </summary>
        /// <param name="minHeight"></param>
        public MinHeightAttribute(int minHeight)
        {
            // The height is stored as given. Zero or negative values are not rejected here.
            this.MinHeight = minHeight;
        }
        /// <summary>
        /// MinHeight
        /// </summary>
        public int MinHeight { get; }
    }
}
