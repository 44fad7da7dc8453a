using WelvoVex;
using Peldador.Gen2.Core;
using Peldador.Gen2.PortableMEA.EventArgsTypes;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using log4net;
using System;
using System.Reflection;
using System.Threading;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Battery state of a portable MEA device. It is read on Initialize and then polled, and
    /// BatteryStatusChanged is raised on the timer thread when charging or level change.
    /// </summary>
    internal class PortableMEABatteryManager : IBatteryInfo, IDisposable
    {
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int POLLING_INTERVAL = 10000; // ms
        private const byte BATTERY_INDEX = 0;

        private readonly IPortableMEADeviceManager m_deviceManager;
        private readonly object m_lock;
        private Timer m_timer;
        private BatteryStatus m_batteryStatus;
        private string m_serialNumber;

        public event EventHandler<BatteryStatusChangedEventArgs> BatteryStatusChanged;

        internal PortableMEABatteryManager(IPortableMEADeviceManager deviceManager)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            m_deviceManager = deviceManager;
            m_lock = new object();
        }

        /// <summary>
        /// Null until Initialize has read the battery, and again after Reset.
        /// </summary>
        public BatteryStatus BatteryStatus
        {
            get { return m_batteryStatus; }
        }

        /// <exception cref="PortableMEACommunicationException">The battery could not be read.</exception>
        internal void Initialize(DeviceModelCode modelCode, string serialNumber)
        {
            lock (m_lock)
            {
                m_serialNumber = serialNumber;
                m_batteryStatus = ReadBatteryStatus();
                m_log.Info($"Battery of {modelCode} {serialNumber}: {m_batteryStatus.ChargeLevel}%, charging: {m_batteryStatus.Charging}");
                m_timer?.Dispose();
                m_timer = new Timer(OnPollingTimer, null, POLLING_INTERVAL, POLLING_INTERVAL);
            }
        }

        internal void Reset()
        {
            lock (m_lock)
            {
                m_timer?.Dispose();
                m_timer = null;
                m_batteryStatus = null;
            }
        }

        public void Dispose()
        {
            Reset();
        }

        private BatteryStatus ReadBatteryStatus()
        {
            ERROR_MSG em = m_deviceManager.GetBatteryStatus(BATTERY_INDEX, out bool charging, out short chargeLevel);
            if (em != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException(nameof(m_deviceManager.GetBatteryStatus), em);
            }
            return new BatteryStatus(charging, chargeLevel);
        }

        private void OnPollingTimer(object state)
        {
            BatteryStatus changed = null;
            lock (m_lock)
            {
                // A timer tick that was already queued when Reset ran finds no timer and stops.
                if (m_timer == null)
                {
                    return;
                }
                try
                {
                    BatteryStatus status = ReadBatteryStatus();
                    if (status.Charging != m_batteryStatus.Charging || status.ChargeLevel != m_batteryStatus.ChargeLevel)
                    {
                        m_batteryStatus = status;
                        changed = status;
                    }
                }
                catch (PortableMEACommunicationException ex)
                {
                    m_log.Warn($"Battery of {m_serialNumber} could not be read: {ex.ErrorCode}");
                }
            }

            // Raised outside the lock, so a handler may read BatteryStatus or Reset.
            if (changed != null)
            {
                BatteryStatusChanged?.Invoke(this, new BatteryStatusChangedEventArgs(changed));
            }
        }
    }
}
