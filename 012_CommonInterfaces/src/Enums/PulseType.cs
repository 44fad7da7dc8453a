namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Zero marks an unset pulse type.
    /// </summary>
    public enum PulseType
    {
        Undefined = 0,
        Continuous = 1,
        Gated = 2
    }
}
