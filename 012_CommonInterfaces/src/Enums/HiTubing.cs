/*
 * Tubing choices; None (1) is an explicit choice, unlike the zero Undefined.
 */
namespace Common.Interfaces.Enums
{
    public enum HiTubing
    {
        Undefined = 0,
        None = 1,
        Libby4 = 2,
        Libby3 = 3,
        Cfa2 = 4,
        Cfa3 = 5,
        No13 = 6,
        SixC5 = 7,
        SixC10 = 8,
        ThinTube = 9,
        RITC = 10
    }
}
