using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// FormatAttribute
    /// </summary>
    public class FormatAttribute : Attribute
    {
        /// <summary>
        /// FormatAttribute
        /// </summary>
        /// <param name="format"></param>
        public FormatAttribute(string format)
        {
            // The format string is stored unchecked. Whoever applies it decides its meaning.
            this.Format = format;
        }
        /// <summary>
        /// Format
        /// </summary>
        public string Format { get; }
    }
}
