namespace Peldador.Gen2.PortableMEA {
    /// <summary>
    /// Charge state of the device's battery.
    /// </summary>
    public class BatteryStatus {
        public bool Charging { get; private set; }

        /// <summary>
        /// Charge level in percent.
        /// </summary>
        public int ChargeLevel { get; private set; }

        public BatteryStatus(bool charging, int chargeLevel) {
            Charging = charging;
            ChargeLevel = chargeLevel;
        }
    }
}
