using System;
using System.Reflection;

namespace Common.Config.Attributes
{
    /// <summary>
    /// Names each available value of a setting by a method of its settings that takes the value and
    /// returns the name.
    /// </summary>
    public class ValueNameTranslatorAttribute : Attribute
    {
        public ValueNameTranslatorAttribute(string methodName)
        {
            this.MethodName = methodName;
        }

        public string MethodName { get; }

        public string Translate(object settings, object value)
        {
            MethodInfo method = settings.GetType().GetMethod(MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return (string)method.Invoke(settings, new[] { value });
        }
    }
}
