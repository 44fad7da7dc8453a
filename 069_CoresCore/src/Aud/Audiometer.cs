using System;
using Common.Interfaces.Hardware;
using Cores.AudCore;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The audiometer of a device: the audiometer core on the device's sound device, which it opens
    /// on activation, and the name and ids of that sound device.
    /// </summary>
    public class Audiometer : BaseAudiometer
    {
        public Audiometer(IHardware hardware, IntPtr hwnd)
            : base(hardware, hwnd)
        {
        }

        /// <summary>
        /// Opens the device if it is closed (a quick open skips its start-up sequence), then
        /// activates the audiometer.
        /// </summary>
        public virtual void Activate(bool quickOpen)
        {
            var device = Hardware.Device;
            if (!device.IsOpen)
                device.Open(quickOpen);
            Activate();
        }

        /// <summary>Name of the sound device the audiometer plays on; null without one.</summary>
        public string AudioDeviceName => StreamingDeviceInfo?.DeviceName;

        public string AudioDeviceId => StreamingDeviceInfo?.DeviceId;

        public Guid AudioDeviceGuid => StreamingDeviceInfo?.DeviceGuid ?? Guid.Empty;
    }
}
