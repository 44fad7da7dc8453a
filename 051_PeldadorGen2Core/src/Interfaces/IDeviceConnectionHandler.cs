using System;
using Peldador.Gen2.Core.EventArgTypes;

namespace Peldador.Gen2.Core.Interfaces
{
    /// <summary>
    /// Connects and disconnects a device and reports connection, communication and hardware errors.
    /// </summary>
    public interface IDeviceConnectionHandler<TErrorTypeToApp>
    {
        event EventHandler ConnectionError;
        event EventHandler CommunicationError;
        event EventHandler<HardwareErrorEventArgs<TErrorTypeToApp>> HardwareError;
        bool IsConnected { get; }
        void Connect(string clientId);
        void Disconnect();
    }
}
