/*
 * Disposable sensor exposing its name, serial, Flags, optional calibration time, nullable
 * temperature, humidity and pressure readings, an Update call and its settings.
 */
using System;

using Common.Interfaces.Setup;

namespace Common.Interfaces.Hardware
{
    public interface IEnvSensor : IDisposable
    {
        string Name { get; }
        EnvSensorType Flags { get; }
        string Serial { get; }
        DateTime? CalibrationTime { get; }

        double? Temperature { get; }
        double? Humidity { get; }
        double? Pressure { get; }

        void Update();

        ISettings Settings { get; }
    }
}
