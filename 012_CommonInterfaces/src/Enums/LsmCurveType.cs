using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Shown under the name CurveType by the enum converter.
    /// </summary>
    [EnumName("CurveType")]
    public enum LsmCurveType
    {
        Undefined = 0,
        Peaks = 1,
        Ltas = 2,
        FallingPeaks = 3,
        Rising = 4,
        Falling = 5,
        // The spectrum of the speech per band, drawn 10 dB below the LTAS scale.
        Spectrum = 6,
    }
}
