using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Another name under which an enum member is also accepted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class EnumAliasAttribute : Attribute
    {
        public EnumAliasAttribute(string alias)
        {
        }
    }
}
