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

        /// <summary>Registers <paramref name="service"/> as the service of type <typeparamref name="T"/>, replacing an earlier one</summary>
        public static void Register<T>(T service)
        {
            lock (s_services)
                s_services[typeof(T)] = service;
        }

        /// <summary>The registered service of type <typeparamref name="T"/>, or its default when none is</summary>
        public static T ResolveOrDefault<T>()
        {
            lock (s_services)
                return s_services.TryGetValue(typeof(T), out object service) ? (T)service : default;
        }
    }
}
