using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.CoreEx;
using Hardware.AWRCHardware;
using Hardware.CommonHardware;
using Hardware.ONEHardware;
using Hardware.WinHardware;
using Tools;

namespace Hardware.HardwareManager
{
    /// <summary>
    /// The devices the program finds and the ones chosen for each module (the hardware settings'
    /// defaults, else a found device that serves the module when automatic assignment is on). The
    /// Avant devices that the device layer lists get their driver by model (AWRC, ONE); each other
    /// sound card of the system is a Windows sound card. The list follows devices plugged in or
    /// removed once <see cref="WatchDeviceChanges"/> has started.
    /// </summary>
    public class HardwareManager : IHardwareManager
    {
        /// <summary>Error a device reports when it is removed (see AvantHardwareDevice.OnDeviceChange)</summary>
        private const uint DeviceRemovedError = 1167;

        private static readonly Dictionary<string, Func<IHardware, IHardwareDevice>> s_drivers =
            new Dictionary<string, Func<IHardware, IHardwareDevice>>(StringComparer.OrdinalIgnoreCase)
            {
                { "AWRC", hardware => new AWRC(hardware) },
                { "ONE", hardware => new ONE(hardware) },
            };

        private static readonly ModuleId[] s_deviceModules = { ModuleId.Aud, ModuleId.Rem, ModuleId.Hit };

        private readonly IConfiguration m_configuration;
        private readonly List<IHardware> m_availableDevices = new List<IHardware>();
        private DeviceChangeWatcher m_deviceChangeWatcher;

        public HardwareManager(IConfiguration configuration)
        {
            m_configuration = configuration;
            Refresh();
        }

        /// <summary>The devices found.</summary>
        public IList<IHardware> AvailableDevices => m_availableDevices;

        private HardwareSettings Settings => m_configuration.SettingsManager?.GetSetting<HardwareSettings>();

        /// <summary>The devices in use: those the modules with a device of their own (AUD, REM, HIT) get.</summary>
        public IList<IHardware> SelectedDevices => s_deviceModules.Select(m => GetHardware(m, true)).Where(h => h != null).Distinct().ToList();

        public IHardware GetActiveHardware() => GetHardware(ModuleId.Aud, true);

        /// <summary>
        /// The settings' default device of the module, found by its id, where it serves the module;
        /// else, when asked and allowed, the first found device that serves the module (see
        /// <see cref="Serves"/>).
        /// </summary>
        public IHardware GetHardware(ModuleId moduleId, bool anyIfNone)
        {
            var settings = Settings;
            var hardware = settings?.GetDefaultHardware(moduleId.HardwareNeeded());
            lock (m_availableDevices)
            {
                var found = hardware != null ? Find<IHardware>(hardware.Id) : null;
                if (found != null && Serves(found, moduleId))
                    return found;
                return anyIfNone && (settings?.AutoAssignHardware ?? true) ? m_availableDevices.FirstOrDefault(h => Serves(h, moduleId)) : null;
            }
        }

        /// <summary>
        /// True when the device serves the module, by the products its driver names: an audiometer
        /// with a transducer output serves AUD (and the modules on its device), REM hardware REM and LSM, a HIT device HIT;
        /// any device serves the other modules.
        /// </summary>
        private static bool Serves(IHardware hardware, ModuleId moduleId)
        {
            var productTypes = (hardware.Device as AvantHardwareDevice)?.ProductTypes;
            switch (moduleId.HardwareNeeded())
            {
                case ModuleId.Aud:
                    return productTypes?.Contains(ProductType.AUD) == true && hardware.Device.Outputs.Any(o => o.IsTransducer());
                case ModuleId.Rem:
                    return productTypes?.Contains(ProductType.REM) == true;
                case ModuleId.Hit:
                    return productTypes?.Contains(ProductType.HIT) == true;
                default:
                    return true;
            }
        }

        /// <summary>True when the CD drive of the settings holds a disc.</summary>
        public bool IsCdRomAvailable
        {
            get
            {
                var name = Settings?.CdDriveName;
                return !string.IsNullOrEmpty(name) && DriveInfo.GetDrives().Any(d => d.DriveType == DriveType.CDRom && d.Name.StartsWith(name) && d.IsReady);
            }
        }

        /// <summary>
        /// Lists the devices again whenever the system reports a device plugged in or removed, on
        /// the thread that calls this (the drivers' timers run on its dispatcher).
        /// </summary>
        public void WatchDeviceChanges()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            m_deviceChangeWatcher = new DeviceChangeWatcher();
            m_deviceChangeWatcher.DeviceChanged += arrived => dispatcher.BeginInvoke(new Action(Refresh));
            m_deviceChangeWatcher.Start();
        }

        /// <summary>
        /// Adds the devices that came and drops (and closes) those gone; a device still there keeps
        /// its entry, so the modules and settings holding it stay valid.
        /// </summary>
        private void Refresh()
        {
            var found = new List<IHardware>();
            foreach (var device in CModeSwitch.EnumerateDevices())
            {
                if (device.Value != null && s_drivers.TryGetValue(device.Value, out var driver))
                    found.Add(Find<AvantHardware>(device.Key) ?? new AvantHardware(device.Key, device.Value, driver, OnDeviceError));
            }
            foreach (var deviceInfo in StreamingDeviceInformation.Enumerate(false))
            {
                if (!found.Any(h => h.HardwareIds().Any(id => StreamingDeviceInformation.Match(deviceInfo.HardwareId, id))))
                    found.Add(Find<WinDevice>(deviceInfo.HardwareId) ?? new WinDevice(deviceInfo));
            }

            lock (m_availableDevices)
            {
                foreach (var gone in m_availableDevices.Except(found).ToList())
                {
                    m_availableDevices.Remove(gone);
                    (gone.Device as IDisposable)?.Dispose();
                }
                m_availableDevices.AddRange(found.Except(m_availableDevices).ToList());
            }
        }

        /// <summary>The entry of the device with the id, of the kind T (a sound card's entry is no Avant device's).</summary>
        private T Find<T>(string id) where T : class, IHardware
        {
            lock (m_availableDevices)
                return m_availableDevices.OfType<T>().FirstOrDefault(h => string.Equals(h.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        private void OnDeviceError(uint code, string message)
        {
            if (code == DeviceRemovedError)
                Refresh();
        }

        /// <summary>
        /// An Avant device as the device layer lists it: its id (also the id of its session and of
        /// its USB device) and its model, with the driver of that model.
        /// </summary>
        private class AvantHardware : IHardware
        {
            public AvantHardware(string id, string model, Func<IHardware, IHardwareDevice> driver, Action<uint, string> onDeviceError)
            {
                Id = id;
                Name = model;
                Device = driver(this);
                Device.DeviceError += onDeviceError;
            }

            public string Id { get; }

            public string HardwareId => Id;

            public IList<string> HardwareIds => null;

            public IDictionary<string, string> Options { get; } = new Dictionary<string, string>();

            public IHardwareDevice Device { get; }

            public string Name { get; }
        }
    }
}
