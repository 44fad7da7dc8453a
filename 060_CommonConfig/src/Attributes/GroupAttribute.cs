using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// GroupAttribute
    /// </summary>
    public class GroupAttribute : Attribute
    {
        /// <summary>
        /// GroupAttribute
        /// </summary>
        /// <param name="name"></param>
        public GroupAttribute(String name)
        {
            // The name is stored exactly as given.
            this.Name = name;
        }

        /// <summary>
        /// Name
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// A property of the settings whose value names the group; when it is not set or gives null,
        /// Name does.
        /// </summary>
        public string PropertyName { get; set; }
    }
}
