using System;

namespace WelvoVex
{
    /// <summary>
    /// Power supply reading in volts, degrees Celsius and amperes.
    /// </summary>
    public class PowerSupplyEventArgs : EventArgs
    {
        public double Voltage { get; private set; }
        public double Temperature { get; private set; }
        public double Current { get; private set; }

        public PowerSupplyEventArgs(double voltage, double temperature, double current)
        {
            Voltage = voltage;
            Temperature = temperature;
            Current = current;
        }
    }
}
