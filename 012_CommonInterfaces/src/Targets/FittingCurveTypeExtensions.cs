using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Targets
{
    /// <summary>Helper extensions class for <see cref="FittingCurveType"/></summary>
    public static class FittingCurveTypeExtensions
    {
        /// <summary>
        /// Return true if the specified <paramref name="type"/> is for SPL curve (Sound Pressure Level; AB or RECD depending on the subjective method)
        /// </summary>
        public static bool IsSpl(this FittingCurveType type)
        {
            // PeakSpl and LtasSpl count as both SPL and speech curves.
            return (type == FittingCurveType.REARSpl ||
                    type == FittingCurveType.PeakSpl ||
                    type == FittingCurveType.LtasSpl);
        }

        /// <summary>
        /// Return true if the specified <paramref name="type"/> is for gain curve (AB or RECD depending on the subjective method)
        /// </summary>
        public static bool IsGain(this FittingCurveType type)
        {
            return (type == FittingCurveType.REAG ||
                    type == FittingCurveType.REAREqSpl);
        }

        /// <summary>
        /// Return true if the specified <paramref name="type"/> is for REIG curve
        /// </summary>
        public static bool IsREIG(this FittingCurveType type)
        {
            return (type == FittingCurveType.REIG);
        }

        /// <summary>
        /// CouplerBridleTerm is included, so IsSlowCalculator treats it like a coupler gain or SPL
        /// curve.
        /// </summary>
        public static bool IsCoupler(this FittingCurveType type)
        {
            return type == FittingCurveType.CouplerGain || type == FittingCurveType.CouplerSpl || type == FittingCurveType.CouplerBridleTerm;
        }

        public static bool IsSpeech(this FittingCurveType type)
        {
            return type == FittingCurveType.PeakSpl || type == FittingCurveType.LtasSpl;
        }

        public static bool IsAud(this FittingCurveType type)
        {
            return type == FittingCurveType.MinimalHearingLoss || type == FittingCurveType.ComfortInNoice;
        }

        /// <summary>
        /// Returns true if the type is predicted thrugh algorithm
        /// </summary>
        public static bool IsPredicted(this FittingCurveType type)
        {
            return type == FittingCurveType.Wideband || type == FittingCurveType.LimitOuput;
        }

        /// <summary>
        /// Gets the default curve types associated with a test ID
        /// </summary>
        /// <returns>IList of FittingCurveType values associated with the testId</returns>
        public static IList<FittingCurveType> ToFittingCurveTypes(this TestId testId)
        {
            // REAR and LiveSpeechMap give the same three curves; every other test, including RECD
            // and HitFitting, returns null.
            switch (testId)
            {
                case TestId.REIG:
                    return new List<FittingCurveType>(1) { FittingCurveType.REIG };
                case TestId.REAR:
                case TestId.LiveSpeechMap:
                    return new List<FittingCurveType>(3) { FittingCurveType.PeakSpl, FittingCurveType.LtasSpl, FittingCurveType.REARSpl };
                case TestId.REAG:
                    return new List<FittingCurveType>(2) { FittingCurveType.REAG, FittingCurveType.REAREqSpl };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns true if the test matches REIG fitting
        /// </summary>
        /// <returns>True if the specified testId is REIG</returns>
        public static bool IsFittingREIG(this TestId testId)
        {
            return testId == TestId.REIG;
        }

        /// <summary>
        /// Returns true if the test matches REAR fitting
        /// </summary>
        public static bool IsFittingREAR(this TestId testId)
        {
            // Matches the test grouping used by GetPrescriptionTypes(TestId) for the REAR list.
            return testId == TestId.REAR || testId == TestId.REAG || testId == TestId.RECD;
        }

        /// <summary>
        /// Returns true if the test matches Live Speech Map fitting
        /// </summary>
        public static bool IsFittingLSM(this TestId testId)
        {
            return testId == TestId.LiveSpeechMap;
        }

        /// <summary>
        /// Returns true if the test matches Coupler or Infocare fitting
        /// </summary>
        public static bool IsFittingCoupler(this TestId testId)
        {
            return testId == TestId.HitFitting || testId == TestId.AcousticRiseTime;
        }

        /// <summary>
        /// RECD counts as coupler-using although IsFittingCoupler is false for it.
        /// </summary>
        public static bool IsCouplerUsed(this TestId testId)
        {
            return IsFittingCoupler(testId) || testId == TestId.RECD;
        }

        /// <summary>
        /// Return true if the specified <paramref name="type"/> is for SPL curve (output in dBSPL on the x-axis AB or RECD depending on the subjective method)
        /// </summary>
        public static bool IsSpeechOGram(this FittingCurveType type)
        {
            // Same membership as IsSpeech.
            return (type == FittingCurveType.PeakSpl || type == FittingCurveType.LtasSpl);
        }
    }
}
