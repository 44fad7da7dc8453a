using System;
using System.Runtime.Serialization;
namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// Exception thrown when the device API does not match is not compatible with that requested by the client.
    /// </summary>
    [Serializable]
    public class DeviceAPIMismatchException : LoggingException
    {
        #region Properties

        /// <summary>
        /// The API version requested by the application.
        /// </summary>
        public int APIVersionRequired { get; private set; }

        /// <summary>
        /// The API version supplied by the connecting device.
        /// </summary>
        public int APIVersionFound { get; private set; }

        #endregion

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="apiVersionRequired"></param>
        /// <param name="apiVersionFound"></param>
        /// <param name="enableLogging"></param>
        public DeviceAPIMismatchException(int apiVersionRequired, int apiVersionFound, bool enableLogging = true) : base(enableLogging)
        {
            // Both values are plain ints, required first and found second. Swapping them at a call
            // site still compiles, so keep this order in new overloads and callers.
            APIVersionRequired = apiVersionRequired;
            // Equal values are accepted; nothing here enforces that required and found differ.
            APIVersionFound = apiVersionFound;
        }

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="apiVersionRequired"></param>
        /// <param name="apiVersionFound"></param>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public DeviceAPIMismatchException(int apiVersionRequired, int apiVersionFound, string message, bool enableLogging = true) : base(message, enableLogging)
        {
            // As in every overload, these are set after the base constructor has logged, so
            // neither version number appears in the log entry.
            APIVersionRequired = apiVersionRequired;
            APIVersionFound = apiVersionFound;
        }

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="apiVersionRequired"></param>
        /// <param name="apiVersionFound"></param>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public DeviceAPIMismatchException(int apiVersionRequired, int apiVersionFound, string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging)
        {
            // The base class logs the inner exception; these versions reach only code that catches
            // this exception.
            APIVersionRequired = apiVersionRequired;
            APIVersionFound = apiVersionFound;
        }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DeviceAPIMismatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
