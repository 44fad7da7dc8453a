/*
 * Signal pulsing modes, with Undefined as the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum PulseType
    {
        Undefined = 0,
        Continuous = 1,
        Gated = 2,
        ToneBurst = 3,
        Short = 4,
        Long = 5,
        Intermittent = 6
    }
}
