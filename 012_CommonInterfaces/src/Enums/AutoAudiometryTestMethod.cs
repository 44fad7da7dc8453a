/*
 * Automatic audiometry procedures, with Undefined as the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum AutoAudiometryTestMethod
    {
        Undefined = 0,
        Ascending = 1,
        Bracketing = 2,
        US_Bell = 3,
        UK_British_Society = 4
    }
}
