/*
 * Maps a raw BoardPumpType into settable properties: eight bool flags unpacked from the single
 * pumpbits value, and pressure and rate values copied into int properties. The parameterless
 * constructor leaves every flag false and every value 0.
 */
namespace WelvoVex
{
    /// <summary>
    /// Klls-Type pressure pump class derived from BoardPumpType struct
    /// </summary>
    public class PumpType
    {
        public bool pump_enabled { get; set; }
        public bool ctrl_enabled { get; set; }
        public bool int_ext { get; set; }
        public bool etf_mode { get; set; }
        public bool pump_calib { get; set; }
        public bool over_current { get; set; }
        public bool leakage { get; set; }
        public bool pwr_fail { get; set; }
        public int CurrentPressureInt { get; set; }
        public int CurrentPressureExt { get; set; }
        public int CurrentTargetPressure { get; set; }
        public int FinalTargetPressure { get; set; }
        public int PressureRate { get; set; }
        /// <summary>
        /// Unlike the members above, this is a field, and neither constructor assigns it, so it
        /// stays 0 until set directly.
        /// </summary>
        public short MotorPower;

        public PumpType() { }

        /// <summary>
        /// For pumpbits 0x05 only pump_enabled and int_ext come out true, while 0xFF sets all eight
        /// flags.
        /// </summary>
        public PumpType(BoardPumpType pump)
        {
            // Each flag below is read from its own bit of pumpbits, bit 0 through bit 7 in order.
            this.pump_enabled = (pump.pumpbits & 0x01) != 0;
            this.ctrl_enabled = (pump.pumpbits & 0x02) != 0;
            this.int_ext = (pump.pumpbits & 0x04) != 0;
            this.etf_mode = (pump.pumpbits & 0x08) != 0;
            this.pump_calib = (pump.pumpbits & 0x10) != 0;
            this.over_current = (pump.pumpbits & 0x20) != 0;
            this.leakage = (pump.pumpbits & 0x40) != 0;
            this.pwr_fail = (pump.pumpbits & 0x80) != 0;
            // Pressure and rate values are copied one to one, with no scaling or range check.
            this.CurrentPressureInt = pump.CurrentPressureInt;
            this.CurrentPressureExt = pump.CurrentPressureExt;
            this.CurrentTargetPressure = pump.CurrentTargetPressure;
            this.FinalTargetPressure = pump.FinalTargetPressure;
            this.PressureRate = pump.PressureRate;
        }
    }
}
