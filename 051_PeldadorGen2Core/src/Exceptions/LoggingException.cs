using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;

namespace Peldador.Gen2.Core.Exceptions
{
    /// <summary>
    /// A logging exception is thrown when a condition has been hit that requires the user to be notified.
    /// e.g. When the device is dead, but causing the exception is beyond the control of the user.
    /// </summary>
    [Serializable]
    public class LoggingException : Exception
    {
        /// <summary>
        /// Created once for the type, so every subclass logs under the LoggingException logger
        /// name, not its own.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor with option to disable or enable logging.
        /// </summary>
        /// <param name="enableLogging"></param>
        public LoggingException(bool enableLogging = true)
        {
            // Logging happens on construction, not on throw, so an instance that is built but
            // never thrown is still logged.
            if (enableLogging)
            {
                m_logger.Error("Incoming exception");
                // Exception.StackTrace is only filled in once thrown, so the current call stack is
                // captured here, with file and line details where symbols are available.
                m_logger.Error(new System.Diagnostics.StackTrace(true));
            }
        }

        /// <summary>
        /// Constructor with option to disable or enable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableLogging"></param>
        public LoggingException(string message, bool enableLogging = true) : base(message)
        {
            if (enableLogging)
            {
                m_logger.Error("Exception: " + message);
                m_logger.Error(new StackTrace(true));
            }
        }

        /// <summary>
        /// Constructor with option to disable or enable logging.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="enableLogging"></param>
        public LoggingException(string message, Exception inner, bool enableLogging = true) : base(message, inner)
        {
            if (enableLogging)
            {
                // The inner exception is passed to log4net as the exception argument, so its
                // details are written with the entry.
                m_logger.Error("Exception: " + message, inner);
                m_logger.Error(new StackTrace(true));
            }
        }

        /// <summary>
        /// Constructor required due to the exception being serializable.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected LoggingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
