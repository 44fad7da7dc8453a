/*
 * Exposes one event that reports device hardware errors, typed by the device's own error type
 * parameter.
 */
using System;
using Peldador.Gen2.Core.EventArgTypes;

namespace Peldador.Gen2.Core.Interfaces
{
    internal interface IHardwareErrorsHandler<TErrorTypeFromDevice>
    {
        event EventHandler<HardwareErrorEventArgs<TErrorTypeFromDevice>> HardwareErrorOccurred;
    }
}
