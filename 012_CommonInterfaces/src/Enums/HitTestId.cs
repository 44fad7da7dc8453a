/*
 * Mirrors part of TestId: each member takes the TestId value of the same name, so a cast between
 * the two enums keeps the meaning. For example, Ospl90 is 46 in both.
 */
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    [ParentEnum(typeof(TestId))]
    public enum HitTestId
    {
        /// <summary>
        /// Zero, like TestId.None.
        /// </summary>
        Undefined = 0,

        Ospl90 = TestId.Ospl90,
        FullOnGain = TestId.FullOnGain,
        ReferenceTestGain = TestId.ReferenceTestGain,
        FrequencyResponse = TestId.FrequencyResponse,
        EquivalentInputNoise = TestId.EquivalentInputNoise,
        HarmonicDistortion = TestId.HarmonicDistortion,
        BatteryCurrent = TestId.BatteryCurrent,
        InputOutput = TestId.InputOutput,
        AttackRelease = TestId.AttackRelease,
        InductionCoil = TestId.InductionCoil,
    }
}
