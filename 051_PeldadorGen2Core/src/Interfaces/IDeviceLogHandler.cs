using System;
using Peldador.Gen2.Core.EventArgTypes;

namespace Peldador.Gen2.Core.Interfaces
{
    /// <summary>
    /// Switches the device's own log on and off and raises its messages.
    /// </summary>
    public interface IDeviceLogHandler
    {
        event EventHandler<DeviceLogMessageReceivedEventArgs> DeviceLogMessageReceived;
        void EnableDeviceLog(LogLevel logLevel);
        void DisableDeviceLog();
        void GetDeviceLogConfiguration(out bool isEnabled, out LogLevel logLevel);
    }
}
