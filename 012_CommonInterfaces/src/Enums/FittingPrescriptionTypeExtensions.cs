using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Hit;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods class for FittingPrescriptionType enum.
    /// </summary>
    public static class FittingPrescriptionTypeExtensions
    {
        /// <summary>
        /// Get localized string for a FittingPrescriptionType enum member.
        /// </summary>
        public static string ToLocalString(this FittingPrescriptionType type)
        {
            return EnumLocalizationConverter.Convert(type);
        }

        /// <summary>
        /// Check whether a specific fitting prescription type is a dynamic type.
        /// </summary>
        public static bool IsDynamic(this FittingPrescriptionType type)
        {
            // Membership is by explicit list, so a new dynamic formula must be added here or it
            // falls out of every dynamic, REIG, REAR and LSM list.
            return type == FittingPrescriptionType.Dsl
                || type == FittingPrescriptionType.NalNl1
                || type == FittingPrescriptionType.NalNl2
                || type == FittingPrescriptionType.CustomDynamic;
        }

        /// <summary>
        /// Check whether a specific fitting prescription type is a static type.
        /// </summary>
        public static bool IsStatic(this FittingPrescriptionType type)
        {
            // Range check relies on declaration order: NalRp through CustomStatic covers NalRp,
            // NalR, Berger, Pogo1, Pogo2, HalfGain, ThirdGain and CustomStatic. MSS sits before
            // NalRp, so it is not static. The second test repeats the range's upper bound.
            return (type >= FittingPrescriptionType.NalRp
                    && type <= FittingPrescriptionType.CustomStatic)
                || type == FittingPrescriptionType.CustomStatic;
        }

        /// <summary>
        /// Check whether a specific fitting prescription type is a custom type.
        /// </summary>
        public static bool IsCustom(this FittingPrescriptionType type)
        {
            // Only these two members count as custom; every includeCustom flag below is tested
            // against this.
            return type == FittingPrescriptionType.CustomStatic
                || type == FittingPrescriptionType.CustomDynamic;
        }

        /// <summary>
        /// Check whether a specific fitting prescription type supports REIG fitting.
        /// </summary>
        public static bool IsReigFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // REIG accepts every dynamic or static type, so the result is false only for
            // Undefined, MSS, and custom types unless includeCustom is set.
            return (type.IsDynamic() || type.IsStatic())
                   && (includeCustom || !type.IsCustom());
        }

        /// <summary>
        /// Check whether a specific fitting prescription type supports REAR/REAG fitting.
        /// </summary>
        public static bool IsRearFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // MSS is the only non-dynamic type accepted here. CustomDynamic passes only with
            // includeCustom; CustomStatic never does because it is neither dynamic nor MSS.
            return (type.IsDynamic() || type == FittingPrescriptionType.MSS)
                   && (includeCustom || !type.IsCustom());
        }

        /// <summary>
        /// Check whether a specific fitting prescription type supports LSM.
        /// </summary>
        public static bool IsLsmFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // LSM shares the REAR/REAG rule, so changing the REAR rule changes LSM too.
            return type.IsRearFittingSupported(includeCustom);
        }

        /// <summary>
        /// Check whether a specific fitting prescription type supports Hit Fitting.
        /// </summary>
        public static bool IsHitFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // None of these three members is custom, so includeCustom never changes the result.
            return (type == FittingPrescriptionType.NalNl1 || type == FittingPrescriptionType.NalNl2
                    || type == FittingPrescriptionType.Dsl)
                   && (includeCustom || !type.IsCustom());
        }

        /// <summary>
        /// Get a list of fitting prescription type supporting the specific test.
        /// </summary>
        public static IList<FittingPrescriptionType> GetPrescriptionTypes(
            Func<FittingPrescriptionType, bool> matchFunc)
        {
            // Enum.GetValues returns members in ascending value order, so each list follows the
            // declaration order of the enum.
            var allTypes = Enum.GetValues(typeof(FittingPrescriptionType)).Cast<FittingPrescriptionType>();

            // Returns an empty list, not null, when nothing matches; a null matchFunc throws when
            // the list is built.
            return allTypes.Where(t => matchFunc(t)).ToList();
        }

        /// <summary>
        /// Get a list of dynamic fitting prescription type.
        /// </summary>
        public static IList<FittingPrescriptionType> GetDynamicPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsDynamic() && (includeCustom || !t.IsCustom()));
        }

        /// <summary>
        /// Get a list of static fitting prescription type.
        /// </summary>
        public static IList<FittingPrescriptionType> GetStaticPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsStatic() && (includeCustom || !t.IsCustom()));
        }

        /// <summary>
        /// Get a list of fitting prescription type supporting REIG fitting.
        /// </summary>
        public static IList<FittingPrescriptionType> GetReigPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsReigFittingSupported(includeCustom));
        }

        /// <summary>
        /// Get a list of fitting prescription type supporting REAR/REAG.
        /// </summary>
        public static IList<FittingPrescriptionType> GetRearPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsRearFittingSupported(includeCustom));
        }

        /// <summary>
        /// Get a list of fitting prescription type supporting LSM.
        /// </summary>
        public static IList<FittingPrescriptionType> GetLsmPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsLsmFittingSupported(includeCustom));
        }

        /// <summary>
        /// Get a list of fitting prescription type supporting Hit Fitting.
        /// </summary>
        public static IList<FittingPrescriptionType> GetHitPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsHitFittingSupported(includeCustom));
        }

        /// <summary>
        /// Get a list of fitting prescription type supporting specific fitting test.
        /// </summary>
        public static IList<FittingPrescriptionType> GetPrescriptionTypes(TestId testId, bool includeCustom = false)
        {
            // Test ids not listed here get null rather than an empty list, so callers must check
            // for null.
            switch (testId)
            {
                case (TestId.REIG):
                    return GetReigPrescriptionTypes(includeCustom);
                case (TestId.REAR):
                // REAR and REAG share one prescription list.
                case (TestId.REAG):
                    return GetRearPrescriptionTypes(includeCustom);
                case (TestId.LiveSpeechMap):
                    return GetLsmPrescriptionTypes(includeCustom);
                case (TestId.HitFitting):
                    return GetHitPrescriptionTypes(includeCustom);
                default:
                    break;
            }

            return null;
        }
    }
}
