using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// Invalid date exception is thrown if the device clock was found to be invalid. Supply a valid DateTime to
    /// override the wrong date in the clock.
    /// </summary>
    [Serializable]
    public class InvalidDateException : LoggingException
    {
        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="enableLogging"></param>
        public InvalidDateException(bool enableLogging = true) : base(enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public InvalidDateException(string message, bool enableLogging = true) : base(message, enableLogging) { }

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public InvalidDateException(string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging) { }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected InvalidDateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
