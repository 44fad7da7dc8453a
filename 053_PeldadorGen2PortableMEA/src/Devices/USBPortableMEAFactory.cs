using Peldador.Gen2.Core;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;
using System.Linq;
using WelvoVex;

namespace Peldador.Gen2.PortableMEA.Devices
{
    /// <summary>
    /// Factory for a PortableMEA model and its docking station that talk one protocol revision
    /// over USB: each device gets its own USB device manager.
    /// </summary>
    public abstract class USBPortableMEAFactory : PortableMEAFactory
    {
        /// <summary>
        /// The API versions of the protocol revision this code reads ("2.7" gives 7).
        /// </summary>
        private readonly int[] m_apiVersions;

        protected USBPortableMEAFactory(DeviceModelCode deviceModelCode, DeviceModelCode dockingDeviceModelCode, int[] apiVersions)
            : base(deviceModelCode, dockingDeviceModelCode, apiVersions, apiVersions)
        {
            m_apiVersions = apiVersions;
        }

        protected override IPortableMEADevice CreateDevice(UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor)
        {
            CheckAPIVersion(deviceDescriptor);
            return new PortableMEADevice(new PortableMEADeviceManager(new DeviceManager()), deviceDescriptor.ModelCode, deviceDescriptor.SerialNumber);
        }

        protected override IPortableMEADockingDevice CreateDockingDevice(UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor)
        {
            CheckAPIVersion(deviceDescriptor);
            return new PortableMEADockingDevice(new PortableMEADeviceManager(new DeviceManager()), deviceDescriptor.ModelCode, deviceDescriptor.SerialNumber, deviceDescriptor.APIVersion);
        }

        private void CheckAPIVersion(UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor)
        {
            if (!m_apiVersions.Contains(deviceDescriptor.APIVersion))
            {
                throw new ArgumentException($"API version {deviceDescriptor.APIVersion} is not supported", nameof(deviceDescriptor));
            }
        }
    }
}
