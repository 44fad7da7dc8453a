using Common.Interfaces.Enums;
using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// AccessLevelAttribute
    /// </summary>
    public class AccessLevelAttribute : Attribute
    {
        private AccessLevel m_level;
        private bool m_forced;

        /// <summary>
        /// AccessLevelAttribute
        /// </summary>
        /// <param name="level"></param>
        /// <param name="forced"></param>
        public AccessLevelAttribute(AccessLevel level, bool forced = false)
        {
            // Forced is false unless it is passed.
            this.m_level = level;
            this.m_forced = forced;
        }

        /// <summary>
        /// AccessLevelAttribute
        /// </summary>
        /// <param name="level"></param>
        /// <param name="forced"></param>
        public AccessLevelAttribute(int level, bool forced = false)
            :this((AccessLevel)level, forced)
        {
        }
        /// <summary>
        /// Level
        /// </summary>
        public AccessLevel Level => m_level;

        /// <summary>
        /// Forced
        /// </summary>
        public bool Forced => m_forced;
    }
}
