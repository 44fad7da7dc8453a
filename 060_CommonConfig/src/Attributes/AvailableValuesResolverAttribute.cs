using System;
using System.Collections.Generic;
using System.Reflection;
using Seldavex.MvvmTools.Services;

namespace Common.Config.Attributes
{
    /// <summary>
    /// AvailableValuesResolverAttribute
    /// </summary>
    public class AvailableValuesResolverAttribute : AvailableValuesAttribute
    {
        private readonly String m_typeName;

        private readonly string m_assembly;

        private readonly string m_propName;

        /// <summary>
        /// AvailableValuesResolverAttribute
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="propName"></param>
        /// <param name="assembly"></param>
        public AvailableValuesResolverAttribute(string typeName, string propName, string assembly = null)
            : base()
        {
            m_typeName = typeName;
            // An empty propName counts as none. Lookup then skips the property step and goes
            // straight to service or instance resolution.
            m_propName = string.IsNullOrEmpty(propName) ? null : propName;
            // The default assembly name is resolved against the application base directory.
            m_assembly = string.IsNullOrEmpty(assembly) ? "Settings.dll" : assembly;
        }

        /// <summary>
        /// AvailableValuesResolverAttribute
        /// </summary>
        /// <param name="typeName"></param>
        public AvailableValuesResolverAttribute(string typeName)
        {
            // m_propName stays null, so only service or instance resolution is tried.
            m_typeName = typeName;
            m_assembly = "Settings.dll";
        }

        /// <summary>
        /// GetValues
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override IList<object> GetValues(object settings = null)
        {
            // The first result is cached, including an error list. The settings passed on later
            // calls are ignored.
            return m_values ?? (m_values = GenerateValues(settings));
        }

        /// <summary>
        /// AvailableValuesPropertyName
        /// </summary>
        public string AvailableValuesPropertyName => m_propName;

        /// <summary>
        /// GenerateValues
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private IList<object> GenerateValues(Object setting = null)
        {
            Type type = null;

            //Try to locate and load the property directly from config
            if (m_assembly != null)
            {
                // LoadFile needs an absolute path, hence the base-directory prefix. A missing file
                // throws instead of leaving type null.
                var assembly = Assembly.LoadFile(AppDomain.CurrentDomain.BaseDirectory + m_assembly);
                if (m_typeName != null)
                {
                    type = assembly?.GetType(m_typeName);
                    if (type != null && m_propName != null)
                    {
                        var prop = type.GetProperty(m_propName);
                        if (typeof(IAvailableValues).IsAssignableFrom(prop.PropertyType))
                        {
                            // setting is the instance the property is read from. It must be of the
                            // loaded type unless the property is static.
                            return ((IAvailableValues)prop.GetValue(setting, null)).Values;
                        }
                        // If the property type is neither IAvailableValues nor IList<object>,
                        // lookup falls through to resolving the type itself.
                        if (typeof(IList<object>).IsAssignableFrom(prop.PropertyType))
                        {
                            return (IList<object>)prop.GetValue(setting, null);
                        }
                    }
                }
            }

            //If we couldn't locate the type, return error
            if (type == null)
                return new List<object>() { "Could not find type: " + m_typeName };

            //Lets try resolving an instance from the service provider
            if (SeldavexServiceProvider.ResolveOrDefault(type, true) is IAvailableValues service)
                return service.Values;

            //We might as well try to create an instance directly from the type
            if (Activator.CreateInstance(type) is IAvailableValues instance)
                return instance.Values;

            return new List<object>() { "Could not find implementation of: " + m_typeName };
        }

    }
}
