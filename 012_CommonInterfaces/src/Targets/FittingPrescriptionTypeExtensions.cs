using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// Static classification rules for fitting prescription types; each predicate is a fixed
    /// membership test, so a new enum member is unsupported everywhere until it is added to the
    /// relevant lists here.
    /// </summary>
    public static class FittingPrescriptionTypeExtensions
    {
        public static string ToLocalString(this FittingPrescriptionType type)
        {
            return EnumLocalizationConverter.Convert(type, null);
        }

        /// <summary>
        /// Return true if the specified prescription type is for dynamic ReIG fitting. Dynamic means that the test signal is
        /// supposed to be a*sin(b*t) with varying b. Currently Dsl and NAL-NL1/2/3 are supported for dynamic fitting.
        /// </summary>
        public static bool IsDynamic(this FittingPrescriptionType type)
        {
            // CustomDynamic counts as dynamic, so callers that must exclude custom types have to
            // test IsCustom separately.
            return (type == FittingPrescriptionType.Dsl ||
                    type == FittingPrescriptionType.NalNl1 ||
                    type == FittingPrescriptionType.NalNl2 ||
                    type == FittingPrescriptionType.NalNl3 ||
                    type == FittingPrescriptionType.CustomDynamic);
        }

        /// <summary>
        /// Return true if the specified prescription type is for static ReIG fitting. Static means that the test signal is
        /// <b>just</b> sin tone with frequency specified by the user as ReIG frequencies. The fitting formulas themselves are dynamic!
        /// However we do not depend on the dynamic formulas but treat them as definition of static fitting. Currently NAL-NL1/2/3 and
        /// DSL v5 (adults and children) are supported for static (= dynamic as described above) fitting.
        /// </summary>
        public static bool IsStatic(this FittingPrescriptionType type)
        {
            // CustomStatic counts as static; MdAdultStatic and MdChildStatic are static only and
            // are not reported by IsDynamic. The insertion gain formulas (NAL-RP, NAL-R, Berger,
            // POGO, 1/2 and 1/3 gain) are static too.
            return (type >= FittingPrescriptionType.NalRp && type <= FittingPrescriptionType.ThirdGain ||
                    type == FittingPrescriptionType.NalNl1Static ||
                    type == FittingPrescriptionType.NalNl2Static ||
                    type == FittingPrescriptionType.NalNl3Static ||
                    type == FittingPrescriptionType.DslAdultStatic ||
                    type == FittingPrescriptionType.DslChildStatic ||
                    type == FittingPrescriptionType.MdAdultStatic ||
                    type == FittingPrescriptionType.MdChildStatic ||
                    type == FittingPrescriptionType.CustomStatic);
        }

        /// <summary>
        /// Return true if the specified prescription type is for custom ReIG fitting. Custom means that the test signal can be
        /// anything the user desires. This prescription type is currently not used any-more. Instead it should be implemented as e.g. "CustomDynamic-NALNL1"
        /// </summary>
        public static bool IsCustom(this FittingPrescriptionType type)
        {
            // Custom types are also members of IsDynamic or IsStatic, which is why the
            // Is...Supported methods filter them with includeCustom.
            return (type == FittingPrescriptionType.CustomStatic ||
                    type == FittingPrescriptionType.CustomDynamic);
        }

        /// <summary>
        /// Return true if the specified prescription type is supported for ReIG fitting (dynamic or static prescriptions).
        /// </summary>
        /// <returns>True if supported for ReIG fitting, false otherwise</returns>
        public static bool IsReigFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // Custom types pass only when includeCustom is true; for example CustomStatic gives
            // false by default and true with includeCustom set.
            return (type.IsDynamic() || type.IsStatic()) && (includeCustom || !type.IsCustom());
        }

        /// <summary>
        /// Return true if the specified prescription type is supported for REAR fitting. dynamic or custom dynamic prescriptions
        /// should support REAR with the current ReUG fitting formula
        /// </summary>
        /// <returns>True if supported for REAR fitting, false otherwise</returns>
        public static bool IsRearFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // MSS is accepted for REAR although it is neither dynamic nor static; CustomDynamic is
            // dropped unless includeCustom is true.
            return ((type.IsDynamic()) || type == FittingPrescriptionType.MSS) && (includeCustom || !type.IsCustom());
        }

        /// <summary>
        /// Live Speech Map uses exactly the REAR rules, so changing IsRearFittingSupported changes
        /// this too.
        /// </summary>
        public static bool IsLsmFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            return IsRearFittingSupported(type, includeCustom);
        }

        /// <summary>
        /// None of the four listed types is custom, so includeCustom has no effect on the result.
        /// </summary>
        public static bool IsHitFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            return ((type == FittingPrescriptionType.NalNl1 ||
                    type == FittingPrescriptionType.NalNl2 ||
                    type == FittingPrescriptionType.NalNl3 ||
                    type == FittingPrescriptionType.Dsl) && (includeCustom || !type.IsCustom()));
        }

        /// <summary>
        /// Return true if the specified prescription type is for NAL curves. That means it belongs to the NAL series.
        /// </summary>
        public static bool IsNal(this FittingPrescriptionType type)
        {
            return (type == FittingPrescriptionType.NalNl1 ||
                    type == FittingPrescriptionType.NalNl2 ||
                    type == FittingPrescriptionType.NalNl3);
        }

        /// <summary>
        /// Return true if the specified prescription type is for Dsl curves. That means it belongs to the DSL series.
        /// </summary>
        public static bool IsDsl(this FittingPrescriptionType type)
        {
            return (type == FittingPrescriptionType.Dsl);
        }

        /// <summary>
        /// Checks if device selection in signal experience is supported by specific sieries/version of prescription type
        /// Currently only NAL NL1 or NL2 support that.
        /// </summary>
        public static bool IsExperienceSupported(this FittingPrescriptionType type)
        {
            return (type == FittingPrescriptionType.NalNl1 || type == FittingPrescriptionType.NalNl2);
        }

        /// <summary>
        /// Checks if language selection in signal experience is supported by specific sieries/version of prescription type
        /// Currently only NAL NL1 or NL2 support that.
        /// </summary>
        public static bool IsLanguageSupported(this FittingPrescriptionType type)
        {
            return (type == FittingPrescriptionType.NalNl1 || type == FittingPrescriptionType.NalNl2);
        }

        /// <summary>
        /// Checks if signal module like Noise is supported by specific sieries/version of prescription.
        /// Currently only NAL NL3 supports it.
        /// </summary>
        public static bool IsModuleSupported(this FittingPrescriptionType type)
        {
            return type == FittingPrescriptionType.NalNl3;
        }

        /// <summary>
        /// Checks if fast/slow processing is supported by specific sieries/version of prescription type
        /// Currently only NAL NL1 or NL2 support that.
        /// </summary>
        public static bool IsCompressionSpeedSupported(this FittingPrescriptionType type)
        {
            return (type == FittingPrescriptionType.NalNl1 || type == FittingPrescriptionType.NalNl2);
        }


        /// <summary>
        /// Return true if the terms of the REAR curves can differ.
        /// In NAL1/2 tone curves BTE and OTE REAR differ only by a constant, hence they can be calculated when loading the reference characteristics
        /// For ReAR tone curves of NAL NL3 tone curves can the BTE and OTE ReAR curves (i.e. d1 and d2) differ per frequency.
        /// (In this case it is not hundred percent clear anymore if d1 and d2 are actually separable, because the CORR correction which is used for the ReAR curves is actually frequency dependet!)
        /// </summary>
        public static bool IsReugForRearSupported(this FittingPrescriptionType type)
        {
            return type == FittingPrescriptionType.NalNl3;
        }

        /// <summary>
        /// Return true if the coupler terms d1_Coupler and d2_Coupler differ (for a given prescription type)
        /// </summary>
        public static bool IsReugForCouplerSupported(this FittingPrescriptionType type)
        {
            // Every NAL type reports differing coupler terms; DSL does not.
            return IsNal(type);
        }

        /// <summary>Return true if the specified prescription type supports tubing</summary>
        public static bool IsTubingSupported(this FittingPrescriptionType type)
        {
            return (type == FittingPrescriptionType.NalNl1 ||
                    type == FittingPrescriptionType.NalNl2 ||
                    type == FittingPrescriptionType.NalNl3);
        }

        /// <summary>Return true if the specified prescription type supports venting</summary>
        public static bool IsVentingSupported(this FittingPrescriptionType type)
        {
            return type.IsDynamic();
        }

        /// <summary>Return true if the specified prescription type supports different hit circuit types</summary>
        public static bool IsCircuitTypeSupported(this FittingPrescriptionType type)
        {
            return type.IsDsl();
        }

        /// <summary>
        /// Checks if the limiting algorithm is enabled by specific fitting prescription type
        /// By now the NAL series uses it
        /// </summary>
        public static bool IsLimitingSupported(this FittingPrescriptionType type)
        {
            return type.IsNal();
        }

        /// <summary>
        /// Checks if fitting prescription is able to use coupler from hit fitting
        /// </summary>
        public static bool IsCouplerSupported(this FittingPrescriptionType type)
        {
            return type.IsNal() || type.IsDsl();
        }

        /// <summary>
        /// Returns the fitting modules available for the prescription type, null if there are none
        /// </summary>
        public static IList<FittingModuleType> AvailableModuleTypes(this FittingPrescriptionType type)
        {
            // Only NalNl3 has modules; callers must handle null rather than an empty list for all
            // other types.
            if (type == FittingPrescriptionType.NalNl3)
            {
                return new List<FittingModuleType> { FittingModuleType.NalNl3, FittingModuleType.ComfortInNoise, FittingModuleType.MinimalHearingLoss };
            }
            return null;
        }

        /// <summary>
        /// Checks if the combination of different parameters results in too slow calculation
        /// </summary>
        public static bool IsSlowCalculator(this FittingPrescriptionType type, FittingModuleType moduleType, FittingCurveType curveType)
        {
            // Only the NalNl3 MinimalHearingLoss module on a coupler curve is flagged as slow.
            return (type == FittingPrescriptionType.NalNl3 && moduleType == FittingModuleType.MinimalHearingLoss && curveType.IsCoupler());
        }

        /// <summary>
        /// Enumerates every declared enum member in declaration order and keeps those matching
        /// matchFunc; the result is never null but can be empty.
        /// </summary>
        public static IList<FittingPrescriptionType> GetPrescriptionTypes(Func<FittingPrescriptionType, bool> matchFunc)
        {
            return Enum.GetValues(typeof(FittingPrescriptionType)).Cast<FittingPrescriptionType>().Where(t => matchFunc(t)).ToList();
        }

        public static IList<FittingPrescriptionType> GetDynamicPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsDynamic() && (includeCustom || !t.IsCustom()));
        }

        public static IList<FittingPrescriptionType> GetStaticPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsStatic() && (includeCustom || !t.IsCustom()));
        }

        public static IList<FittingPrescriptionType> GetReigPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsReigFittingSupported(includeCustom));
        }

        public static IList<FittingPrescriptionType> GetRearPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsRearFittingSupported(includeCustom));
        }

        public static IList<FittingPrescriptionType> GetLsmPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsLsmFittingSupported(includeCustom));
        }

        public static IList<FittingPrescriptionType> GetHitPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsHitFittingSupported(includeCustom));
        }

        public static IList<FittingPrescriptionType> GetPrescriptionTypes(this TestId testId, bool includeCustom = false)
        {
            // REAR, REAG and RECD share one prescription list; any test not listed returns null,
            // not an empty list.
            switch (testId)
            {
                case TestId.REIG:
                    return GetReigPrescriptionTypes(includeCustom);
                case TestId.REAR:
                case TestId.REAG:
                case TestId.RECD:
                    return GetRearPrescriptionTypes(includeCustom);
                case TestId.LiveSpeechMap:
                    return GetLsmPrescriptionTypes(includeCustom);
                case TestId.HitFitting:
                    return GetHitPrescriptionTypes(includeCustom);
            }
            return null;
        }
    }
}
