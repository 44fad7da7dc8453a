/*
 * Level weightings with explicit values 0 to 6; Undefined is the default.
 */
namespace Common.Interfaces.Enums
{
    public enum WeightingType
    {
        Undefined = 0,
        A = 1,
        B = 2,
        C = 3,
        Z = 4,
        CeilB = 5,
        EqualEnergy = 6
    }
}
