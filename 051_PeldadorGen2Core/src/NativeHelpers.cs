/*
 * Lists present Windows devices of a named setup class through SetupAPI and the registry, and can
 * also show a system-modal error box. Each public lookup first turns a class name such as "Ports"
 * or "MEDIA" into class GUIDs with GetClassGUIDs. For each GUID it opens a set of present devices,
 * walks the set by index until SetupDiEnumDeviceInfo returns false, and reads each device's
 * strings through the private property helpers. A device whose properties cannot be read is logged
 * and skipped. Failing to open a set throws out of the whole call, and every opened set is
 * destroyed in a finally block.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using static Peldador.Gen2.Core.NativeMethods;

namespace Peldador.Gen2.Core
{
    internal class NativeHelpers
    {
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Passed by ref to SetupDiGetDevicePropertyW in GetDeviceParent.
        /// </summary>
        private static DEVPROPKEY m_parentDevicePropertyKey = new DEVPROPKEY
        {
            Fmtid = new Guid(0x4340a6c5, 0x93fa, 0x4706, 0x97, 0x2c, 0x7b, 0x64, 0x80, 0x08, 0xa5, 0xa7),
            Pid = 8
        };

        /// <summary>
        /// Passed by ref to SetupDiGetDevicePropertyW in GetDeviceInstanceId.
        /// </summary>
        private static DEVPROPKEY m_instanceIdDevicePropertyKey = new DEVPROPKEY
        {
            Fmtid = new Guid(0x78c34fc8, 0x104a, 0x4aca, 0x9e, 0xa4, 0x52, 0x4d, 0x52, 0x99, 0x6e, 0x57),
            Pid = 256
        };
        /// <summary>
        /// One entry of GetAllCOMPorts: Name is the device's PortName registry value, and Parent is
        /// the string read with the parent property key.
        /// </summary>
        internal struct COMInfo
        {
            internal string Name;
            internal string Parent;
        }

        /// <summary>
        /// One entry of GetAllDevicesOfCat, holding the strings read with the parent and
        /// instance-id property keys.
        /// </summary>
        internal struct DeviceInfo
        {
            internal string Parent;
            internal string InstanceId;
        }

        /// <summary>
        /// Possible return flags for SetupDiGetDeviceRegistryProperty
        /// </summary>
        internal enum SPDRP : uint
        {
            /// <summary>
            /// Device description
            /// </summary>
            SPDRP_DEVICEDESC = 0x00000000,
            /// <summary>
            /// Hardware ID(s)
            /// </summary>
            SPDRP_HARDWAREID = 0x00000001,
            /// <summary>
            /// Compatible ID(s)
            /// </summary>
            SPDRP_COMPATIBLEIDS = 0x00000002,
            SPDRP_UNUSED0 = 0x00000003,
            /// <summary>
            /// Service
            /// </summary>
            SPDRP_SERVICE = 0x00000004,
            SPDRP_UNUSED1 = 0x00000005,
            SPDRP_UNUSED2 = 0x00000006,
            /// <summary>
            /// Class name
            /// </summary>
            SPDRP_CLASS = 0x00000007,
            /// <summary>
            /// Class GUID
            /// </summary>
            SPDRP_CLASSGUID = 0x00000008,
            /// <summary>
            /// Driver
            /// </summary>
            SPDRP_DRIVER = 0x00000009,
            /// <summary>
            /// Configuration flags
            /// </summary>
            SPDRP_CONFIGFLAGS = 0x0000000A,
            /// <summary>
            /// Mfg
            /// </summary>
            SPDRP_MFG = 0x0000000B,
            /// <summary>
            /// Friendlyname
            /// </summary>
            SPDRP_FRIENDLYNAME = 0x0000000C,
            /// <summary>
            /// Location information
            /// </summary>
            SPDRP_LOCATION_INFORMATION = 0x0000000D,
            /// <summary>
            /// Physical device object name
            /// </summary>
            SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E,
            SPDRP_CAPABILITIES = 0x0000000F,
            SPDRP_UI_NUMBER = 0x00000010,
            /// <summary>
            /// Upper filters
            /// </summary>
            SPDRP_UPPERFILTERS = 0x00000011,
            /// <summary>
            /// Lower filters
            /// </summary>
            SPDRP_LOWERFILTERS = 0x00000012,
            /// <summary>
            /// Busstype GUID?
            /// </summary>
            SPDRP_BUSTYPEGUID = 0x00000013,
            SPDRP_LEGACYBUSTYPE = 0x00000014,
            SPDRP_BUSNUMBER = 0x00000015,
            /// <summary>
            /// Enumerator 
            /// </summary>
            SPDRP_ENUMERATOR_NAME = 0x00000016,
            SPDRP_SECURITY = 0x00000017,
            SPDRP_SECURITY_SDS = 0x00000018,
            SPDRP_DEVTYPE = 0x00000019,
            SPDRP_EXCLUSIVE = 0x0000001A,
            SPDRP_CHARACTERISTICS = 0x0000001B,
            SPDRP_ADDRESS = 0x0000001C,
            SPDRP_UI_NUMBER_DESC_FORMAT = 0X0000001D,
            SPDRP_DEVICE_POWER_DATA = 0x0000001E,
            SPDRP_REMOVAL_POLICY = 0x0000001F,
            SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020,
            SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021,
            SPDRP_INSTALL_STATE = 0x00000022,
            SPDRP_LOCATION_PATHS = 0x00000023,
        }

        /// <summary>
        /// Style bits OR-ed together in ShowErrorMessage: OK button, error icon and system-modal.
        /// </summary>
        private const uint MB_OK = 0x00000000;
        private const uint MB_ICONERROR = 0x00000010;
        private const uint MB_SYSTEMMODAL = 0x00001000;
        /// <summary>
        /// GetDeviceName uses these three together to open the device's global hardware registry
        /// key for value queries.
        /// </summary>
        private const uint DICS_FLAG_GLOBAL = 0x00000001;
        private const uint DIREG_DEV = 0x00000001;
        private const uint KEY_QUERY_VALUE = 0x00000001;
        /// <summary>
        /// Fixed byte size of every property and registry buffer here, which fits at most 511
        /// UTF-16 characters plus the terminator.
        /// </summary>
        private const int BUFFER_SIZE = 1024;
        /// <summary>
        /// Byte length of the trailing UTF-16 null, which is cut off before decoding.
        /// </summary>
        private const int UTF16_TERMINATOR_SIZE_BYTES = 2;

        internal static void ShowErrorMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Message cannot be null or empty", nameof(message));
            }
            // The box is owned by the process's main window, a zero handle when the process has
            // none, and the call blocks until the box is dismissed.
            MessageBox(Process.GetCurrentProcess().MainWindowHandle, message, "ERROR", MB_OK | MB_ICONERROR | MB_SYSTEMMODAL);
        }

        internal static List<COMInfo> GetAllCOMPorts()
        {
            Guid[] classGuids = GetClassGUIDs("Ports");
            var result = new List<COMInfo>();
            for (var i = 0; i < classGuids.Length; i++)
            {
                // DIGCF_PRESENT limits the set to devices currently present.
                IntPtr pDevInfoSet = SetupDiGetClassDevs(ref classGuids[i], 0, 0, DiGetClassFlags.DIGCF_PRESENT);

                if (pDevInfoSet == IntPtr.Zero)
                {
                    // Throwing here also drops any ports already collected from earlier GUIDs.
                    throw new Exception("Failed to get device information set for the COM ports");
                }
                try
                {
                    uint nDevice = 0;
                    // CbSize must hold the structure size before SetupDiEnumDeviceInfo fills it,
                    // and the same structure is reused for every index.
                    SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA
                    {
                        CbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA))
                    };
                    // The index starts at 0, and the loop ends when the call returns false past
                    // the last device.
                    while (SetupDiEnumDeviceInfo(pDevInfoSet, nDevice, ref deviceInfoData))
                    {
                        try
                        {
                            var info = new COMInfo
                            {
                                Name = GetDeviceName(pDevInfoSet, deviceInfoData),
                                Parent = GetDeviceParent(pDevInfoSet, deviceInfoData)
                            };
                            result.Add(info);
                        }
                        catch (Exception ex)
                        {
                            m_log.Error($"Unable to retrieve COM port info", ex);
                        }
                        finally
                        {
                            // Advancing in finally means a device that fails is skipped instead of
                            // retried forever.
                            nDevice++;
                        }
                    }
                }
                finally
                {
                    // Frees the set even when an exception leaves this block.
                    SetupDiDestroyDeviceInfoList(pDevInfoSet);
                }
            }
            return result;
        }

        internal static List<DeviceInfo> GetAllMediaDevices()
        {
            // GetAllMediaDevices and its two siblings differ only in the setup class name they
            // resolve.
            return GetAllDevicesOfCat(GetClassGUIDs("MEDIA"));
        }

        internal static List<DeviceInfo> GetAllAudioDevices()
        {
            return GetAllDevicesOfCat(GetClassGUIDs("AudioEndpoint"));
        }

        internal static List<DeviceInfo> GetAllImageDevices()
        {
            return GetAllDevicesOfCat(GetClassGUIDs("IMAGE"));
        }

        /// <summary>
        /// Walks the sets the same way as GetAllCOMPorts, but reads the parent and instance id
        /// instead of the port name.
        /// </summary>
        private static List<DeviceInfo> GetAllDevicesOfCat(Guid[] guids)
        {
            var result = new List<DeviceInfo>();
            for (var i = 0; i < guids.Length; i++)
            {
                IntPtr pDevInfoSet = SetupDiGetClassDevs(ref guids[i], 0, 0, DiGetClassFlags.DIGCF_PRESENT);

                if (pDevInfoSet == IntPtr.Zero)
                {
                    throw new Exception("Failed to get device information set");
                }
                try
                {
                    uint nDevice = 0;
                    SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA
                    {
                        CbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA))
                    };
                    while (SetupDiEnumDeviceInfo(pDevInfoSet, nDevice, ref deviceInfoData))
                    {
                        try
                        {
                            var info = new DeviceInfo
                            {
                                Parent = GetDeviceParent(pDevInfoSet, deviceInfoData),
                                InstanceId = GetDeviceInstanceId(pDevInfoSet, deviceInfoData)
                            };
                            result.Add(info);
                        }
                        catch (Exception ex)
                        {
                            m_log.Error($"Unable to retrieve device info", ex);
                        }
                        finally
                        {
                            nDevice++;
                        }
                    }
                }
                finally
                {
                    SetupDiDestroyDeviceInfoList(pDevInfoSet);
                }
            }
            return result;
        }

        private static string GetDeviceName(IntPtr pDevInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            // A zero handle is treated as failure.
            IntPtr hDeviceRegistryKey = SetupDiOpenDevRegKey(pDevInfoSet, ref deviceInfoData, DICS_FLAG_GLOBAL, 0, DIREG_DEV, KEY_QUERY_VALUE);
            if (hDeviceRegistryKey == IntPtr.Zero)
            {
                throw new Exception("Failed to open a registry key for device-specific configuration information");
            }

            byte[] deviceNameBuffer = new byte[BUFFER_SIZE];
            // This holds the buffer size going in and the number of bytes written coming out, and
            // is used for the decode length.
            uint dataSize = (uint)deviceNameBuffer.Length;
            try
            {
                // Any non-zero return code is a failure. On success, dataSize is the number of
                // bytes written, including the null terminator. For "COM3" that is 8 + 2 = 10, so
                // decoding the first 8 bytes gives back "COM3".
                if (RegQueryValueEx(hDeviceRegistryKey, "PortName", 0, out uint propertyRegDataType, deviceNameBuffer, ref dataSize) != 0)
                {
                    throw new Exception("Cannot read registry value PortName for device " + deviceInfoData.ClassGuid.ToString());
                }
            }
            finally
            {
                // The key is closed whether or not the query succeeded.
                RegCloseKey(hDeviceRegistryKey);
            }
            return Encoding.Unicode.GetString(deviceNameBuffer, 0, (int)dataSize - UTF16_TERMINATOR_SIZE_BYTES);
        }

        private static string GetDeviceParent(IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            byte[] deviceParentBuffer = new byte[BUFFER_SIZE];
            // requiredSize receives the property's byte size including its null terminator, which
            // the decode below trims. The returned propertyType is not used.
            if (!SetupDiGetDevicePropertyW(hDeviceInfoSet, ref deviceInfoData, ref m_parentDevicePropertyKey, out uint propertyType, deviceParentBuffer, BUFFER_SIZE, out uint requiredSize, 0))
            {
                throw new Exception("Cannot read parent for device " + deviceInfoData.ClassGuid.ToString());
            }
            return Encoding.Unicode.GetString(deviceParentBuffer, 0, (int)requiredSize - UTF16_TERMINATOR_SIZE_BYTES);
        }

        private static string GetDeviceInstanceId(IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            byte[] deviceInstanceIdBuffer = new byte[BUFFER_SIZE];
            // Same read as GetDeviceParent, using the instance-id key.
            if (!SetupDiGetDevicePropertyW(hDeviceInfoSet, ref deviceInfoData, ref m_instanceIdDevicePropertyKey, out uint propertyType, deviceInstanceIdBuffer, BUFFER_SIZE, out uint requiredSize, 0))
            {
                throw new Exception("Cannot read instance id for device " + deviceInfoData.ClassGuid.ToString());
            }
            return Encoding.Unicode.GetString(deviceInstanceIdBuffer, 0, (int)requiredSize - UTF16_TERMINATOR_SIZE_BYTES);
        }

        private static Guid[] GetClassGUIDs(string className)
        {
            // The first call asks for one GUID, and classCount then reports how many GUIDs match
            // the name. When there are several, the array is resized to that count and the call
            // repeated to fill it; a count of 3, for example, yields a 3-element array.
            Guid[] guids = new Guid[1];
            if (SetupDiClassGuidsFromName(className, ref guids[0], 1, out uint classCount))
            {
                if (classCount > 1)
                {
                    guids = new Guid[classCount];
                    SetupDiClassGuidsFromName(className, ref guids[0], classCount, out uint dummy);
                }
            }
            else
            {
                // A Win32Exception built without arguments takes its code and message from the
                // last Win32 error.
                throw new Win32Exception();
            }
            return guids;
        }
    }
}
