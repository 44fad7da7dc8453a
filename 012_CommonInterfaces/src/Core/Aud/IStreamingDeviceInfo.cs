using System;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// Device info interface.
    /// </summary>
    public interface IStreamingDeviceInfo
    {
        /// <summary>
        /// Name of device.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// System hardware manufacturer and model number.
        /// </summary>
        string HardwareId { get; }

        /// <summary>
        /// System device Id.
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// System device Guid.
        /// </summary>
        Guid DeviceGuid { get; }

        /// <summary>
        /// Device Id Match.
        /// </summary>
        /// <returns>True if match</returns>
        bool Match(string hardwareId);
    }
}
