/*
 * Attribute carrying one string Name, set by its constructor.
 */
using System;

namespace Seldavex.MvvmTools.Converters
{
    public class EnumNameAttribute : Attribute
    {
        public EnumNameAttribute(string name)
        {
            Name = name;
        }
        public string Name { get; set; }
    }
}
