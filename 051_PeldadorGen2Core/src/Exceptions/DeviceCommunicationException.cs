using System;
using System.Runtime.Serialization;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// The device communication exception is a catch all exception that is thrown by the 
    /// application API for indeterminate exceptions from the communication layer.
    /// </summary>
    [Serializable]
    public class DeviceCommunicationException : LoggingException
    {
        #region Properties

        /// <summary>
        /// The return value for this exception.
        /// </summary>
        public ReturnValue ReturnValue { get; private set; }

        #endregion

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="retval"></param>
        /// <param name="enableLogging"></param>
        public DeviceCommunicationException(ReturnValue retval, bool enableLogging = true) : base(enableLogging)
        {
            // The base constructor logs before this assignment, so the return value is never part
            // of the logged text. Callers that need it in the log must put it in the message.
            this.ReturnValue = retval;
        }

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="retval"></param>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public DeviceCommunicationException(ReturnValue retval, string message, bool enableLogging = true) : base(message, enableLogging)
        {
            // The value is stored as given, with no validation, in every overload.
            this.ReturnValue = retval;
        }

        /// <summary>
        /// Constructor with option to disable logging
        /// </summary>
        /// <param name="retval"></param>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public DeviceCommunicationException(ReturnValue retval, string message, Exception inner, bool enableLogging = true) : base(message, inner, enableLogging)
        {
            // Only the inner exception reaches the log; the return value stays on the instance.
            this.ReturnValue = retval;
        }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DeviceCommunicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
