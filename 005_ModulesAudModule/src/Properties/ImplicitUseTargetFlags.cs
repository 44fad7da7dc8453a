/*
 * Bit flags for implicit-use targets. WithMembers equals 3.
 */
using System;

namespace Modules.AudModule.Properties
{
    [Flags]
    public enum ImplicitUseTargetFlags {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
