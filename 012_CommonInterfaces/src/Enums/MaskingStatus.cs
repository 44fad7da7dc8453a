/*
 * Masking check results, from not needed through under, correct and over masking.
 */
namespace Common.Interfaces.Enums
{
    public enum MaskingStatus
    {
        Undefined = 0,
        MaskingNotNeeded = 1,
        UnderMasking = 2,
        CorrectMasking = 3,
        OverMasking = 4,
        MaskingDilemma = 5
    }
}
