/*
 * Reads machine identifiers through WMI. Every property runs a fresh query through Values, and
 * nothing is cached. Values returns the trimmed, non-empty values of one property across all
 * matching instances. The single-value properties take the first of these, or null when there is
 * none, and MacAddresses returns them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Common.SuiteTools
{
    /// <summary>
    /// Identifiers of this machine read through WMI (null where WMI gives none).
    /// </summary>
    public static class WmiManagement
    {
        public static string SystemUUID => Values("Win32_ComputerSystemProduct", "UUID").FirstOrDefault();
        public static string ProcessorId => Values("Win32_Processor", "ProcessorId").FirstOrDefault();
        public static string BIOSSerialNumber => Values("Win32_BIOS", "SerialNumber").FirstOrDefault();
        public static string BaseboardSerialNumber => Values("Win32_BaseBoard", "SerialNumber").FirstOrDefault();
        /// <summary>
        /// Only the disk with index 0 is queried.
        /// </summary>
        public static string DiskDriveSerialNumber => Values("Win32_DiskDrive", "SerialNumber", "Index = 0").FirstOrDefault();

        /// <summary>
        /// SystemDrive such as "C:" gives the condition DeviceID = 'C:'.
        /// </summary>
        public static string SystemVolumeSerialNumber =>
            Values("Win32_LogicalDisk", "VolumeSerialNumber", $"DeviceID = '{Environment.GetEnvironmentVariable("SystemDrive")}'").FirstOrDefault();

        /// <summary>
        /// Only physical adapters that report a MAC address are listed.
        /// </summary>
        public static IList<string> MacAddresses => Values("Win32_NetworkAdapter", "MACAddress", "PhysicalAdapter = TRUE AND MACAddress IS NOT NULL");

        private static IList<string> Values(string className, string property, string condition = null)
        {
            var result = new List<string>();
            // For example, Values("Win32_BIOS", "SerialNumber") builds "SELECT SerialNumber FROM
            // Win32_BIOS".
            var query = $"SELECT {property} FROM {className}" + (condition != null ? " WHERE " + condition : string.Empty);
            using (var searcher = new ManagementObjectSearcher(query))
            using (var objects = searcher.Get())
            {
                foreach (var o in objects)
                {
                    // Null or whitespace-only values are skipped.
                    var value = o[property]?.ToString().Trim();
                    if (!string.IsNullOrEmpty(value))
                        result.Add(value);
                    o.Dispose();
                }
            }
            return result;
        }
    }
}
