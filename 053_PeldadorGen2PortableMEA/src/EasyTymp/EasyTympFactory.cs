using Peldador.Gen2.Core;
using Peldador.Gen2.Detector.DeviceDescriptors;
using Peldador.Gen2.PortableMEA.Devices;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;
using System.Linq;
using WelvoVex;

namespace Peldador.Gen2.PortableMEA.EasyTymp.Devices
{
    /// <summary>
    /// Creates EasyTymp devices (IM1PM) and docking stations (IM1PN), each with its own USB
    /// device manager.
    /// </summary>
    public class EasyTympFactory : PortableMEAFactory
    {
        /// <summary>
        /// The API version of the protocol revision this code reads ("2.7" gives 7).
        /// </summary>
        private static readonly int[] s_apiVersions = { 7 };

        public static EasyTympFactory Instance { get; } = new EasyTympFactory();

        private EasyTympFactory()
            : base(DeviceModelCode.IM1PM, DeviceModelCode.IM1PN, s_apiVersions, s_apiVersions)
        {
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

        private static void CheckAPIVersion(UniqueDeviceInstanceWithAPIDescriptor deviceDescriptor)
        {
            if (!s_apiVersions.Contains(deviceDescriptor.APIVersion))
            {
                throw new ArgumentException($"API version {deviceDescriptor.APIVersion} is not supported", nameof(deviceDescriptor));
            }
        }
    }
}
