using Common.Config.Attributes;

using AccessRight = Common.Interfaces.Setup.SettingFlags;

namespace Common.Config.Suite
{
    /// <summary>
    /// The environmental conditions a calibration is made in, as the calibration setup shows them;
    /// each is null when not measured.
    /// </summary>
    [SettingFlags(AccessRight.AppUserFile)]
    public class EnvironmentSettings : Settings
    {
        private double? m_temperature;
        private double? m_pressure;
        private double? m_humidity;

        public double? Temperature
        {
            get => m_temperature;
            set => SetProperty(value, ref m_temperature);
        }

        public double? Pressure
        {
            get => m_pressure;
            set => SetProperty(value, ref m_pressure);
        }

        public double? Humidity
        {
            get => m_humidity;
            set => SetProperty(value, ref m_humidity);
        }
    }
}
