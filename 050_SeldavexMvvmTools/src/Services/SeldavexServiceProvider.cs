using System;
using System.Collections.Generic;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Program-wide registry of services by type.
    /// </summary>
    public static class SeldavexServiceProvider
    {
        static readonly Dictionary<Type, object> s_services = new Dictionary<Type, object>();

        /// <summary>Registers <paramref name="service"/> as the service of type <typeparamref name="T"/>, replacing an earlier one; returns it</summary>
        public static T Register<T>(object service)
        {
            lock (s_services)
                s_services[typeof(T)] = (T)service;
            return (T)service;
        }

        /// <summary>Removes the service of type <typeparamref name="T"/></summary>
        public static void UnRegister<T>()
        {
            lock (s_services)
                s_services.Remove(typeof(T));
        }

        /// <summary>Removes <paramref name="service"/> under every type it is registered as</summary>
        public static void UnRegister(object service)
        {
            lock (s_services)
                foreach (var type in new List<Type>(s_services.Keys))
                    if (ReferenceEquals(s_services[type], service))
                        s_services.Remove(type);
        }

        /// <summary>The registered service of type <typeparamref name="T"/>; throws when none is</summary>
        public static T Resolve<T>()
        {
            lock (s_services)
                return s_services.TryGetValue(typeof(T), out object service) ? (T)service : throw new InvalidOperationException("No service registered for " + typeof(T).FullName);
        }

        /// <summary>The registered service of type <typeparamref name="T"/>, or its default when none is</summary>
        public static T ResolveOrDefault<T>()
        {
            lock (s_services)
                return s_services.TryGetValue(typeof(T), out object service) ? (T)service : default;
        }

        /// <summary>
        /// The service registered as <paramref name="type"/>, else (with <paramref name="includeAssignable"/>)
        /// the first one registered under another type that is a <paramref name="type"/>; else null
        /// </summary>
        public static object ResolveOrDefault(Type type, bool includeAssignable = false)
        {
            lock (s_services)
            {
                if (s_services.TryGetValue(type, out object service))
                    return service;
                if (includeAssignable)
                    foreach (var registered in s_services.Values)
                        if (type.IsInstanceOfType(registered))
                            return registered;
                return null;
            }
        }
    }
}
