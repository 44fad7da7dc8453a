/*
 * Data record of power supply readings: a revision, short voltage and current values, supply type,
 * charging status and a battery-present flag, all freely settable.
 */
namespace WelvoVex
{
    public class PowerSupplyInfo
    {
        public int Revision { get; set; }
        public short BackupBatteryVoltage { get; set; }
        public short BatteryVoltage { get; set; }
        public short BusVoltage { get; set; }
        public short ActualCurrent { get; set; }
        public short CurrentLimit { get; set; }
        public PowerSupplyType PowerSupplyType { get; set; }
        public ChargingStatus ChargingStatus { get; set; }
        public bool BatteryPluggedIn { get; set; }
    }


}
