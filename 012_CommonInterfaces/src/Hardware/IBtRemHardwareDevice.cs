namespace Common.Interfaces.Hardware
{
    /// <summary>A REM device whose probes are connected over Bluetooth.</summary>
    public interface IBtRemHardwareDevice : IRemHardwareDevice
    {
    }
}
