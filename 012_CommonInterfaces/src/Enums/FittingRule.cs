/*
 * Numbered choices of fitting rule. Undefined is zero, so a default-initialized value means no
 * rule is chosen.
 */
namespace Common.Interfaces.Enums
{
    public enum FittingRule
    {
        Undefined = 0,
        Pogo = 1,
        Pogo2 = 2,
        Nal = 3,
        NalProf = 4,
        Berger = 5,
        HalfGain = 6,
        ThirdGain = 7,
        Dsl = 8,
        Libby = 9,
        Byrne = 10,
        CoxMsu = 11,
        User = 12,
    }
}
