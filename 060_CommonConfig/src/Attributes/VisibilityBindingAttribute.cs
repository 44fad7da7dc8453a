using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// VisibilityBindingAttribute
    /// </summary>
    public class VisibilityBindingAttribute : Attribute
    {
        /// <summary>
        /// VisibilityBindingAttribute
        /// </summary>
        /// <param name="path"></param>
        public VisibilityBindingAttribute(String path)
        {
            this.Path = path;
        }
        /// <summary>
        /// Path
        /// </summary>
        public string Path { get; }
    }
}
