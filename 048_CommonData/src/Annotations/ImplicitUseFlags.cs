/*
 * Two bit-flag enums that are combined with bitwise OR. In each one, Default is a preset union of
 * the single-bit members. For example, ImplicitUseKindFlags.Default is 1|2|4 = 7 and WithMembers
 * is 1|2 = 3.
 */
using System;

namespace Common.Data.Annotations {
  [Flags]
  public enum ImplicitUseKindFlags {
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    Access = 1 << 0, Assign = 1 << 1, InstantiatedWithFixedConstructorSignature = 1 << 2, InstantiatedNoFixedConstructorSignature = 1 << 3
  }

  [Flags]
  public enum ImplicitUseTargetFlags {
    Default = Itself,
    Itself = 1 << 0,

    Members = 1 << 1, WithMembers = Itself | Members
  }

}
