using Peldador.Gen2.Core.Exceptions;
using System;

namespace Peldador.Gen2.PortableMEA.Exceptions
{
    /// <summary>
    /// Exception class for portable MEA device not found.
    /// </summary>
    /// <seealso cref="Peldador.Gen2.Core.Exceptions.LoggingException" />
    [Serializable]
    public class PortableMEANotFoundException : LoggingException
    {
        /// <summary>
        /// Exception serial number
        /// </summary>
        private string m_serialNumber;

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber
        {
            get => m_serialNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEANotFoundException"/> class.
        /// </summary>
        /// <param name="serialNumber">Serial number of the device.</param>
        public PortableMEANotFoundException(string serialNumber)
            : base($"Portable MEA with serial number {serialNumber} not found.", true)
        {
            m_serialNumber = serialNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEANotFoundException"/> class.
        /// </summary>
        /// <param name="serialNumber">Serial number of the device.</param>
        /// <param name="message">Detailed description about the error.</param>
        public PortableMEANotFoundException(string serialNumber, string message)
            : base(message, true)
        {
            m_serialNumber = serialNumber;
        }
    }
}
