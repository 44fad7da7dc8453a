/*
 * Bit flags for LED colours; White sets all three bits, giving 7.
 */
using System;

namespace Common.Interfaces.Enums
{
    [Flags]
    public enum LedColors
    {
        Off = 0, // ~ 0000
        Red = 1 << 0, // ~ 0001
        Green = 1 << 1, // ~ 0010
        Blue = 1 << 2, // ~ 0100
        White = Red | Green | Blue, // ~ 0111
    }
}
