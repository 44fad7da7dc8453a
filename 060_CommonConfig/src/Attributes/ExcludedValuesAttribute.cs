/*
 * Lists values to drop from a setting's choices. They are given either directly or as the name of
 * a property on the settings object whose value is enumerable. GetValues reads that property once
 * and caches the result, so later calls ignore their settings argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Common.Config.Attributes
{
    /// <summary>
    /// ExcludedValuesAttribute
    /// </summary>
    public class ExcludedValuesAttribute : Attribute
    {
        /// <summary>
        /// Filled by the values constructor; for the property form it stays null until the first
        /// GetValues call fills it.
        /// </summary>
        private IList<object> m_values;
        private readonly string m_propName;

        /// <summary>
        /// ExcludedValuesAttribute
        /// </summary>
        /// <param name="propName"></param>
        public ExcludedValuesAttribute(string propName)
        {
            m_propName = propName;
        }

        /// <summary>
        /// ExcludedValuesAttribute
        /// </summary>
        /// <param name="values"></param>
        public ExcludedValuesAttribute(params object[] values)
        {
            m_values = new List<object>(values);
        }

        private IList<object> GenerateValues(object setting)
        {
            // Without a property name there is nothing to read, so null is returned.
            if (m_propName == null)
                return null;
            Type type = setting.GetType();
            var prop = type.GetProperty(m_propName);
            if (prop == null)
            {
                // A name that matches no public property of the settings object's type is an
                // error, not an empty list.
                throw new Exception("Property " + m_propName + " not found on object " + type.Name);
            }
            var values = prop.GetValue(setting, null);
            // A null property value gives null; otherwise every element is copied into a new list
            // of objects.
            return ((IEnumerable)values)?.Cast<object>().ToList();
        }

        /// <summary>
        /// GetValues
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public IList<object> GetValues(Object setting)
        {
            return m_values ?? (m_values = GenerateValues(setting));
        }
    }
}
