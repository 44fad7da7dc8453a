using System;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Provides information about an audio input device (microphone).
    /// </summary>
    public interface IStreamingDeviceInfo
    {
        /// <summary>
        /// Gets the human-readable device name.
        /// </summary>
        string DeviceName { get; }
        /// <summary>
        /// HardwareId is the string that Match compares against a device path.
        /// </summary>
        string HardwareId { get; }

        /// <summary>
        /// Gets the unique device identifier.
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// Gets the device GUID.
        /// </summary>
        Guid DeviceGuid { get; }

        /// <summary>
        /// Matches audio input device against device path part of string.
        /// </summary>
        bool Match(string hardwareId);
    }

    public static class StreamingDeviceInfoExtensions
    {
        /// <summary>No device chosen: none at all, or one without a device id.</summary>
        public static bool IsEmpty(this IStreamingDeviceInfo info) => info == null || string.IsNullOrEmpty(info.DeviceId);
    }
}
