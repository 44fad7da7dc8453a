namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Optional device lock/pin handling.
    /// </summary>
    public interface IDeviceLock {
        /// <summary>
        /// Gets a value indicating whether this instance is device locked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is device locked; otherwise, <c>false</c>.
        /// </value>
        bool IsDeviceLocked { get; }

        /// <summary>
        /// Unlocks the device.
        /// </summary>
        /// <param name="pin">The pin.</param>
        void UnlockDevice(string pin);
    }
}
