namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Transport settings handed to a device; the base device only requires that they are given.
    /// </summary>
    public class TransportParameters
    {
    }
}
