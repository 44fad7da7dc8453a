namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Zero marks an unset output.
    /// </summary>
    public enum RemOutputType
    {
        Undefined = 0,
        Speakers = 1,
        Box = 2,
        InductionCoil = 3,
        AirConduction = 4,
        /// <summary>How a curve's signal was processed: linear (a live voice) or multichannel.</summary>
        Linear = 5,
        MultiChannel = 6,
        // Live speech measured for its percentiles.
        Percentile = 7,
    }
}
