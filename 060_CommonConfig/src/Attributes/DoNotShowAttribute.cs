/*
 * Marks a setting as hidden, either always or depending on a bool property of the settings object.
 * DoNotShow finds that property by name through reflection and compares its value with the
 * expected condition.
 */
using System;
using System.Reflection;

namespace Common.Config.Attributes
{
    /// <summary>
    /// DoNotShowAttribute
    /// </summary>
    public class DoNotShowAttribute : Attribute
    {
        private readonly string m_propName;
        private readonly bool m_condition;

        /// <summary>
        /// DoNotShowAttribute
        /// </summary>
        public DoNotShowAttribute()
        {
        }

        /// <summary>
        /// DoNotShowAttribute
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="condition"></param>
        public DoNotShowAttribute(string propertyName, bool condition = true)
        {
            this.m_propName = propertyName;
            this.m_condition = condition;
        }
        /// <summary>
        /// DoNotShow
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool DoNotShow(object settings)
        {
            // With no settings object or no property name, the setting counts as hidden. The
            // parameterless constructor always leads here.
            if (settings == null || String.IsNullOrEmpty(m_propName))
                return true;
            PropertyInfo prop = settings.GetType().GetProperty(m_propName);
            // A missing property reads as false, so with the default condition of true the setting
            // is then shown; with condition true and the property true, it is hidden.
            bool condition = prop == null ? false : (bool)prop.GetValue(settings);
            return condition == m_condition;
        }
    }
}
