using System;

namespace Peldador.Gen2.PortableMEA.EventArgsTypes {
    /// <summary>
    /// Raised when a docked device speaks an API version the docking station does not support.
    /// </summary>
    public class DeviceApiUnsupportedEventArgs : EventArgs {
        /// <summary>
        /// The API version of the docked device.
        /// </summary>
        public int ApiVersion { get; private set; }

        public DeviceApiUnsupportedEventArgs(int apiVersion) {
            ApiVersion = apiVersion;
        }
    }
}
