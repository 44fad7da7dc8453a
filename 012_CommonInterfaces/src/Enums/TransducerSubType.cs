/*
 * Flagged transducer subtypes, serializable by data contract; SupraAural (3) holds both lower
 * bits, Inserts | CircumAural.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Interfaces.Enums
{
    [DataContract]
    [Flags]
    public enum TransducerSubType
    {
        [EnumMember]
        Undefined = 0,

        [EnumMember]
        Inserts = 1 << 0,

        [EnumMember]
        CircumAural = 1 << 1,

        [EnumMember]
        SupraAural = 3
    }
}
