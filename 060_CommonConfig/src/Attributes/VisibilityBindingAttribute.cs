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

        /// <summary>
        /// Shown by two settings joined by an expression such as "x and y" (x the first path).
        /// </summary>
        public VisibilityBindingAttribute(string path1, string path2, string expression)
        {
            this.Paths = new[] { path1, path2 };
            this.Expression = expression;
        }

        /// <summary>
        /// Paths of an expression binding; null for a single path.
        /// </summary>
        public string[] Paths { get; }

        public string Expression { get; }

        /// <summary>
        /// Shown when the single path is false.
        /// </summary>
        public bool Inversed { get; set; }
    }
}
