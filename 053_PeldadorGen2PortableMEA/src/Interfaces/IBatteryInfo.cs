using Peldador.Gen2.PortableMEA.EventArgsTypes;
using System;

namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Battery info with the status.
    /// </summary>
    public interface IBatteryInfo {
        /// <summary>
        /// Gets the battery's status.
        /// </summary>
        /// <value>
        /// The battery status.
        /// </value>
        BatteryStatus BatteryStatus { get; }

        /// <summary>
        /// Raised when the battery status is changed.
        /// </summary>
        event EventHandler<BatteryStatusChangedEventArgs> BatteryStatusChanged;

    }
}
