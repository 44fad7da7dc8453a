namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Default connection methods, typically these raise the <see cref="IManager.DeviceConnected" /> and <see cref="IManager.DeviceDisconnected" /> events if implemented correctly.
    /// </summary>
    public interface IPortableMEAConnectionHandler {
        /// <summary>
        /// Gets a value indicating whether this PortableMEA is connected.<br />This reflects that the PortableMEA device is in the state that all commands, including data transfer can be performed.
        /// </summary>
        /// <value>
        /// <c>true</c> when this instance is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected { get; }

        /// <summary>
        /// Connects to the device. This should be called in a background thread if possible, or need it cannot be called within a volley based API, as a volley will be issued which may result in blocking calls.
        /// Raises a <see cref="IManager.DeviceConnected"/> event in the <see cref="IManager"/> if connecting to the device was successful.
        /// </summary>
        /// <exception cref="Peldador.Gen2.Core.Exceptions.BaseAPIException">BaseAPIException with type <see cref="Peldador.Gen2.Core.Exceptions.ExceptionType.GenericError" /> The device could not be claimed</exception>
        /// <exception cref="System.InvalidOperationException">Device is already connected.</exception>
        void Connect();

        /// <summary>
        /// Physically disconnects from the device. This disables communication with the device.
        /// Raises a <see cref="IManager.DeviceDisconnected" /> event in the <see cref="IManager" /> if disconnecting from the device was successful.
        /// </summary>
        /// <exception cref="Peldador.Gen2.Core.Exceptions.BaseAPIException">BaseAPIException with type <see cref="Peldador.Gen2.Core.Exceptions.ExceptionType.GenericError" /> The device could not be released</exception>
        /// <exception cref="System.InvalidOperationException">Device is not connected.</exception>
        void Disconnect();
    }
}
