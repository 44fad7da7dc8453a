/*
 * Reward ordering choices, numbered implicitly from Undefined at 0 to PTAMatched at 6.
 */
namespace Common.Interfaces.Enums
{
    public enum VRARewardOrder
    {
        Undefined = 0,
        None,
        Consecutive,
        Random,
        SameAlways,
        EqualProbability,
        PTAMatched
    }
}
