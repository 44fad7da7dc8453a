using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// Peldador Gen2 device API exception indicates a general exception relating to the device API.
    /// </summary>
    [Serializable]
    public class DeviceAPIException : LoggingException
    {
        #region Properties

        /// <summary>
        /// The API version that the device supports.
        /// </summary>
        public IEnumerable<int> APIVersionsSupported { get; private set; }

        /// <summary>
        /// The API version that the application was attempting to connect to.
        /// </summary>
        public int APIVersionRequested { get; private set; }

        #endregion

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="apiVersionsSupported"></param>
        /// <param name="apiVersionRequested"></param>
        /// <param name="enableLogging"></param>
        public DeviceAPIException(IEnumerable<int> apiVersionsSupported, int apiVersionRequested, bool enableLogging = true) : base(enableLogging)
        {
            // The base constructor has already logged by the time this runs, so the log entry
            // holds the message and stack but not these version values. The sequence is kept by
            // reference, so a lazy or later-changed sequence is seen as it is when read.
            APIVersionsSupported = apiVersionsSupported;
            APIVersionRequested = apiVersionRequested;
        }

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="apiVersionsSupported"></param>
        /// <param name="apiVersionRequested"></param>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public DeviceAPIException(IEnumerable<int> apiVersionsSupported, int apiVersionRequested, string message, bool enableLogging = true) : base(message, enableLogging)
        {
            // No check is made here; a null or empty sequence is stored as given, so readers
            // should not assume at least one supported version.
            APIVersionsSupported = apiVersionsSupported;
            APIVersionRequested = apiVersionRequested;
        }

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="apiVersionsSupported"></param>
        /// <param name="apiVersionRequested"></param>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public DeviceAPIException(IEnumerable<int> apiVersionsSupported, int apiVersionRequested, string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging)
        {
            APIVersionsSupported = apiVersionsSupported;
            APIVersionRequested = apiVersionRequested;
        }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DeviceAPIException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
