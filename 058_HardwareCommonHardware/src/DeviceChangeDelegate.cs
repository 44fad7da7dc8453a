/*
 * Callback type reporting that a device was added or removed.
 */
namespace Hardware.CommonHardware;
using System.Runtime.InteropServices;

/// <summary>
/// U1 makes the flag cross interop as a one-byte value.
/// </summary>
public delegate void DeviceChangeDelegate([MarshalAs(UnmanagedType.U1)] bool AddedOrRemoved);
