using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// IndexAttribute
    /// </summary>
    public class IndexAttribute : Attribute
    {
        /// <summary>
        /// IndexAttribute
        /// </summary>
        /// <param name="index"></param>
        public IndexAttribute(int index)
        {
            // The index is stored as given. Duplicates and negative numbers are not rejected.
            this.Index = index;
        }
        /// <summary>
        /// Index
        /// </summary>
        public int Index { get; }
    }
}
