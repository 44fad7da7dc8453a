using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// UserSpecificAttribute
    /// </summary>
    public class UserSpecificAttribute : Attribute
    {
        /// <summary>
        /// UserSpecificAttribute
        /// </summary>
        public UserSpecificAttribute()
        {
        }
    }
}
