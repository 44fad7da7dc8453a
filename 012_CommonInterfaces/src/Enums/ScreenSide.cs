/*
 * Bit flags for screen positions, serializable by data contract. LeftRight combines Left and
 * Right, and All (0xFF) sets every defined bit.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Interfaces.Enums
{
    [DataContract]
    [Flags]
    public enum ScreenSide
    {
        [EnumMember]
        Undefined = 0,

        [EnumMember]
        Left = 1 << 0,

        [EnumMember]
        Right = 1 << 1,

        [EnumMember]
        Center = 1 << 2,

        [EnumMember]
        Primary = 1 << 4,

        [EnumMember]
        Any = 1 << 3,

        [EnumMember]
        LeftRight = Left | Right,

        [EnumMember]
        All = 0xFF
    }
}
