using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of OpenDeviceHelper: a closed device is opened on demand and closed again on Dispose;
    /// a device that was open already stays as it is.
    /// </summary>
    public partial class OpenDeviceHelper
    {
        public OpenDeviceHelper(IHardwareDevice device, bool open)
        {
            m_device = device;
            m_own = false;
            BaseHardwareDevice hardwareDevice = device as BaseHardwareDevice;
            if (open && hardwareDevice != null && !hardwareDevice.IsOpen)
            {
                hardwareDevice.IsOpen = true;
                m_own = hardwareDevice.IsOpen;
            }
        }

        private void Dispose_Members()
        {
            if (m_own)
            {
                m_own = false;
                ((BaseHardwareDevice)m_device).Close();
            }
        }
    }
}
