using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// TargetAttribute
    /// </summary>
    public class TargetAttribute : Attribute
    {
        /// <summary>
        /// TargetAttribute
        /// </summary>
        /// <param name="name"></param>
        public TargetAttribute(string name)
        {
            // The name is stored as given. Nothing here checks that it exists.
            this.Name = name;
        }
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; }
    }
}
