using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// DefaultUserLevel
    /// </summary>
    class DefaultUserLevel : Attribute
    {
        /// <summary>
        /// DefaultUserLevel
        /// </summary>
        /// <param name="userLevel"></param>
        public DefaultUserLevel(int userLevel)
        {
            // The class has no access modifier, so it is internal and only usable inside this
            // assembly.
            UserLevel = userLevel;
        }

        /// <summary>
        /// UserLevel
        /// </summary>
        public int UserLevel { get; }
    }
}
