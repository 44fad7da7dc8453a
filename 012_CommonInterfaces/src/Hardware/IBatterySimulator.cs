/*
 * Disposable battery simulator: detects the pill type, sets voltage and impedance, and reads the
 * current.
 */
using System;
using Common.Interfaces.Core.Hit;

namespace Common.Interfaces.Hardware
{
    public interface IBatterySimulator : IDisposable
    {
        BatteryPillType Detect();

        bool SetVoltage(double voltage);

        double GetCurrent();

        bool SetImpedance(double impedance);
    }
}
