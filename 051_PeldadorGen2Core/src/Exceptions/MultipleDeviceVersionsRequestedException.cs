using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// Exception thrown by IDeviceConnection, this impacts the entire application.
    /// Indicates that the device does not support multiple API layers. Upgrade your device to support
    /// additional API layers.
    /// </summary>
    [Serializable]
    public class MultipleDeviceVersionsRequestedException : LoggingException
    {
        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="enableLogging"></param>
        internal MultipleDeviceVersionsRequestedException(bool enableLogging = true) : base(enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        internal MultipleDeviceVersionsRequestedException(string message, bool enableLogging = true) : base(message, enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        internal MultipleDeviceVersionsRequestedException(string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging) { }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected MultipleDeviceVersionsRequestedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
