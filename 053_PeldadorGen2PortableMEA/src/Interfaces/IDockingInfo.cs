namespace Peldador.Gen2.PortableMEA.Interfaces
{
    /// <summary>
    /// Identity and versions of the docking station, read when it connects.
    /// </summary>
    public interface IDockingInfo : IDevice
    {
    }
}
