namespace Peldador.Gen2.PortableMEA.Interfaces
{
    /// <summary>
    /// Identity and versions of the portable MEA device, read when it connects or docks.
    /// </summary>
    public interface IDeviceInfo : IDevice
    {
    }
}
