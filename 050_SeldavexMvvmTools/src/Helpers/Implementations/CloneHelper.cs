namespace Seldavex.MvvmTools.Helpers.Implementations
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Marks a property that the clone and copy methods leave untouched on the target.
    /// </summary>
    public class CloneIgnoreAttribute : Attribute
    {
        public CloneIgnoreAttribute() { }
    }

    /// <summary>
    /// Also skipped by the clone and copy methods, leaving the property for the caller to set.
    /// </summary>
    public class CustomCloneAttribute : Attribute
    {
        public CustomCloneAttribute() { }
    }

    public static class CloneHelper
    {

        /// <summary>
        /// Creates a clone of the source object and ram assigns all properties.
        /// Supports types that implement ICloneable or have a copy constructor.
        /// </summary>
        public static T Clone<T>(T source)
        {
            return (T)CloneObject(source);
        }


        /// <summary>
        /// Clones an object into an existing target object instance
        /// </summary>
        public static T Clone<T>(T source, T target)
        {
            return (T)CloneObject(source, target);
        }


        /// <summary>
        /// Creates a clone of the source object and ram assigns all properties.
        /// Supports types that implement ICloneable or have a copy constructor.
        /// </summary>
        public static object CloneObject(object source)
        {
            var target = CreateTarget(source);

            if (target == null)
                return null;

            return CloneObject(source, target);
        }

        /// <summary>
        /// Clone to an existing target object
        /// </summary>
        public static object CloneObject(object source, object target)
        {
            return CloneObject(source, target, new Dictionary<object, object>(new ReferenceComparer()));
        }

        private static object CloneObject(object source, object target, Dictionary<object, object> visited)
        {
            if (source == null)
                return null;

            if (target == null)
                target = CreateTarget(source);

            if (target == null)
                return null;

            visited[source] = target;

            // We only care about properties we can write
            var properties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            var propWrite = properties.Where(item => item.CanWrite);

            // Skip indexers and ignored properties
            foreach (var pi in propWrite.Where(item => !item.GetIndexParameters().Any() &&
                                                       item.GetCustomAttributes(typeof(CloneIgnoreAttribute), true).Any() == false &&
                                                       item.GetCustomAttributes(typeof(CustomCloneAttribute), true).Any() == false))
            {
                // ICloneable properties take the value's own Clone result, or null when the source
                // value is null; the depth of that copy is up to the property's type.
                if (typeof(ICloneable).IsAssignableFrom(pi.PropertyType))
                {
                    ICloneable pv = (ICloneable)pi.GetValue(source, null);
                    pi.SetValue(target, pv?.Clone(), null);
                }
                else if (!SetSimpleValue(pi, source, target))
                {
                    // don't copy indexers, but copy anything that's an array.
                    if (pi.GetIndexParameters().Length != 0)
                        continue;
                    var pvalue = pi.GetValue(source, null);
                    if (pvalue == null)
                    {
                        pi.SetValue(target, null, null);
                        continue;
                    }
                    // Checks the runtime type as well as the declared one, so a boxed value or
                    // string held in an object-typed property is copied directly instead of being
                    // recursed into.
                    if (!SetSimpleValue(pi, pvalue.GetType(), source, target))
                    {
                        // Any other reference value is cloned recursively; a type with neither a
                        // copy constructor nor a parameterless constructor comes back null, so the
                        // target property is set to null.
                        object clone;
                        if (!visited.TryGetValue(pvalue, out clone))
                            clone = CloneObject(pvalue, null, visited);
                        pi.SetValue(target, clone, null);
                    }

                }
            }

            return target;
        }

        private static bool SetSimpleValue(PropertyInfo srcProp, object source, object target)
        {
            return SetSimpleValue(srcProp, null, source, target);
        }

        private static bool SetSimpleValue(PropertyInfo srcProp, Type type, object source, object target)
        {
            if (type == null)
                type = srcProp.PropertyType;

            // Value types, enums and strings are copied by assignment; a struct's reference-typed
            // fields stay shared with the source.
            if (type.IsValueType || type.IsEnum || type == typeof(string))
            {
                srcProp.SetValue(target, srcProp.GetValue(source, null), null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Crreates target instance of an object.
        /// </summary>
        private static object CreateTarget(object source)
        {
            if (source == null)
                return null;

            Type type = source.GetType();

            object result = null;

            // For a value type this builds a boxed default; properties copied into that box never
            // reach the caller's original struct.
            if (type.IsValueType)
                result = Activator.CreateInstance(type);
            else if (type == typeof(string))
                result = string.Empty;
            else
            {
                // ** We have to make a new instance here

                // *** look for copy constructor and pass the object
                //     Technically this should clone sub properties as well
                //     But not all objects seem to implement the copy constructor that way
                if (type.GetConstructor(new[] { type }) != null)
                    return Activator.CreateInstance(type, new[] { source });

                // *** Try the parameterless constructor
                else if (type.GetConstructor(Type.EmptyTypes) != null)
                    result = Activator.CreateInstance(type);
            }

            return result;
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }

        #region Interface Copying Code

        private static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

            if (!type.IsInterface)
                return type.GetProperties(flags);

            // GetProperties on an interface leaves out members of inherited interfaces, so the
            // interface and all its base interfaces are walked together.
            return (new[] { type }).Concat(type.GetInterfaces())
                                   .SelectMany(i => i.GetProperties(flags));
        }

        /// <summary>
        /// Copies a source interface to a target object
        /// </summary>
        public static T Copy<T>(T source, T target)
        {
            // Unlike CloneObject, a null target is not replaced with a new instance, so the caller
            // must supply one.
            if (source == null)
                return default(T);

            var props = GetProperties(typeof(T));

            // Only properties with both a getter and a setter take part; read-only and write-only
            // ones are skipped.
            foreach (var prop in props.Where(p => p.CanRead && p.CanWrite))
            {
                // *** Check for the custom attribute
                var attrs = prop.GetCustomAttributes(typeof(CloneIgnoreAttribute), true);
                if (attrs.Any())
                    continue;

                // *** Check for the custom attribute
                var attrs2 = prop.GetCustomAttributes(typeof(CustomCloneAttribute), true);
                if (attrs2.Any())
                    continue;

                if (typeof(ICloneable).IsAssignableFrom(prop.PropertyType))
                {
                    ICloneable val = (ICloneable)prop.GetValue(source, null);
                    var cloned = val?.Clone();
                    prop.SetValue(target, cloned, null);
                }
                else
                    prop.SetValue(target, prop.GetValue(source, null), null);
            }

            return target;
        }

        #endregion
    }
}
