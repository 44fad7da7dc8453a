/*
 * Numeric short data type codes for stored actions, with separate left and right ear codes for
 * most kinds.
 */
namespace Noah.Enums
{
    internal enum NoahDataTypeCode : short
    {
        Undefined = 0,
        Audiogram = 1,
        RealEarLeft = 3,
        RealEarRight = 4,
        HitLeft = 5,
        HitRight = 6,
        ImpLeft = 15,
        ImpRight = 16,
        VoLeft = 23,
        VoRight = 24,
        OtherMeasurementLeft = 125,
        OtherMeasurementRight = 126,
        Journal = 256,
        Tinnitus = 270
    }
}
