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
        Bandpass,
        /// <summary>Low pass of the order kept in the point's Q.</summary>
        HighOrderLowPass,
        /// <summary>High pass of the order kept in the point's Q.</summary>
        HighOrderHighPass
    }

    public static class FilterTypeExtensions
    {
        /// <summary>True for the filters described by their order rather than Q or bandwidth.</summary>
        public static bool IsHighOrder(this FilterType filter) =>
            filter == FilterType.HighOrderLowPass || filter == FilterType.HighOrderHighPass;
    }
}
