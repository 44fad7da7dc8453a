/*
 * Works out the choices offered for a named property of a settings object;
 * AvailableValuesConverter calls it for bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Config.Attributes;

namespace Common.Config.Helpers
{
    /// <summary>
    /// SettingsHelper
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// AvailableValues
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IList<Object> AvailableValues(Object obj, string name)
        {
            // A null object or an unknown property name gives this empty list rather than null.
            IList<Object> availableValues = new List<object>();

            if (obj == null)
                return availableValues;

            PropertyInfo prop = obj.GetType().GetProperty(name);
            if (prop == null)
                return availableValues;

            // An AvailableValuesAttribute takes priority, and its list is returned as it is,
            // without applying any exclusions.
            if (prop.IsDefined(typeof(AvailableValuesAttribute), true))
                availableValues = ((AvailableValuesAttribute)prop.GetCustomAttributes(typeof(AvailableValuesAttribute), true).First())?.GetValues(obj);
            else
            {
                // Otherwise an enum property offers every member of its type, while a non-enum
                // property without the attribute keeps the empty list.
                if (prop.PropertyType.IsEnum)
                    availableValues = Enum.GetValues(prop.PropertyType).Cast<object>().ToList();

                if (prop.IsDefined(typeof(ExcludedValuesAttribute), true))
                {
                    IList<object> removeValues = prop.GetCustomAttribute<ExcludedValuesAttribute>().GetValues(obj);

                    // Remove takes out only the first equal item; values absent from the list are
                    // ignored.
                    foreach (object remove in removeValues)
                        availableValues.Remove(remove);
                }
            }

            return availableValues;
        }
    }
}
