namespace Peldador.Gen2.Core.Interfaces
{
    /// <summary>
    /// Identity and versions of a connected device.
    /// </summary>
    public interface IDevice
    {
        DeviceModelCode ModelCode { get; }
        string SerialNumber { get; }
        HardwareVersion HardwareVersion { get; }
        SoftwareVersion FirmwareVersion { get; }
        SoftwareVersion BootloaderVersion { get; }
    }
}
