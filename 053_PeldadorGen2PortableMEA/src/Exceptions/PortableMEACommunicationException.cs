using WelvoVex;
using Peldador.Gen2.Core.Exceptions;
using System;

namespace Peldador.Gen2.PortableMEA.Exceptions
{
	/// <summary>
	/// Exception class for portable MEA Device communication errors.
	/// </summary>
	/// <seealso cref="Peldador.Gen2.Core.Exceptions.LoggingException" />
	[Serializable]
	public class PortableMEACommunicationException : LoggingException
	{
        /// <summary>
        /// Exception error message
        /// </summary>
        private string m_msg;

        /// <summary>
        /// Api function wgich produced the exception
        /// </summary>
        private string m_source;

        /// <summary>
        /// Message
        /// </summary>
        public string ErrorCode
        {
            // The code is stored as text, so the string and ERROR_MSG overloads expose it the same
            // way.
            get => m_msg.ToString();
        }

        /// <summary>
        /// Api function source name
        /// </summary>
        public override string Source
        {
            // Overrides Exception.Source to report the device API call name instead of the
            // assembly or application name.
            get => m_source;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEACommunicationException"/> class.
        /// </summary>
        /// <param name="source">Api function which produced the exception.</param>
        /// <param name="error">Error occured in device manager.</param>
        public PortableMEACommunicationException(string source, string error)
            : base($"Source: {source}, error: {error}", true)
        {
            m_source = source;
            m_msg = error;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEACommunicationException"/> class.
        /// </summary>
        /// <param name="source">Api function which produced the exception.</param>
        /// <param name="error">Error occured in device manager.</param>
        public PortableMEACommunicationException(string source, ERROR_MSG error)
            : base($"Source: {source}, error: {error}", true)
        {
            m_source = source;
            m_msg = error.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEACommunicationException"/> class.
        /// </summary>
        /// <param name="source">Api function which produced the exception.</param>
        /// <param name="error">Error occured in device manager.</param>
        /// <param name="message">Detailed description about the error.</param>
        public PortableMEACommunicationException(string source, ERROR_MSG error, string message)
            : base(message, true)
        {
            m_source = source;
            m_msg = error.ToString();
        }
    }
}
