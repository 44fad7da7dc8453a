/*
 * Carries the battery status from a poll to handlers of a battery status change.
 */
using System;

namespace Peldador.Gen2.PortableMEA.EventArgsTypes {
    public class BatteryStatusChangedEventArgs : EventArgs {
        public BatteryStatus BatteryStatus { get; private set; }

        public BatteryStatusChangedEventArgs(BatteryStatus batteryStatus) {
            BatteryStatus = batteryStatus;
        }
    }
}
