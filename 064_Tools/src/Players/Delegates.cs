/*
 * Declares delegate signatures for player callbacks that report the playing state, the open state
 * and a double position.
 */
using System;
using System.Runtime.InteropServices;
using bool_ = System.Boolean;
using bool8_t = System.Byte;
using int32_t = System.Int32;
using int64_t = System.Int64;
using double_ = System.Double;
using float_ = System.Single;

namespace Tools.Players
{
    /// <summary>
    /// U1 marshals the flag as one byte instead of the default four-byte Win32 BOOL.
    /// </summary>
    public delegate void IsPlayingChangedDelegate([MarshalAs(UnmanagedType.U1)]
                                               bool_ isPlaying);
    public delegate void IsOpenChangedDelegate([MarshalAs(UnmanagedType.U1)]
                                               bool_ isPlaying);
    public delegate void PositionChangedDelegate(double_ position);
}
