namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Level of the device's own log; the values are those the device-specific log managers send
    /// and receive.
    /// </summary>
    public enum LogLevel
    {
    }
}
