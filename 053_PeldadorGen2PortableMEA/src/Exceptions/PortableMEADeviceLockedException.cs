using Peldador.Gen2.Core.Exceptions;
using System;

namespace Peldador.Gen2.PortableMEA.Exceptions
{
    /// <summary>
    /// Exception class for a request the locked device refused; unlock it with the PIN first.
    /// </summary>
    /// <seealso cref="Peldador.Gen2.Core.Exceptions.LoggingException" />
    [Serializable]
    public class PortableMEADeviceLockedException : LoggingException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEADeviceLockedException"/> class.
        /// </summary>
        /// <param name="message">The refused request or a description of it.</param>
        public PortableMEADeviceLockedException(string message)
            : base(message, true)
        {
        }
    }
}
