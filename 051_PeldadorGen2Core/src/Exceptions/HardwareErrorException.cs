using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// Exception thrown by device when there is a hardware error detected.
    /// </summary>
    [Serializable]
    internal class HardwareErrorException : LoggingException
    {
        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="enableLogging"></param>
        internal HardwareErrorException(bool enableLogging = true) : base(enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        internal HardwareErrorException(string message, bool enableLogging = true) : base(message, enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        internal HardwareErrorException(string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging) { }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected HardwareErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
