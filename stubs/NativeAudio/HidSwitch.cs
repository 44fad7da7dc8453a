// Stand-in for the HID command layer of the native Avant device layer (CHidSwitch, the native base
// of CModeSwitch: a CModeSwitch* is a CHidSwitch*) and for the array helper of <Module>. Commands
// go to the registers of the device plugged in under the id of the session (CModeSwitch.Plug); with
// none plugged in they fail.
using System;
using System.Runtime.InteropServices;

/// <summary>The command layer of a device session.</summary>
public unsafe struct CHidSwitch
{
    /// <summary>
    /// Writes count items (size bytes in all) into the register of the command, from item index on;
    /// the register grows to hold them. The stand-in writes at once, so wait changes nothing.
    /// </summary>
    public bool WriteCommand(byte command, ushort index, ushort count, void* data, int size, bool wait)
    {
        fixed (CHidSwitch* self = &this)
        {
            CModeSwitch.Device device = ((CModeSwitch*)self)->Connected;
            if (device == null || count == 0 || size < 0)
                return false;
            int offset = index * (size / count);
            device.Registers.TryGetValue(command, out byte[] value);
            if (value == null || value.Length < offset + size)
            {
                byte[] grown = new byte[offset + size];
                if (value != null)
                    Array.Copy(value, grown, value.Length);
                value = grown;
                device.Registers[command] = value;
            }
            Marshal.Copy((IntPtr)data, value, offset, size);
            return true;
        }
    }
}

public static unsafe partial class Module1
{
    /// <summary>The element at index of a native array of pointers</summary>
    public static void* fa(nint array, int index)
    {
        return ((void**)array)[index];
    }
}
