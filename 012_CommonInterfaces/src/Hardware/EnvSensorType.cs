/*
 * Bit flags naming environment readings: temperature, humidity and pressure.
 */
using System;

namespace Common.Interfaces.Hardware
{
    [Flags]
    public enum EnvSensorType
    {
        Default = 0x0000, // 0 == All flags

        Temperature = 1 << 0,
        Humidity = 1 << 1,
        Pressure = 1 << 2,
    }
}
