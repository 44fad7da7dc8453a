namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Device models; a serial number starts with the member name (e.g. "IM1PA..."), so the names
    /// are parsed back from it. None is the "no model" value.
    /// </summary>
    public enum DeviceModelCode
    {
        None,
        IM1PA,
        IM1PB,
        IM1PM,
        IM1PN
    }
}
