using Hardware.CommonHardware;

namespace Hardware.AWRCHardware
{
    /// <summary>
    /// Sound monitor bound to one AWRC device, which it holds for its whole lifetime.
    /// </summary>
    internal class SoundMonitor : BaseSoundMonitor
    {
        private AWRC m_device;

        public SoundMonitor(AWRC device)
        {
            m_device = device;
        }
    }
}
