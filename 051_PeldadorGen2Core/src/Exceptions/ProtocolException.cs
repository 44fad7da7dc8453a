using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// Exception thrown by device when there is a communication protocol error.
    /// </summary>
    [Serializable]
    internal class ProtocolException : LoggingException
    {
        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="enableLogging"></param>
        internal ProtocolException(bool enableLogging = true) : base(enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        internal ProtocolException(string message, bool enableLogging = true) : base(message, enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        internal ProtocolException(string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging) { }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ProtocolException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
