using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.Audiometry
{
    /// <summary>An audiometer whose headset is connected over Bluetooth.</summary>
    public interface IBtAudHardwareDevice : IAudHardwareDevice
    {
    }
}
