/*
 * Open does nothing when already open and subscribes only after the external control opens; Close
 * mirrors it, unsubscribing before it closes the control and clears the open flag.
 */
using Common.Interfaces.Hardware;

namespace AudConformanceTest
{
    /// <summary>
    /// Opening connects the external audiometry control and from then on forwards the test
    /// model's changes and the environment sensor's readings to it.
    /// </summary>
    public partial class ConformanceTest
    {
        public bool Open()
        {
            if (m_isOpen)
                return true;
            // A failed open returns before any subscription is made, so a later Close does nothing
            // for this instance.
            if (!m_extAudiometryCtrl.Open())
                return false;

            m_isOpen = true;
            m_audTest.PropertyChanged += OnAudTestPropertyChanged;
            UpdateEnvSensor();
            return true;
        }

        public void Close()
        {
            if (!m_isOpen)
                return;

            m_audTest.PropertyChanged -= OnAudTestPropertyChanged;
            // The sensor manager is resolved again here, and the handler is removed only when both
            // a stored handler and a manager exist.
            if (m_envSensorEventDelegate != null && EnvSensorManagerResolver.Resolve() is IEnvSensorManager envSensorManager)
                envSensorManager.SensorUpdated -= m_envSensorEventDelegate;
            m_envSensorEventDelegate = null;
            m_extAudiometryCtrl.Close();
            m_isOpen = false;
        }

        private static ISplMeterManager GetSplMeterManager()
        {
            return SplMeterManagerResolver.Resolve();
        }

        private void EnvSensorEventDelegate(IEnvSensor sensor)
        {
            // Readings that arrive after Close, or with no sensor, are dropped.
            if (m_isOpen && sensor != null)
                m_extAudiometryCtrl.SetEnvironment(sensor.Temperature, sensor.Humidity, sensor.Pressure);
        }
    }
}
