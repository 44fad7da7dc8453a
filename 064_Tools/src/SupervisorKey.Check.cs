using System.IO;
using System.Management;
using System.Text;

namespace Tools
{
    /// <summary>
    /// Rest of SupervisorKey: the key is a Supervisor.key file on a removable drive holding that
    /// drive's volume serial number encrypted with CryptoWrapper, so a copy on another drive is
    /// refused.
    /// </summary>
    public partial class SupervisorKey
    {
        private const string c_keyFileName = "Supervisor.key";
        private const string c_keyPassword = "<supervisor-key-password>";

        private static bool CheckKey()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable && drive.IsReady &&
                    CheckKey(Path.Combine(drive.RootDirectory.FullName, c_keyFileName), GetVolumeSerial(drive)))
                    return true;
            }
            return false;
        }

        internal static bool CheckKey(string keyPath, string volumeSerial)
        {
            if (string.IsNullOrEmpty(volumeSerial) || !File.Exists(keyPath))
                return false;

            byte[] data = File.ReadAllBytes(keyPath);
            new CryptoWrapper().Decrypt(c_keyPassword, data);
            return Encoding.UTF8.GetString(data) == volumeSerial;
        }

        private static string GetVolumeSerial(DriveInfo drive)
        {
            using (ManagementObject disk = new ManagementObject("Win32_LogicalDisk.DeviceID=\"" + drive.Name.TrimEnd('\\') + "\""))
                return disk["VolumeSerialNumber"] as string;
        }
    }
}
