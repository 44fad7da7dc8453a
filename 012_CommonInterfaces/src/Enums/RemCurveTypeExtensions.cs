using Common.Interfaces.Targets;

namespace Common.Interfaces.Enums
{
    public static class RemCurveTypeExtensions
    {
        /// <summary>Curves relative to the input or to another curve: gain, gain difference, RECD.</summary>
        public static bool IsLikeGain(this RemCurveType type) =>
            type == RemCurveType.Gain || type == RemCurveType.GainDiff || type == RemCurveType.RECD;

        public static bool IsGain(this RemCurveType type) => type == RemCurveType.Gain || type == RemCurveType.GainDiff;

        /// <summary>Curves drawn as absolute levels in dB SPL: neither relative (gain) nor in dB HL.</summary>
        public static bool IsLikeSpl(this RemCurveType type) => !type.IsLikeGain() && type != RemCurveType.HL;

        /// <summary>The curve type the unaided curve (REUR/REUG) is shown in beside a curve of this type.</summary>
        public static RemCurveType ToREUG(this RemCurveType type) => type.IsLikeGain() ? RemCurveType.Gain : RemCurveType.Output;

        /// <summary>The target that matches curves of this type in a test; None when the test has no targets.</summary>
        public static FittingCurveType ToFittingCurveType(this RemCurveType type, TestId testId)
        {
            switch (testId.ToDataSetId())
            {
                case TestId.REAR:
                    if (testId == TestId.REIG) return FittingCurveType.REIG;
                    switch (type)
                    {
                        case RemCurveType.Gain: return FittingCurveType.REAG;
                        case RemCurveType.EqSpl: return FittingCurveType.REAREqSpl;
                        case RemCurveType.HL: return FittingCurveType.None;
                        default: return FittingCurveType.REARSpl;
                    }
                case TestId.LiveSpeechMap:
                case TestId.HlLiveSpeechMap:
                    return FittingCurveType.LtasSpl;
                case TestId.MPO:
                    return FittingCurveType.MPO;
            }
            return FittingCurveType.None;
        }
    }
}
