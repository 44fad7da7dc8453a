/*
 * Lower frequency limits whose values equal the hertz in their names; Auto is 100.
 */
namespace Common.Interfaces.Core.Hit
{
    public enum LowFrequencyRange
    {
        Undefined,

        Auto = 100,
        D125 = 125,
        D150 = 150,
        D200 = 200,
        D250 = 250,
        D300 = 300
    }
}
