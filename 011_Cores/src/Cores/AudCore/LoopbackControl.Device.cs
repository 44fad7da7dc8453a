namespace Cores.AudCore
{
    /// <summary>
    /// Rest of LoopbackControl.
    /// </summary>
    public partial class LoopbackControl
    {
        /// <summary>
        /// The audiometer cannot play its own sound back: a device that is the audiometer's
        /// hardware is dropped.
        /// </summary>
        protected virtual void CheckSelfDevice()
        {
            var deviceInfo = this.m_deviceInfo;
            if (deviceInfo == null || deviceInfo.HardwareId == null)
                return;
            var hardware = this.m_audiometer.Hardware;
            var hardwareIds = hardware.HardwareIds ?? new[] { hardware.HardwareId };
            foreach (var hardwareId in hardwareIds)
            {
                if (deviceInfo.Match(hardwareId))
                {
                    this.m_deviceInfo = null;
                    return;
                }
            }
        }
    }
}
