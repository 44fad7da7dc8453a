/*
 * Supplies a setting's display text through DescriptionAttribute. The text is either the literal
 * string given or, with a resource type, the string stored under that text as a key. ParameterName
 * is set only by the two-string constructor and is null otherwise.
 */
using System;
using System.ComponentModel;
using System.Resources;

using LG = Localization.Suite.Config;
using GL = Localization.Suite.Global;

namespace Common.Config.Attributes
{
    /// <summary>
    /// LabelAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class LabelAttribute : DescriptionAttribute
    {
        /// <summary>
        /// LabelAttribute DescriptionAttribute
        /// </summary>
        /// <param name="description"></param>
        /// <param name="parameterName"></param>
        public LabelAttribute(string description, String parameterName)
            : base(description)
        {
            ParameterName = parameterName;
        }

        /// <summary>
        /// LabelAttribute
        /// </summary>
        /// <param name="description"></param>
        public LabelAttribute(string description)
            : base(description)
        {
            ParameterName = null;
        }

        /// <summary>
        /// LabelAttribute
        /// </summary>
        /// <param name="description"></param>
        /// <param name="resourceType"></param>
        public LabelAttribute(string description, Type resourceType) : base(LoadLocalizedData(description, resourceType))
        {
            ParameterName = null;
        }

        /// <summary>
        /// ParameterName
        /// </summary>
        public string ParameterName { get; }

        /// <summary>
        /// Runs as part of constructing the attribute, so the lookup uses the resource type's
        /// manager and the current UI culture at the time the attribute is read through reflection.
        /// </summary>
        private static string LoadLocalizedData(string key, Type resourceType)
        {
            ResourceManager resource = new ResourceManager(resourceType);
            // A key missing from the resources gives null, so the description becomes null rather
            // than the key itself.
            return resource.GetString(key);
        }
    }
}
