/*
 * Test audio modes, numbered implicitly, with HL as the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum TestAudioMode
    {
        HL,
        SPL,
        SPLforFF,
        Unweighted,
        Amplitude,
        AmplitudeNoPost,
        NormalHearing
    }
}
