using System.Linq;
using Common.Interfaces.Core.Common;
using Cores.CoreEx;

namespace Hardware.WinHardware
{
    /// <summary>
    /// A sound card of Windows that the sound system lists, as the hardware manager finds it.
    /// </summary>
    public class WinDevice : BaseWinDevice
    {
        public WinDevice(IStreamingDeviceInfo deviceInfo)
        {
            HardwareId = deviceInfo.HardwareId;
            Name = deviceInfo.DeviceName;
        }

        /// <summary>The card adds no delay of its own to the playback</summary>
        public override uint PlaybackLatency => 0;

        public override bool IsConnected => StreamingDeviceInformation.Enumerate(false).Any(d => StreamingDeviceInformation.Match(d.HardwareId, HardwareId));
    }
}
