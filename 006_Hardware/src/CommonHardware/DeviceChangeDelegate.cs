/*
 * Callback for device add or remove; the flag marshals as one byte.
 */
using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    public delegate void DeviceChangeDelegate([MarshalAs(UnmanagedType.U1)] bool AddedOrRemoved);
}
