using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// EnabledBindingAttribute
    /// </summary>
    public class EnabledBindingAttribute : Attribute
    {
        /// <summary>
        /// EnabledBindingAttribute
        /// </summary>
        /// <param name="path"></param>
        public EnabledBindingAttribute(String path)
        {
            // The binding path is kept as a string. Nothing checks it here.
            this.Path = path;
        }
        /// <summary>
        /// Path
        /// </summary>
        public string Path { get; }
    }
}
