using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// This exception is thrown when an invalid license code is recognized by the license manager.
    /// Either the code has been written with invalid equipment parameters, or the code is somehow
    /// corrupted. In any case, the user should check the license code that was attempted to be written.
    /// </summary>
    [Serializable]
    public class InvalidLicenseCodeException : LoggingException
    {
        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="enableLogging"></param>
        public InvalidLicenseCodeException(bool enableLogging = true) : base(enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public InvalidLicenseCodeException(string message, bool enableLogging = true) : base(message, enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public InvalidLicenseCodeException(string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging) { }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected InvalidLicenseCodeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
