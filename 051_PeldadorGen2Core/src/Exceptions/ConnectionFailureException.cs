using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// Connection failure thrown by CoreManager. Indicates failure to connect to any one of the
    /// required APIs.
    /// </summary>
    [Serializable]
    public class ConnectionFailureException : LoggingException
    {
        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="enableLogging"></param>
        public ConnectionFailureException(bool enableLogging = true) : base(enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public ConnectionFailureException(string message, bool enableLogging = true) : base(message, enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public ConnectionFailureException(string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging) { }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ConnectionFailureException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
