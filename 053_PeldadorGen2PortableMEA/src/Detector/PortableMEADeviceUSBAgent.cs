using Peldador.Gen2.Core;
using Peldador.Gen2.Detector.Agents;

namespace Peldador.Gen2.PortableMEA.Detector
{
    /// <summary>
    /// Detects one portable MEA model (device or docking station) among the USB devices, with the
    /// serial number and API version read by <see cref="PortableMEADeviceDetectionStrategy" />.
    /// </summary>
    internal class PortableMEADeviceUSBAgent : Gen2DeviceUSBAgent
    {
        internal PortableMEADeviceUSBAgent(DeviceModelCode modelCode, PortableMEADeviceDetectionStrategy detectionStrategy)
            : base(modelCode, detectionStrategy)
        {
        }
    }
}
