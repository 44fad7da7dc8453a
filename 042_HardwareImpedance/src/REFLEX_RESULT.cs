/*
 * Outcome codes for each tested reflex level, stored as 16-bit values.
 */
namespace Hardware.Impedance
{
    public enum REFLEX_RESULT : short
    {
        REFLEX_FOUND = 0,
        REFLEX_NOT_FOUND = 1,
        COULDNT_MAKE_REFLEX_BIG_ENOUGH = 2,
        COULDNT_MAKE_REFLEX_SMALL_ENOUGH = 3,
    }
}
