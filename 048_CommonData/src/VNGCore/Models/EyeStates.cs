/*
 * Flags enum whose only defined value is None, equal to zero.
 */
using System;

namespace VNGCore.Models;

[Flags]
public enum EyeStates
{
    None = 0
}
