using Peldador.Gen2.Core;
using Peldador.Gen2.Detector;
using Peldador.Gen2.Detector.Interfaces;
using System.Collections.Generic;

namespace Peldador.Gen2.PortableMEA.Detector
{
    /// <summary>
    /// Detector of one portable MEA family: a USB agent for the device and one for its docking
    /// station. Only USB device detection applies; other sniffer kinds get no agents.
    /// </summary>
    public abstract class PortableMEADetectorProxy : DetectorProxy
    {
        /// <summary>
        /// The vendor and product ids the USB library opens.
        /// </summary>
        private static readonly List<string> s_vidPid = new List<string> {
            "VID_16C0&PID_0824", "VID_16C0&PID_082A", "VID_16C0&PID_0832", "VID_16C0&PID_0833", "VID_16C0&PID_0838" };

        private readonly DeviceModelCode m_deviceModelCode;
        private readonly DeviceModelCode m_dockingModelCode;

        internal PortableMEADetectorProxy(DeviceModelCode deviceModelCode, DeviceModelCode dockingModelCode)
        {
            m_deviceModelCode = deviceModelCode;
            m_dockingModelCode = dockingModelCode;
        }

        internal override IEnumerable<ISnifferAgent> CreateAgents(DeviceSnifferType snifferType)
        {
            if (snifferType != DeviceSnifferType.USBDevice)
            {
                return new ISnifferAgent[0];
            }
            return new ISnifferAgent[] {
                new PortableMEADeviceUSBAgent(m_deviceModelCode, new PortableMEADeviceDetectionStrategy(m_deviceModelCode, s_vidPid)),
                new PortableMEADeviceUSBAgent(m_dockingModelCode, new PortableMEADeviceDetectionStrategy(m_dockingModelCode, s_vidPid))
            };
        }
    }
}
