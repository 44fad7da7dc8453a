/*
 * Vocal effort levels; Automatic (1) comes before the fixed levels Normal to Shout.
 */
namespace Common.Interfaces.Enums
{
    public enum VocalEffortType
    {
        Undefined = 0,

        Automatic,

        Normal,
        Raised,
        Loud,
        Shout
    }
}
