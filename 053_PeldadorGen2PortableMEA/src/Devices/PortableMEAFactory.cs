using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Peldador.Gen2.Core;
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using Peldador.Gen2.Detector.USBDeviceDetectionStrategies;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.Detector;

namespace Peldador.Gen2.PortableMEA.Devices {
    /// <summary>
    /// Base device factory for the PortableMEA implementation.
    /// An implementation for a specific device derives from this class.
    /// </summary>
    /// <remarks>
    /// NOTE! This factory, including all of its base classes and interfaces and classes they reference, makes up the HardwareAPI for PortableMEA. Since these can change over time, care must be taken when changing them.<br />
    /// Maintain existing method signatures and properties for at least one major release a suitable deprecation notice, so API users have time to make the required changes.<br />
    /// Try to be forward compatible, so any changes are backwards compatible. E.g. only add new overloads instead of adding or changing optional parameters.
    /// </remarks>
    public abstract class PortableMEAFactory {
        /// <summary>
        /// Lock for the device and docking device collections
        /// </summary>
        private object m_getDeviceLock;

        /// <summary>
        /// The supported device model code
        /// </summary>
        private DeviceModelCode m_supportedDeviceModelCode;

        /// <summary>
        /// The supported device model code for docking devices
        /// </summary>
        private DeviceModelCode m_supportedDockingDeviceModelCode;

        /// <summary>
        /// The supported device API version
        /// </summary>
        private IEnumerable<int> m_supportedDeviceAPIVersions;

        /// <summary>
        /// The supported docking device API version
        /// </summary>
        private IEnumerable<int> m_supportedDockingDeviceAPIVersions;

        /// <summary>
        /// The created devices
        /// </summary>
        private Dictionary<UniqueDeviceInstanceWithAPIDescriptor, IPortableMEADevice> m_devices;

        /// <summary>
        /// The created docking devices
        /// </summary>
        private Dictionary<UniqueDeviceInstanceWithAPIDescriptor, IPortableMEADockingDevice> m_dockingDevices;

        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates a device of a specific type. Only called for devices that were not detected yet or have been Disposed already.
        /// Should be implemented to return the specific device implementation.
        /// </summary>
        /// <param name="deviceDescriptor">The descriptor of the device to be created (containing the serial number, ModelCode and API version).</param>
        /// <returns><see cref="IPortableMEADevice" /> with correct features based on the model code</returns>
        /// <exception cref="System.ArgumentException"><paramref name="deviceDescriptor" /> does not contain values the factory is compatible with. The exception message should describe the incompatibility.</exception>
        protected abstract IPortableMEADevice CreateDevice(UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor);

        /// <summary>
        /// Creates a docking device of a specific type. Only called for devices that were not detected yet or have been Disposed already.
        /// Should be implemented to return the specific device implementation.
        /// </summary>
        /// <param name="deviceDescriptor">The descriptor of the device to be created (containing the serial number, ModelCode and API version).</param>
        /// <returns><see cref="IPortableMEADockingDevice" /> with correct features based on the model code</returns>
        /// <exception cref="System.ArgumentException"><paramref name="deviceDescriptor" /> does not contain values the factory is compatible with. The exception message should describe the incompatibility.</exception>
        protected abstract IPortableMEADockingDevice CreateDockingDevice(UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor);

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableMEAFactory"/> class.
        /// </summary>
        /// <param name="supportedDeviceModelCode">The supported device model code.</param>
        /// <param name="supportedDockingDeviceModelCode">The supported docking device model code.</param>
        /// <param name="supportedDeviceAPIVersions">The supported device API versions.</param>
        /// <param name="supportedDockingDeviceAPIVersions">The supported docking device API versions.</param>
        /// <exception cref="System.ArgumentException">
        /// supportedDeviceModelCode cannot be None - supportedDeviceModelCode
        /// or
        /// supportedDockingDeviceModelCode cannot be None - supportedDockingDeviceModelCode
        /// or
        /// supportedDeviceAPIVersions cannot be null or empty - supportedDeviceAPIVersions
        /// or
        /// supportedDockingDeviceAPIVersions cannot be null or empty - supportedDockingDeviceAPIVersions
        /// </exception>
        protected PortableMEAFactory(DeviceModelCode supportedDeviceModelCode, DeviceModelCode supportedDockingDeviceModelCode, IEnumerable<int> supportedDeviceAPIVersions, IEnumerable<int> supportedDockingDeviceAPIVersions)
        {
            // Both model codes are checked against None before anything is stored, so GetDevice
            // and the Dispose methods can compare against a real code and never have to handle an
            // unset one.
            if (supportedDeviceModelCode == DeviceModelCode.None) {
                throw new ArgumentException("supportedDeviceModelCode cannot be None", nameof(supportedDeviceModelCode));
            }
            if (supportedDockingDeviceModelCode == DeviceModelCode.None) {
                throw new ArgumentException("supportedDockingDeviceModelCode cannot be None", nameof(supportedDockingDeviceModelCode));
            }
            // Any() walks the sequence once here, and the sequence is stored as given, not copied,
            // so a lazy or later-changed sequence is what the DeviceAPIException messages will
            // list.
            if (supportedDeviceAPIVersions == null || !supportedDeviceAPIVersions.Any()) {
                throw new ArgumentException("supportedDeviceAPIVersions cannot be null or empty", nameof(supportedDeviceAPIVersions));
            }
            if (supportedDockingDeviceAPIVersions == null || !supportedDockingDeviceAPIVersions.Any()) {
                throw new ArgumentException("supportedDockingDeviceAPIVersions cannot be null or empty", nameof(supportedDockingDeviceAPIVersions));
            }
            m_supportedDeviceModelCode = supportedDeviceModelCode;
            m_supportedDockingDeviceModelCode = supportedDockingDeviceModelCode;
            m_supportedDeviceAPIVersions = supportedDeviceAPIVersions;
            m_supportedDockingDeviceAPIVersions = supportedDockingDeviceAPIVersions;
            // The device and docking collections share one lock but stay separate, so a device and
            // a docking station may have the same serial number without clashing.
            m_devices = new Dictionary<UniqueDeviceInstanceWithAPIDescriptor, IPortableMEADevice>();
            m_dockingDevices = new Dictionary<UniqueDeviceInstanceWithAPIDescriptor, IPortableMEADockingDevice>();
            m_getDeviceLock = new object();
        }

        /// <summary>
        /// Gets a device. This method uses the <paramref name="deviceDescriptor" /> to retrieve an existing device that was created before or to create a new device.
        /// This factory model supports multiple instances for different devices, however it only supports one device per serial number.
        /// </summary>
        /// <param name="deviceDescriptor">The descriptor of the device to be obtained (containing the serial number, ModelCode and API version).</param>
        /// <returns>
        /// <see cref="IPortableMEADevice" />
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="deviceDescriptor" /> is null
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="deviceDescriptor" />.ModelCode does not match the supported device model code
        /// </exception>
        /// <exception cref="DeviceAPIException"><paramref name="deviceDescriptor" />.APIVersion does not match the APIVersion that was created while creating/obtaining an instance for this serial number<br />
        /// -or-<br />
        /// <paramref name="deviceDescriptor" /> does not contain values the factory is compatible with.</exception>
        public IPortableMEADevice GetDevice(UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor) {
            if (deviceDescriptor == null) {
                throw new ArgumentNullException(nameof(deviceDescriptor), "DeviceDescriptor cannot be null");
            }
            // The model code is checked outside the lock because it only reads fields set in the
            // constructor.
            if (deviceDescriptor.ModelCode != m_supportedDeviceModelCode) {
                throw new ArgumentException($"Device descriptor for model code {deviceDescriptor.ModelCode.ToDescription()} does not match an {m_supportedDeviceModelCode.ToDescription()} device",
                    nameof(deviceDescriptor));
            }

            // The lookup and the Add have to run under one lock, or two threads asking for the
            // same new serial number could both call CreateDevice and the second Add would throw
            // on the dictionary.
            lock (m_getDeviceLock) {
                IPortableMEADevice device = null;
                // The match is on serial number alone, ignoring case, not on the whole descriptor
                // key, so "abc" and "ABC" share one instance whatever API version the new
                // descriptor has.
                if (m_devices.Any(x => x.Key.SerialNumber.Equals(deviceDescriptor.SerialNumber, StringComparison.OrdinalIgnoreCase))) {
                    var deviceKeyPair = m_devices.First(x => x.Key.SerialNumber.Equals(deviceDescriptor.SerialNumber, StringComparison.OrdinalIgnoreCase));
                    // One instance is kept per serial number with a fixed API version; a later
                    // request with another version fails instead of quietly handing back an object
                    // built for the old protocol.
                    if (deviceKeyPair.Key.APIVersion != deviceDescriptor.APIVersion) {
                        throw new DeviceAPIException(m_supportedDeviceAPIVersions, deviceDescriptor.APIVersion,
                            $"API version mismatch. Existing device was created with API version {deviceKeyPair.Key.APIVersion}, and now requires API version {deviceDescriptor.APIVersion}.", true);
                    }
                    device = deviceKeyPair.Value;
                    m_log.Info($"PortableMEAFactory returned an instance of IPortableMEADevice for serial number {deviceDescriptor.SerialNumber}");
                }
                else {
                    // CreateDevice signals an incompatible descriptor with ArgumentException; that
                    // is turned into DeviceAPIException so callers see the same exception type as
                    // for a version mismatch.
                    try {
                        device = CreateDevice(deviceDescriptor);
                    }
                    catch (ArgumentException ex) {
                        throw new DeviceAPIException(m_supportedDeviceAPIVersions, deviceDescriptor.APIVersion,
                            $"API version mismatch. Factory only supports API versions: {string.Join(", ", m_supportedDeviceAPIVersions)}, while the descriptor reports API version {deviceDescriptor.APIVersion}",ex, true);
                    }
                    // Adding happens only after CreateDevice returns, so a failed creation leaves
                    // nothing cached and the next call tries again.
                    m_devices.Add(deviceDescriptor, device);
                    m_log.Info($"{nameof(PortableMEAFactory)} created and returned an instance of {nameof(IPortableMEADevice)} for serial number {deviceDescriptor.SerialNumber} and API version {deviceDescriptor.APIVersion}");
                }
                return device;
            }
        }

        /// <summary>
        /// Disposes a device.
        /// </summary>
        /// <param name="deviceSerialNumber">The device serial number.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="deviceSerialNumber"/> is null or whiteSpace.</exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="deviceSerialNumber" /> does not match the supported device model code
        /// </exception>
        public void DisposeDevice(string deviceSerialNumber) {
            if (string.IsNullOrWhiteSpace(deviceSerialNumber)) {
                throw new ArgumentNullException(nameof(deviceSerialNumber), "Device serial number cannot be null or whitespace");
            }
            lock (m_getDeviceLock) {
                // The first five characters of the serial number must parse as a DeviceModelCode
                // name or value. A serial number shorter than five characters throws
                // ArgumentOutOfRangeException from Substring, not the documented
                // ArgumentException.
                if (Enum.TryParse(deviceSerialNumber.Substring(0, 5), out DeviceModelCode allocatedDeviceType)) {
                    if (allocatedDeviceType != m_supportedDeviceModelCode) {
                        throw new ArgumentException($"Device serial number {deviceSerialNumber} does not match an {m_supportedDeviceModelCode.ToDescription()} device", nameof(deviceSerialNumber));
                    }
                    if (m_devices.Any(x => x.Key.SerialNumber.Equals(deviceSerialNumber, StringComparison.OrdinalIgnoreCase))) {
                        var deviceKeyPair = m_devices.First(x => x.Key.SerialNumber.Equals(deviceSerialNumber, StringComparison.OrdinalIgnoreCase));
                        // The entry is removed before anything is disposed, so if a Dispose
                        // throws, the serial number is already free and the next GetDevice builds
                        // a new instance.
                        m_devices.Remove(deviceKeyPair.Key);
                        // Features are disposed before the device they belong to.
                        foreach (var supportedFeature in deviceKeyPair.Value.SupportedFeatures) {
                            if (supportedFeature is IDisposable disposableFeature) {
                                disposableFeature.Dispose();
                            }
                        }
                        if (deviceKeyPair.Value is IDisposable disposableDevice) {
                            disposableDevice.Dispose();
                        }
                    }
                    else {
                        // Disposing an unknown or already removed serial number throws instead of
                        // doing nothing, so a double dispose shows up at the caller.
                        throw new InvalidOperationException($"Device {deviceSerialNumber} already disposed.");
                    }
                }
                else {
                    throw new ArgumentException($"Device serial number {deviceSerialNumber} does not contain a valid device model code", nameof(deviceSerialNumber));
                }
            }
        }

        /// <summary>
        /// Gets a docking device. This method uses the <paramref name="deviceDescriptor" /> to retrieve an existing device that was created before or to create a new device.
        /// This factory model supports multiple instances for different devices, however it only supports one device per serial number.
        /// </summary>
        /// <param name="deviceDescriptor">The descriptor of the device to be obtained (containing the serial number, ModelCode and API version).</param>
        /// <returns>
        /// <see cref="IPortableMEADockingDevice" />
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="deviceDescriptor" /> is null
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="deviceDescriptor" />.ModelCode does not match the supported docking device model code
        /// </exception>
        /// <exception cref="DeviceAPIException"><paramref name="deviceDescriptor" />.APIVersion does not match the APIVersion that was created while creating/obtaining an instance for this serial number<br />
        /// -or-<br />
        /// <paramref name="deviceDescriptor" /> does not contain values the factory is compatible with.</exception>
        public IPortableMEADockingDevice GetDockingDevice(UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor) {
            if (deviceDescriptor == null) {
                throw new ArgumentNullException(nameof(deviceDescriptor), "DeviceDescriptor cannot be null");
            }
            if (deviceDescriptor.ModelCode != m_supportedDockingDeviceModelCode) {
                throw new ArgumentException($"Device descriptor for model code {deviceDescriptor.ModelCode.ToDescription()} does not match an {m_supportedDockingDeviceModelCode.ToDescription()} device",
                    nameof(deviceDescriptor));
            }

            // Docking devices follow the same lookup, version check and create-then-add steps as
            // GetDevice, under the same shared lock.
            lock (m_getDeviceLock) {
                IPortableMEADockingDevice dockingDevice = null;
                if (m_dockingDevices.Any(x => x.Key.SerialNumber.Equals(deviceDescriptor.SerialNumber, StringComparison.OrdinalIgnoreCase))) {
                    var deviceKeyPair = m_dockingDevices.First(x => x.Key.SerialNumber.Equals(deviceDescriptor.SerialNumber, StringComparison.OrdinalIgnoreCase));
                    if (deviceKeyPair.Key.APIVersion != deviceDescriptor.APIVersion) {
                        throw new DeviceAPIException(m_supportedDockingDeviceAPIVersions, deviceDescriptor.APIVersion,
                            $"API version mismatch. Existing docking device was created with API version {deviceKeyPair.Key.APIVersion}, and now requires API version {deviceDescriptor.APIVersion}.", true);
                    }
                    dockingDevice = deviceKeyPair.Value;
                    m_log.Info($"PortableMEAFactory returned an instance of IPortableMEADockingDevice for serial number {deviceDescriptor.SerialNumber}");
                }
                else {
                    try {
                        dockingDevice = CreateDockingDevice(deviceDescriptor);
                    }
                    catch (ArgumentException ex) {
                        throw new DeviceAPIException(m_supportedDockingDeviceAPIVersions, deviceDescriptor.APIVersion,
                            $"API version mismatch. Factory only supports API versions: {string.Join(", ", m_supportedDockingDeviceAPIVersions)}, while the descriptor reports API version {deviceDescriptor.APIVersion}",ex, true);
                    }
                    m_dockingDevices.Add(deviceDescriptor, dockingDevice);
                    m_log.Info($"{nameof(PortableMEAFactory)} created and returned an instance of {nameof(IPortableMEADockingDevice)} for serial number {deviceDescriptor.SerialNumber} and API version {deviceDescriptor.APIVersion}");
                }
                return dockingDevice;
            }
        }

        /// <summary>
        /// Disposes a docking device.
        /// </summary>
        /// <param name="dockingSerialNumber">The docking serial number.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="dockingSerialNumber"/> is null or whiteSpace.</exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="dockingSerialNumber" /> does not match the supported docking device model code
        /// </exception>
        public void DisposeDockingDevice(string dockingSerialNumber) {
            if (string.IsNullOrWhiteSpace(dockingSerialNumber)) {
                throw new ArgumentNullException(nameof(dockingSerialNumber), "Docking serial number cannot be null or whitespace");
            }
            lock (m_getDeviceLock) {
                // Same five-character model code rule as DisposeDevice, checked against the
                // docking model code.
                if (Enum.TryParse(dockingSerialNumber.Substring(0, 5), out DeviceModelCode allocatedDeviceType)) {
                    if (allocatedDeviceType != m_supportedDockingDeviceModelCode) {
                        throw new ArgumentException($"Docking device serial number {dockingSerialNumber} does not match an {m_supportedDockingDeviceModelCode.ToDescription()} device", nameof(dockingSerialNumber));
                    }
                    if (m_dockingDevices.Any(x => x.Key.SerialNumber.Equals(dockingSerialNumber, StringComparison.OrdinalIgnoreCase))) {
                        var deviceKeyPair = m_dockingDevices.First(x => x.Key.SerialNumber.Equals(dockingSerialNumber, StringComparison.OrdinalIgnoreCase));
                        // Removed before disposing, for the same reason as in DisposeDevice.
                        m_dockingDevices.Remove(deviceKeyPair.Key);
                        foreach (var supportedFeature in deviceKeyPair.Value.SupportedFeatures) {
                            if (supportedFeature is IDisposable disposableFeature) {
                                disposableFeature.Dispose();
                            }
                        }
                        if (deviceKeyPair.Value is IDisposable disposableDevice) {
                            disposableDevice.Dispose();
                        }
                    }
                    else {
                        throw new InvalidOperationException($"Docking Device {dockingSerialNumber} already disposed.");
                    }
                }
                else {
                    throw new ArgumentException($"Docking serial number {dockingSerialNumber} does not contain a valid docking device model code", nameof(dockingSerialNumber));
                }
            }
        }
    }
}
