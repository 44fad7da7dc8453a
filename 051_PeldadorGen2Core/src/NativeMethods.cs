/*
 * P/Invoke declarations for enumerating Windows devices with SetupAPI. SetupDiClassGuidsFromName
 * turns a setup class name into its GUID, and SetupDiGetClassDevs opens a device information set
 * for that class. SetupDiEnumDeviceInfo then walks that set by index, and for each device
 * SetupDiGetDevicePropertyW reads a property or SetupDiOpenDevRegKey opens its registry key. That
 * key is read with RegQueryValueEx and must be closed with RegCloseKey. The set must be freed with
 * SetupDiDestroyDeviceInfoList when done.
 */
using System;
using System.Runtime.InteropServices;

namespace Peldador.Gen2.Core
{
    /// <summary>
    /// SetupAPI, registry and user32 declarations used by NativeHelpers (Windows only).
    /// </summary>
    internal static class NativeMethods
    {
        [Flags]
        internal enum DiGetClassFlags : uint
        {
            /// <summary>
            /// Limits the device set to devices that are present now.
            /// </summary>
            DIGCF_PRESENT = 0x00000002
        }

        /// <summary>
        /// Win32 requires CbSize to be set to the marshalled size of this struct before it is
        /// passed to SetupDiEnumDeviceInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_DEVINFO_DATA
        {
            internal uint CbSize;
            internal Guid ClassGuid;
            internal uint DevInst;
            /// <summary>
            /// IntPtr keeps the struct layout right on both 32- and 64-bit processes.
            /// </summary>
            internal IntPtr Reserved;
        }

        /// <summary>
        /// Names a device property by its format GUID plus property id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DEVPROPKEY
        {
            internal Guid Fmtid;
            internal uint Pid;
        }

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiClassGuidsFromName(string className, ref Guid classGuidList, uint classGuidListSize, out uint requiredSize);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, int enumerator, int hwndParent, DiGetClassFlags flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// With a null buffer and size 0 the call fails but reports the needed buffer size in
        /// requiredSize, so it can be called a second time with a buffer that size.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiGetDevicePropertyW(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref DEVPROPKEY propertyKey, out uint propertyType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize, uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern IntPtr SetupDiOpenDevRegKey(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint scope, uint hwProfile, uint keyType, uint samDesired);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// Returns a Win32 error code, 0 on success, rather than a bool; dataSize goes in as the
        /// buffer size and comes back as the bytes written.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int RegQueryValueEx(IntPtr hKey, string valueName, int reserved, out uint type, byte[] data, ref uint dataSize);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern int RegCloseKey(IntPtr hKey);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);
    }
}
