/*
 * Attribute carrying one Type, set by its constructor and replaceable afterward.
 */
using System;

namespace Seldavex.MvvmTools.Converters
{
    public class ParentEnumAttribute : Attribute
    {
        public ParentEnumAttribute(Type parentEnum)
        {
            ParentEnum = parentEnum;
        }
        public Type ParentEnum { get; set; }
    }
}
