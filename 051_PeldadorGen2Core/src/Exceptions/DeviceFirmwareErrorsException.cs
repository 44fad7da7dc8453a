using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// Exception thrown by device when reading code points.
    /// </summary>
    [Serializable]
    public class DeviceFirmwareErrorsException<TErrorTypeToApp> : LoggingException
    {
        /// <summary>
        /// Errors returned from the device.
        /// </summary>
        public Collection<TErrorTypeToApp> Errors { get; private set; }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="errors"></param>
        /// <param name="enableLogging"></param>
        public DeviceFirmwareErrorsException(Collection<TErrorTypeToApp> errors, bool enableLogging = true) : base(enableLogging) { Errors = errors; }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="errors"></param>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public DeviceFirmwareErrorsException(Collection<TErrorTypeToApp> errors, string message, bool enableLogging = true) : base(message, enableLogging) { Errors = errors; }

        /// <summary>
        /// Constructor with option to disable logging.
        /// </summary>
        /// <param name="errors"></param>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public DeviceFirmwareErrorsException(Collection<TErrorTypeToApp> errors, string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging) { Errors = errors; }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DeviceFirmwareErrorsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
