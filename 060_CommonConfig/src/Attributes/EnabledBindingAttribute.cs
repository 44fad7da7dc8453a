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

        /// <summary>
        /// Paths joined by <see cref="Expression"/> such as "x and y" (x the first path); when set,
        /// they replace Path.
        /// </summary>
        public string[] Paths { get; set; }

        public string Expression { get; set; }

        /// <summary>
        /// Enabled when the single path is false.
        /// </summary>
        public bool Inversed { get; set; }
    }
}
