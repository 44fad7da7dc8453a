using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// This exception is thrown when an invalid crc is found for the license key.
    /// </summary>
    [Serializable]
    public class InvalidLicenseCRCException : LoggingException
    {
        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="enableLogging"></param>
        public InvalidLicenseCRCException(bool enableLogging = true) : base(enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public InvalidLicenseCRCException(string message, bool enableLogging = true) : base(message, enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public InvalidLicenseCRCException(string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging) { }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected InvalidLicenseCRCException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
