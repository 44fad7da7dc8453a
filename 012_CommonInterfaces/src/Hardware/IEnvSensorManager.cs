/*
 * Holds the list of sensors and one current EnvSensor and raises property changes. It also offers
 * a command, an UpdateSensor method and a SensorUpdated event that carries the sensor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Hardware
{
    public interface IEnvSensorManager : INotifyPropertyChanged
    {
        IList<IEnvSensor> EnvSensors { get; }
        IEnvSensor EnvSensor { get; }

        ISettings Settings { get; }

        ICommand ReadSensorCommand { get; }
        void UpdateSensor();
        event Action<IEnvSensor> SensorUpdated;
    }
}
