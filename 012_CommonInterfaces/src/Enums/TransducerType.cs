/*
 * Transducer kinds AC, Bone and FF, each marked EnumMember for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Common.Interfaces.Enums
{
    [DataContract]
    public enum TransducerType
    {
        [EnumMember]
        Undefined = 0,

        [EnumMember]
        AC = 1,

        [EnumMember]
        Bone = 2,

        [EnumMember]
        FF = 3
    }
}
