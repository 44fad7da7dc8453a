using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of AvantHardwareDevice: the native session of the device.
    /// </summary>
    public abstract partial class AvantHardwareDevice
    {
        // The native session calls these back, so they stay referenced as long as the device.
        private DeviceChangeDelegate m_onDeviceChange;
        private DeviceErrorDelegate m_onDeviceError;

        /// <summary>
        /// Creates the native session of the device, which reports device changes and errors
        /// through the two callbacks.
        /// </summary>
        public virtual unsafe CModeSwitch* CreateModeSwitch(string deviceId, DeviceChangeDelegate changeDelegate, DeviceErrorDelegate errorDelegate)
        {
            m_onDeviceChange = changeDelegate;
            m_onDeviceError = errorDelegate;
            return CModeSwitch.Create(deviceId, Marshal.GetFunctionPointerForDelegate(changeDelegate), Marshal.GetFunctionPointerForDelegate(errorDelegate));
        }
    }
}
