/*
 * Carries one device log message with its level; both are set once by the constructor, since their
 * setters are private.
 */
using System;

namespace Peldador.Gen2.Core.EventArgTypes
{
    /// <summary>
    /// One message of the device's own log.
    /// </summary>
    public class DeviceLogMessageReceivedEventArgs : EventArgs
    {
        public LogLevel LogLevel { get; private set; }

        public string LogMessage { get; private set; }

        public DeviceLogMessageReceivedEventArgs(LogLevel logLevel, string logMessage)
        {
            LogLevel = logLevel;
            LogMessage = logMessage;
        }
    }
}
