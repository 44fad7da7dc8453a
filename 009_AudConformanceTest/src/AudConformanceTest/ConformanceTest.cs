/*
 * Connects an audiometry test model to an external audiometry control for a conformance test. The
 * constructor creates the control and obtains an SPL meter manager. Changes to the model's ear
 * side, frequency, level, signal type and transducer are passed to the control as configuration
 * notifications, and a change of standard sets the control's standard. IsActive and IsRunning
 * raise PropertyChanged only when their value changes. UpdateEnvSensor subscribes to sensor
 * updates once and then asks the manager to refresh, and disposing calls Close.
 */
using System;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Hardware;

namespace AudConformanceTest
{
    public partial class ConformanceTest : IDisposable, IConformanceTest
    {
        /// <summary>
        /// Backing delegate for PropertyChanged; raise_PropertyChanged invokes it and does nothing
        /// while it is null.
        /// </summary>
        private PropertyChangedEventHandler m_eventHandler;
        private bool m_isOpen;
        private bool m_isActive;
        private bool m_isRunning;
        private IConfiguration m_configuration;
        private IAudiometryTestModel m_audTest;
        private ISplMeterManager m_splMeterManager;
        private CExtAudiometryCtrl m_extAudiometryCtrl;
        /// <summary>
        /// Null until UpdateEnvSensor first subscribes; a non-null value shows the subscription
        /// exists, so later calls only refresh the sensor.
        /// </summary>
        private Action<IEnvSensor> m_envSensorEventDelegate;

        public ConformanceTest(IAudiometryTestModel audTest, IConfiguration configuration)
        {
            m_isOpen = false;
            m_configuration = configuration;
            m_audTest = audTest;
            m_extAudiometryCtrl = null;
            m_envSensorEventDelegate = null;

            m_extAudiometryCtrl = new CExtAudiometryCtrl();
            m_splMeterManager = GetSplMeterManager();
        }

        public bool IsOpen => m_isOpen;

        public virtual bool IsActive
        {
            get => m_isActive;
            set
            {
                // This guard stops repeated assignments of the same value from raising events, so
                // setting true twice in a row raises only once.
                if (m_isActive != value)
                {
                    m_isActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        public virtual bool IsRunning
        {
            get => m_isRunning;
            set
            {
                if (m_isRunning != value)
                {
                    m_isRunning = value;
                    OnPropertyChanged(nameof(IsRunning));
                }
            }
        }

        /// <summary>
        /// Null when no SPL meter manager was obtained.
        /// </summary>
        public virtual ISplMeter SplMeter => m_splMeterManager?.SplMeter;

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a handler while the delegates are combined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add => m_eventHandler += value;
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove => m_eventHandler -= value;
        }

        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_eventHandler?.Invoke(sender, e);
        }

        private void OnAudTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the property names checked here are forwarded; any other name is ignored.
            if (args.PropertyName == nameof(IAudiometryTestModel.Earside))
            {
                m_extAudiometryCtrl.NotifyConfigurationChanged(CExtSDK.CConfigInfo.CParameter.ParamEarside);
            }
            else if (args.PropertyName == nameof(IAudiometryTestModel.Frequency))
            {
                m_extAudiometryCtrl.NotifyConfigurationChanged(CExtSDK.CConfigInfo.CParameter.ParamFrequency);
            }
            else if (args.PropertyName == nameof(IAudiometryTestModel.Level))
            {
                m_extAudiometryCtrl.NotifyConfigurationChanged(CExtSDK.CConfigInfo.CParameter.ParamLevel);
            }
            else if (args.PropertyName == nameof(IAudiometryTestModel.SignalType))
            {
                m_extAudiometryCtrl.NotifyConfigurationChanged(CExtSDK.CConfigInfo.CParameter.ParamSignalType);
            }
            else if (args.PropertyName == nameof(IAudiometryTestModel.Transducer))
            {
                m_extAudiometryCtrl.NotifyConfigurationChanged(CExtSDK.CConfigInfo.CParameter.ParamTransducer);
            }
            else if (args.PropertyName == nameof(IAudiometryTestModel.AudStandard))
            {
                // Only HTL25dB maps to the control's HTL25dB standard; every other standard value
                // falls back to Default.
                CExtSDK.CAudTransducer.CStandard standard = (AudStandardType)m_audTest.AudStandard == AudStandardType.HTL25dB
                    ? CExtSDK.CAudTransducer.CStandard.HTL25dB
                    : CExtSDK.CAudTransducer.CStandard.Default;
                m_extAudiometryCtrl.SetStandard(standard);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void UpdateEnvSensor()
        {
            // Any exception from resolving the manager, subscribing or updating is caught and
            // discarded, so callers never see a failure here.
            try
            {
                // When resolution yields something that is not an IEnvSensorManager, nothing
                // happens.
                if (EnvSensorManagerResolver.Resolve() is IEnvSensorManager envSensorManager)
                {
                    if (m_envSensorEventDelegate == null)
                    {
                        Action<IEnvSensor> action = EnvSensorEventDelegate;
                        m_envSensorEventDelegate = action;
                        envSensorManager.SensorUpdated += action;
                    }
                    envSensorManager.UpdateSensor();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because Close has already run through Dispose(true).
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            else
            {
                Close();
            }
        }
    }
}
