namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Shape of a filter passed to IFftControl.AddFilter. Values are implicit from Peak = 0, so
    /// order matters.
    /// </summary>
    public enum FilterType
    {
        Peak,
        LowPass,
        HighPass,
        LowShelf,
        HighShelf,
        Notch,
        Bandpass
    }
}
