using System;

namespace Peldador.Gen2.Core.EventArgTypes
{
    /// <summary>
    /// Carries a hardware error of the device-specific error type.
    /// </summary>
    public class HardwareErrorEventArgs<TErrorType> : EventArgs
    {
        public TErrorType Error { get; private set; }

        public HardwareErrorEventArgs(TErrorType error)
        {
            Error = error;
        }
    }
}
