using Peldador.Gen2.Core.Exceptions;
using System;

namespace Peldador.Gen2.PortableMEA.Exceptions
{
    /// <summary>
    /// Exception class for an unlock the device refused because the PIN was wrong.
    /// </summary>
    /// <seealso cref="Peldador.Gen2.Core.Exceptions.LoggingException" />
    [Serializable]
    public class PortableMEADeviceUnlockFailedException : LoggingException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEADeviceUnlockFailedException"/> class.
        /// </summary>
        /// <param name="message">Detailed description about the error.</param>
        public PortableMEADeviceUnlockFailedException(string message)
            : base(message, true)
        {
        }
    }
}
