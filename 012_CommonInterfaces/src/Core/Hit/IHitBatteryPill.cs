using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitBatteryPill : INotifyPropertyChanged
    {
        /// <summary>
        /// Detect probes the battery slot and updates PillType.
        /// </summary>
        BatteryPillType Detect();
        BatteryPillType PillType { get; }

        /// <summary>
        /// SetVoltage returns false if the voltage could not be applied.
        /// </summary>
        bool SetVoltage(double voltage); // set or remove battery voltage

        /// <summary>
        /// GetCurrent returns the current in mA.
        /// </summary>
        double GetCurrent(); // in mA
    }
}
