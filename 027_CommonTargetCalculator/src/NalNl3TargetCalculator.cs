/*
 * Computes hearing-aid fitting targets for each ear by turning the client, audiogram and device
 * settings into NALNL3 library objects and asking that library for real-ear, speech-o-gram or
 * coupler targets. Each target request passes through GetTarget. It first makes sure per-ear REUR
 * and RECD acoustics exist, then builds audiometric measures and looks up a per-instance cache. On
 * a miss it validates the selected module, calls the library and turns the result into
 * FittingPoint lists on the c_frequencies19 grid. The acoustics, the lazily built User and the
 * cache are shared state: settings and client change handlers discard the parts they affect, and
 * later requests rebuild them on demand.
 */
using Common.Config.TestSettings.Common;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using NALNL3;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Common.TargetCalculator
{
    /// <summary>
    /// Each ear is addressed by earside.Index(), so the per-ear arrays below hold one slot for each
    /// of the two ears. Library failures are recorded through LastException and are not thrown to
    /// callers.
    /// </summary>
    internal class NalNl3TargetCalculator : BaseNalTargetCalculator
    {
        /// <summary>
        /// Backing field for the lazily built User property; it is reset to null only in
        /// OnClientChanged.
        /// </summary>
        private NALNL3.User m_nalUser;
        /// <summary>
        /// Per-ear real-ear unaided response, either measured or predicted. A null slot makes
        /// GetTarget call CalcReur for both ears.
        /// </summary>
        private readonly NALNL3.REUR[] m_nalReur = new NALNL3.REUR[2];
        /// <summary>
        /// Per-ear RECD, either measured or predicted. A null slot makes GetTarget call CalcRecd
        /// for both ears before the next target.
        /// </summary>
        private readonly NALNL3.RECD[] m_nalRecd = new NALNL3.RECD[2];
        /// <summary>
        /// Single REUR used for both ears when coupler targets are generated. It stays null unless
        /// the coupler target type is REAR.
        /// </summary>
        private NALNL3.REUR m_nalCouplerReur;
        /// <summary>
        /// Holds raw library results keyed by audiometric measures and the request tuple. It must
        /// be cleared whenever any input to the library changes that is not part of that key.
        /// </summary>
        private readonly Nl3Cache m_cache = new Nl3Cache();

        /// <summary>
        /// One fixed point, returned as the Redd target and passed to MakeSplAudiogram. Item1
        /// becomes the point's frequency and Item2 its value.
        /// </summary>
        private static readonly List<(int, float)> m_redd = new List<(int, float)>
        {
            ( 748, 16f ),
        };

        /// <summary>
        /// Used by UpdateTargets when no changed curves are given. It lists the same 13 curve types
        /// that the constructor hands to the base class.
        /// </summary>
        private static readonly FittingCurveType[] c_allTargets =
        {
            FittingCurveType.REIG,
            FittingCurveType.REAG,
            FittingCurveType.LtasSpl,
            FittingCurveType.SpeechOgramMinMax,
            FittingCurveType.REARSpl,
            FittingCurveType.PeakSpl,
            FittingCurveType.PredictedRecd,
            FittingCurveType.PredictedReug,
            FittingCurveType.AcInSpl,
            FittingCurveType.UclInSpl,
            FittingCurveType.CouplerGain,
            FittingCurveType.MPO,
            FittingCurveType.Redd
        };

        /// <summary>
        /// Module and error code of the last ApiException that was recorded. SetLastException
        /// compares against it so that a repeated identical failure is neither logged nor
        /// re-wrapped again.
        /// </summary>
        private (NL3Module? Module, ApiErrorCode Code)? m_lastErrorCode = null;

        /// <summary>
        /// Registers the 13 curve types this calculator can produce with the base class. The list
        /// capacity matches the element count.
        /// </summary>
        public NalNl3TargetCalculator()
            : base(new List<FittingCurveType>(13)
            {
                FittingCurveType.REIG,
                FittingCurveType.REAG,
                FittingCurveType.LtasSpl,
                FittingCurveType.SpeechOgramMinMax,
                FittingCurveType.REARSpl,
                FittingCurveType.PeakSpl,
                FittingCurveType.PredictedRecd,
                FittingCurveType.PredictedReug,
                FittingCurveType.AcInSpl,
                FittingCurveType.UclInSpl,
                FittingCurveType.CouplerGain,
                FittingCurveType.MPO,
                FittingCurveType.Redd
            })
        { }

        public override FittingPrescriptionType FittingType
        {
            get { return FittingPrescriptionType.NalNl3; }
        }

        /// <summary>
        /// A new list is built on each call, so callers may change it without affecting the
        /// calculator.
        /// </summary>
        public override IList<FittingModuleType> SupportedModules
        {
            get
            {
                return new List<FittingModuleType>(3)
                {
                    FittingModuleType.NalNl3,
                    FittingModuleType.ComfortInNoise,
                    FittingModuleType.MinimalHearingLoss
                };
            }
        }

        /// <summary>
        /// Version comes from the NAL-NL3.dll file in the configured install path, not from the
        /// referenced assembly. It is null when no configuration is resolved or when loading fails;
        /// a load failure is also logged.
        /// </summary>
        public override string Version
        {
            get
            {
                var in_Config = SuiteProps.Resolve<IConfiguration>();
                if (in_Config == null)
                {
                    return null;
                }

                try
                {
                    return Assembly.LoadFrom(Path.Combine(in_Config.InstallPath, "NAL-NL3.dll"))?.GetName()?.Version?.ToString();
                }
                catch (Exception e)
                {
                    ErrorLogger.Log("NAL-NL3", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Turns library exceptions into the LastException shown to callers. Passing null clears
        /// both LastException and the duplicate-suppression state.
        /// </summary>
        private void SetLastException(Exception e, NL3Module? module = null)
        {
            if (e == null)
            {
                LastException = null;
                m_lastErrorCode = null;
                return;
            }

            if (e is ApiException exception)
            {
                // Nullable tuple comparison: if the same module and code arrive again, nothing
                // below runs. For example, two failures of (PEDS, PediatricAgeForPEDSRequired) in
                // a row produce only one wrapped exception.
                if (m_lastErrorCode != (module, exception.Code))
                {
                    // Pediatric and hearing-loss-too-high codes are wrapped in a readable message
                    // while the original is kept as the inner exception. The three codes that fall
                    // through with a bare break keep their original exception and are not logged.
                    // Every other code is logged.
                    switch (exception.Code)
                    {
                        case ApiErrorCode.PediatricAgeForPEDSRequired:
                            e = new Exception("Selected Fitting module is not intended for pediatric clients.", exception);
                            break;
                        case ApiErrorCode.HearingLossTooHighForLinear:
                        case ApiErrorCode.HearingLossTooHighForUncomfortableLevelLimiting:
                        case ApiErrorCode.HearingLossTooHighForNormalLevelComfort:
                        case ApiErrorCode.HearingLossTooHighForPedsComfort:
                        case ApiErrorCode.HearingLossTooHighForClinicalDefaults:
                            e = new Exception("Hearing loss is too high for selected Fitting Module.", exception);
                            break;
                        case ApiErrorCode.InvalidNumberOfChannels:
                            break;
                        case ApiErrorCode.InvalidHearingLossForPEDSCompressionThresholds:
                            break;
                        case ApiErrorCode.HearingLossTooHighForClinicalDefaultsWhileFittingMonaural:
                            break;
                        default:
                            ErrorLogger.Log("NAL-NL3", e);
                            break;
                    }

                    // A non-ApiException never reaches this point. It is only logged, and
                    // LastException keeps its previous value.
                    LastException = e;
                    m_lastErrorCode = (module, exception.Code);
                }
            }
            else
            {
                ErrorLogger.Log("NAL-NL3", e);
            }
        }

        /// <summary>
        /// Earside.Both or any dual-like value is split into two single-ear calls. Each single-ear
        /// call rebuilds that ear's REUR, then the shared coupler REUR, then clears the cache.
        /// </summary>
        protected override void CalcReur(Earside earside = Earside.Both)
        {
            if (!earside.IsLikeDualSide())
            {
                var ear = earside.Index();

                m_nalReur[ear] = null;

                if (m_reug[ear] != null)
                {
                    // Measured REUG is resampled onto c_frequencies19 before being passed to
                    // MeasuredREUR. If that yields null, or if FittingSettings is null, the
                    // predicted REUR is used instead.
                    var in_Reug = EnsureRequiredPoints(m_reug[ear].Select(p => (p.Frequency, p.Gain)).ToList(), c_frequencies19);
                    if (in_Reug != null && FittingSettings != null)
                    {
                        // ConvertReferencePosition and ConvertReferenceOrientation throw for
                        // values they do not map, so an unsupported reference setting raises an
                        // exception from CalcReur.
                        var referencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
                        var referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);

                        m_nalReur[ear] = new MeasuredREUR(in_Reug.Select(p => p.Item2).ToArray(), referencePosition, referenceOrientation);
                    }
                }

                // The predicted fallback is also null when FittingSettings is null, because
                // CreatePredictedREUR returns null in that case.
                if (m_nalReur[ear] == null)
                {
                    m_nalReur[ear] = CreatePredictedREUR();
                }

                // calculate also coupler reur (relevant when calculating 2cc and SSPL targets)
                CalcCouplerReur();

                // Cached results were computed with the previous acoustics, so they must be
                // dropped whenever an ear's REUR changes.
                m_cache.Clear();
            }
            else
            {
                CalcReur(Earside.Left);
                CalcReur(Earside.Right);
            }
        }

        /// <summary>
        /// Reads FittingSettings without a null check, so it must only run after settings exist.
        /// </summary>
        private void CalcCouplerReur()
        {
            if (FittingSettings.FittingNalSettings.CouplerTargetType == NalCouplerTargetType.REAR)
            {
                NALNL3.User coupler_user;
                // A child client's own User is used as is. Any other client gets a fresh User
                // whose date of birth is set to an age of six months, so the coupler REUR is
                // always predicted for a child's ear.
                if (User.AgeGroup == AgeGroup.Child)
                {
                    coupler_user = User;
                }
                else
                {
                    coupler_user = CreateUser();
                    coupler_user.AgeDOB = FittingAge.Months6.ToDateOfBirth();
                }
                var coupler_reur = CreatePredictedREUR(coupler_user);
                m_nalCouplerReur = coupler_reur;
            }
            else
            {
                // For any coupler target type other than REAR, no coupler REUR is kept, and
                // CreateRealEarAcoustics(true) falls back to the per-ear REURs.
                m_nalCouplerReur = null;
            }
        }

        /// <summary>
        /// Same structure as CalcReur: dual sides are split, a measured RECD is preferred over the
        /// predicted one, and the cache is cleared after each ear.
        /// </summary>
        protected override void CalcRecd(Earside earside = Earside.Both)
        {
            if (!earside.IsLikeDualSide())
            {
                var ear = earside.Index();

                m_nalRecd[ear] = null;

                if (m_recd[ear]?.Recd != null)
                {
                    var in_Recd = EnsureRequiredPoints(m_recd[ear].Recd.Select(p => (p.Frequency, p.Gain)).ToList(), c_frequencies19);
                    if (in_Recd != null && FittingSettings != null)
                    {
                        var hearingAidSettings = GetHearingAidSettings(earside);

                        // The coupler and earpiece come from the measurement's own Params when
                        // present; otherwise they come from the RecdType setting. The two sources
                        // have different defaults: a null Params gives HA2 and CShell, while an
                        // Undefined RecdType gives HA1 and EarMold.
                        var couplerType = m_recd[ear].Params != null ? ConvertCouplerType(m_recd[ear].Params) : ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
                        var aidType = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
                        var depthType = ConvertDepthEnum(hearingAidSettings.FittingDepth);
                        // Aid types without a tube are forced to HiTubing.None, which
                        // ConvertTubingEnum maps to NoTube whatever tubing is configured.
                        var tube = ConvertTubingEnum(hearingAidSettings.HearingAidType.HaveTube() ? hearingAidSettings.Tubing : HiTubing.None);
                        var vent = ConvertVentoutEnum(hearingAidSettings.VentSize);
                        var earpieceType = m_recd[ear].Params != null ? ConvertEarpieceType(m_recd[ear].Params) : ConvertEarpieceType(FittingSettings.FittingOutputSettings.RecdType);

                        m_nalRecd[ear] = new MeasuredRECD(in_Recd.Select(p => p.Item2).ToArray(), couplerType, tube, vent, depthType, aidType, earpieceType);
                    }
                }

                if (m_nalRecd[ear] == null)
                {
                    m_nalRecd[ear] = CreatePredictedRECD(earside);
                }

                m_cache.Clear();
            }
            else
            {
                CalcRecd(Earside.Left);
                CalcRecd(Earside.Right);
            }
        }

        /// <summary>
        /// Real-ear, speech-o-gram, coupler and MPO curves go through GetTarget, so they can be
        /// null when the library fails. Predicted curves and audiograms are built directly. An
        /// unknown curve type throws.
        /// </summary>
        public override Common.Interfaces.Targets.TargetData CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
        {
            switch (fittingCurveType)
            {
                case FittingCurveType.None:
                    return null;
                case FittingCurveType.REIG:
                case FittingCurveType.REAG:
                case FittingCurveType.PeakSpl:
                case FittingCurveType.SpeechOgramMinMax:
                case FittingCurveType.LtasSpl:
                case FittingCurveType.REARSpl:
                    return new TargetData { Target = GetTarget(earside, fittingCurveType, inputLevel) };
                case FittingCurveType.PredictedReug:
                    return GetPredictedReug();
                case FittingCurveType.PredictedRecd:
                    return GetPredictedRecd(earside);
                case FittingCurveType.AcInSpl:
                    return new TargetData { Target = GetACAudiogramInSpl(earside) };
                case FittingCurveType.UclInSpl:
                    return new TargetData { Target = GetUclAudiogramInSpl(earside) };
                case FittingCurveType.CouplerGain:
                    return new TargetData { Target = GetTarget(earside, fittingCurveType, inputLevel) };
                case FittingCurveType.MPO:
                    return new TargetData { Target = GetTarget(earside, fittingCurveType, inputLevel) };
                case FittingCurveType.Redd:
                    // Redd returns the fixed m_redd point, whatever the ear and input level.
                    return new TargetData { Target = m_redd.Select(p => new FittingPoint(p.Item1, p.Item2)).ToList() };
                default:
                    throw new ArgumentOutOfRangeException(nameof(fittingCurveType));
            }
        }

        /// <summary>
        /// Nothing is raised while the base class does not allow it. A null list means that every
        /// supported curve changed.
        /// </summary>
        protected override void UpdateTargets(IList<FittingCurveType> changedCurves = null)
        {
            if (!CanInvokeTargetsUpdated)
                return;

            if (changedCurves == null)
                changedCurves = c_allTargets;

            InvokeTargetsUpdated(changedCurves);
        }

        /// <summary>
        /// AC audiogram from the base class converted to SPL with the m_redd point.
        /// </summary>
        private IList<FittingPoint> GetACAudiogramInSpl(Earside earside)
        {
            return MakeSplAudiogram(GetCommonAudiogram(earside));
        }

        /// <summary>
        /// Picks the first UCL threshold set for the exact earside. If m_dataSet is null or has no
        /// such entry, null is passed on to MakeSplAudiogram.
        /// </summary>
        private IList<FittingPoint> GetUclAudiogramInSpl(Earside earside)
        {
            var audiogram = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.UCL);
            return MakeSplAudiogram(audiogram);
        }

        /// <summary>
        /// Always predicts and never uses the measured RECD. Library frequencies are rounded to
        /// whole numbers, and Zip stops at the shorter of the frequency and value arrays.
        /// </summary>
        private TargetData GetPredictedRecd(Earside earside)
        {
            NALNL3.PredictedRECD results = CreatePredictedRECD(earside);
            if (results != null && results.RECDFrequencies != null && results.RECDFrequencies.Any())
            {
                return new TargetData
                {
                    Target = results.RECDFrequencies.Zip(results.RECDValues, (f, g) => new FittingPoint((int)Math.Round(f), g)).ToList(),
                    Params = new RecdParams
                    {
                        IsCalculated = true,
                        CouplerType = CouplerType.HA1,
                        EarpieceType = FittingSettings.FittingOutputSettings.RecdType.ToEarpieceType()
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// Uses the predicted REUR of the current User, with the same rounding and Zip pairing as
        /// GetPredictedRecd.
        /// </summary>
        private TargetData GetPredictedReug()
        {
            NALNL3.PredictedREUR results = CreatePredictedREUR();
            if (results != null && results.REURFrequencies != null && results.REURFrequencies.Any())
            {
                return new TargetData
                {
                    Target = results.REURFrequencies.Zip(results.REURValues, (f, g) => new FittingPoint((int)Math.Round(f), g)).ToList()
                };
            }

            return null;
        }

        /// <summary>
        /// Any type other than BTE, ITC or ITE, including None, becomes InsertPhone.
        /// </summary>
        private NALNL3.AidType ConvertAidTypeEnum(HiType type)
        {
            switch (type)
            {
                case HiType.BTE:
                    return AidType.BTE;
                case HiType.ITC:
                    return AidType.ITC;
                case HiType.ITE:
                    return AidType.ITE;
                case HiType.None:
                default:
                    return AidType.InsertPhone;
            }
        }

        /// <summary>
        /// The mapping shifts up one step: Dual becomes Fast and Fast becomes VeryFast. Undefined
        /// is treated like Dual.
        /// </summary>
        private NALNL3.CompressionSpeed ConvertCompressionSpeed(HiCompressionSpeed compressionSpeed)
        {
            switch (compressionSpeed)
            {
                case HiCompressionSpeed.Slow:
                    return CompressionSpeed.Slow;
                case HiCompressionSpeed.Dual:
                    return CompressionSpeed.Fast;
                case HiCompressionSpeed.Fast:
                    return CompressionSpeed.VeryFast;
                case HiCompressionSpeed.Undefined:
                default:
                    return CompressionSpeed.Fast;
            }
        }

        /// <summary>
        /// Used when RECD measurement parameters are available. Only HA1 maps to AdultHA1; null and
        /// every other coupler give AdultHA2.
        /// </summary>
        private NALNL3.Coupler ConvertCouplerType( IRecdParams recdParams )
        {
            if (recdParams == null)
            {
                return Coupler.AdultHA2;
            }

            switch ( recdParams.CouplerType )
            {
                case CouplerType.HA1:
                    return Coupler.AdultHA1;
                case CouplerType.HA2:
                    return Coupler.AdultHA2;
                default:
                    return Coupler.AdultHA2;
            }
        }
        /// <summary>
        /// Only OwnMold maps to EarMold; null, FoamTip and every other earpiece give CShell.
        /// </summary>
        private NALNL3.Earpiece ConvertEarpieceType( IRecdParams recdParams )
        {
            if ( recdParams == null )
            {
                return Earpiece.CShell;
            }

            switch ( recdParams.EarpieceType )
            {
                case EarpieceType.FoamTip:
                    return Earpiece.CShell;
                case EarpieceType.OwnMold:
                    return Earpiece.EarMold;
                default:
                    return Earpiece.CShell;
            }
        }

        /// <summary>
        /// Used when no measurement parameters exist. Here Undefined defaults to AdultHA1, unlike
        /// the IRecdParams overload.
        /// </summary>
        private NALNL3.Coupler ConvertCouplerType(RecdType type)
        {
            switch (type)
            {
                case RecdType.HA1_Tip:
                case RecdType.HA1_Mold:
                    return Coupler.AdultHA1;
                case RecdType.HA2_Tip:
                case RecdType.HA2_Mold:
                    return Coupler.AdultHA2;
                case RecdType.Undefined:
                default:
                    return Coupler.AdultHA1;
            }
        }

        /// <summary>
        /// Tip variants map to CShell and mold variants to EarMold. Undefined defaults to EarMold,
        /// unlike the IRecdParams overload.
        /// </summary>
        private NALNL3.Earpiece ConvertEarpieceType(RecdType type)
        {
            switch (type)
            {
                case RecdType.HA1_Tip:
                case RecdType.HA2_Tip:
                    return Earpiece.CShell;
                case RecdType.HA1_Mold:
                case RecdType.HA2_Mold:
                    return Earpiece.EarMold;
                case RecdType.Undefined:
                default:
                    return Earpiece.EarMold;
            }
        }

        /// <summary>
        /// Undefined shares the Standard mapping, FirstBend.
        /// </summary>
        private NALNL3.FittingDepth ConvertDepthEnum(HiDepth depth)
        {
            switch (depth)
            {
                case HiDepth.Standard:
                    return FittingDepth.FirstBend;
                case HiDepth.Shallow:
                    return FittingDepth.MiddleConcha;
                case HiDepth.Deep:
                    return FittingDepth.RingingTheBell;
                case HiDepth.Undefined:
                default:
                    return FittingDepth.FirstBend;
            }
        }

        private NALNL3.Experience ConvertExperience(HearingAidExperience hearingAidExperience)
        {
            switch (hearingAidExperience)
            {
                case HearingAidExperience.NewUser:
                    return Experience.FirstTime;
                case HearingAidExperience.Experienced:
                    return Experience.Experienced;
                case HearingAidExperience.Undefined:
                default:
                    return Experience.FirstTime;
            }
        }

        private NALNL3.Gender ConvertGender(Common.Interfaces.Enums.Gender gender)
        {
            switch (gender)
            {
                case Common.Interfaces.Enums.Gender.Unknown:
                    return NALNL3.Gender.Unknown;
                case Common.Interfaces.Enums.Gender.Male:
                    return NALNL3.Gender.Male;
                case Common.Interfaces.Enums.Gender.Female:
                    return NALNL3.Gender.Female;
                default:
                    return NALNL3.Gender.Unknown;
            }
        }

        /// <summary>
        /// Only SpeechNoise selects the Noise signal; speech, pure tone, Undefined and any other
        /// value give OverallLinearSpeech. The position of the default label does not change this.
        /// </summary>
        private NALNL3.InputSignalType ConvertInputSignalType(FittingVerificationSignal verificationSignal)
        {
            switch (verificationSignal)
            {
                case FittingVerificationSignal.Speech:
                    return NALNL3.InputSignalType.OverallLinearSpeech;
                case FittingVerificationSignal.Undefined:
                case FittingVerificationSignal.Puretone:
                default:
                    return NALNL3.InputSignalType.OverallLinearSpeech;
                case FittingVerificationSignal.SpeechNoise:
                    return NALNL3.InputSignalType.Noise;
            }
        }

        /// <summary>
        /// NonTonal maps to English and Tonal to French; Undefined follows NonTonal.
        /// </summary>
        private NALNL3.Language ConvertLanguage(FittingLanguage languageType)
        {
            switch (languageType)
            {
                case FittingLanguage.NonTonal:
                    return Language.English;
                case FittingLanguage.Tonal:
                    return Language.French;
                case FittingLanguage.Undefined:
                default:
                    return Language.English;
            }
        }

        /// <summary>
        /// Undefined follows MultiChannel and gives UCL limiting.
        /// </summary>
        private Limiting ConvertLimiting(NalLimiting limiting)
        {
            switch (limiting)
            {
                case NalLimiting.WideBand:
                    return Limiting.Comfort;
                case NalLimiting.MultiChannel:
                    return Limiting.UCLs;
                case NalLimiting.Off:
                    return Limiting.Off;
                case NalLimiting.Undefined:
                default:
                    return Limiting.UCLs;
            }
        }

        /// <summary>
        /// The fitting module chosen in settings selects the library module. MinimalHearingLoss
        /// maps to PEDS, the only module that ValidateModule checks against the library.
        /// </summary>
        private NALNL3.NL3Module ConvertNL3Module(FittingModuleType nlModule)
        {
            switch (nlModule)
            {
                case FittingModuleType.NalNl3:
                    return NL3Module.Linear;
                case FittingModuleType.ComfortInNoise:
                    return NL3Module.WDRC;
                case FittingModuleType.MinimalHearingLoss:
                    return NL3Module.PEDS;
                case FittingModuleType.Undefined:
                default:
                    return NL3Module.Linear;
            }
        }

        /// <summary>
        /// Only the two listed orientations are accepted; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private NALNL3.MicDirection ConvertReferenceOrientation(NalReferenceOrientation referenceOrientation)
        {
            switch (referenceOrientation)
            {
                case NalReferenceOrientation.Degree0:
                    return MicDirection.Horizontal;
                case NalReferenceOrientation.Degree45:
                    return MicDirection.Disregard;
                default:
                    throw new ArgumentOutOfRangeException(nameof(referenceOrientation));
            }
        }

        /// <summary>
        /// Only the two listed positions are accepted; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private NALNL3.MicPosition ConvertReferencePosition(NalReferencePosition referencePosition)
        {
            switch (referencePosition)
            {
                case NalReferencePosition.HeadSurface:
                    return MicPosition.DrumMic;
                case NalReferencePosition.UnditurbedField:
                    return MicPosition.BTAEarMold;
                default:
                    throw new ArgumentOutOfRangeException(nameof(referencePosition));
            }
        }

        /// <summary>
        /// Every tubing value except None maps to the single Tube3_5 option.
        /// </summary>
        private NALNL3.Tubing ConvertTubingEnum(HiTubing tubing)
        {
            switch (tubing)
            {
                case HiTubing.None:
                    return Tubing.NoTube;
                default:
                    return Tubing.Tube3_5;
            }
        }

        /// <summary>
        /// Undefined falls back to the smallest listed vent, V1.
        /// </summary>
        private NALNL3.Vent ConvertVentoutEnum(HiVentTypes ventout)
        {
            switch (ventout)
            {
                case HiVentTypes.Mm3:
                    return Vent.V3;
                case HiVentTypes.Mm2:
                    return Vent.V2;
                case HiVentTypes.Open:
                    return Vent.Open;
                case HiVentTypes.Mm1:
                    return Vent.V1;
                case HiVentTypes.Undefined:
                default:
                    return Vent.V1;
            }
        }

        /// <summary>
        /// Fills in the required frequencies, optionally by interpolation, and then keeps only
        /// points whose status allows fitting. The result is null both when the curve is missing
        /// and when no point is usable, so callers never receive an empty dictionary.
        /// </summary>
        private Dictionary<double, double> CreateAudiometricThresholds(AudiometryCurveData curveData, bool interpolate = true)
        {
            curveData = EnsureRequiredThresholds(curveData, c_RequiredFrequencies, interpolate);
            if (curveData == null)
            {
                return null;
            }

            Dictionary<double, double> result = null;

            foreach (var point in curveData)
            {
                if (point.Status.CanUseForFitting())
                {
                    if (result == null)
                        result = new Dictionary<double, double>();

                    // Dictionary.Add throws on a repeated frequency, so the curve must hold each
                    // frequency at most once.
                    result.Add(point.Frequency, point.Level);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts AC thresholds into the form the library expects for the fitting transducer.
        /// Insert earphones use that ear's RECD. Free-field uses that ear's REUR, with an SPL or HL
        /// conversion chosen by the audiogram's mode. Other transducers return the input unchanged.
        /// </summary>
        private Dictionary<double, double> ConvertAudiometricThresholds(AudiometryCurveData curveData, Dictionary<double, double> ac)
        {
            AudiometricThresholds convertedThresholds = null;

            if (FittingTransducer.IsInsert())
            {
                convertedThresholds = NL3Convert.InsertEarphoneThresholdsHL(
                    ac.Keys.ToArray(),
                    ac.Values.ToArray(),
                    m_nalRecd[curveData.Earside.Index()]);
            }
            else if (FittingTransducer.IsFF())
            {
                if (curveData.AudioMode.IsSPL())
                {
                    convertedThresholds = NL3Convert.LoudspeakerThresholdsSPL(
                        ac.Keys.ToArray(),
                        ac.Values.ToArray(),
                        m_nalReur[curveData.Earside.Index()]);
                }
                else
                {
                    convertedThresholds = NL3Convert.LoudspeakerThresholdsHL(
                        ac.Keys.ToArray(),
                        ac.Values.ToArray(),
                        m_nalReur[curveData.Earside.Index()]);
                }
            }

            // The library output replaces the input only when it contains frequencies.
            // ToDictionary throws if the converted frequencies repeat.
            if (convertedThresholds?.ACFreq != null && convertedThresholds.ACFreq.Length > 0)
            {
                return Enumerable.Range(0, convertedThresholds.ACFreq.Length).ToDictionary(i => convertedThresholds.ACFreq[i], i => convertedThresholds.ACHL[i]);
            }

            // return converted thresholds only if they are not null
            return ac;
        }

        /// <summary>
        /// Builds one ear's library thresholds from the common audiogram. It is null when that ear
        /// has no audiogram or no usable AC points.
        /// </summary>
        private AudiometricThresholds CreateAudiometricThresholds(Earside earside)
        {
            var curveData = GetCommonAudiogram(earside);
            if (curveData == null)
                return null;

            var ac = CreateAudiometricThresholds(curveData);
            if (ac == null)
                return null;

            // Bone thresholds are read only when UseBone is set, and are passed to the library
            // without the transducer conversion applied to AC.
            var bc = FittingSettings.FittingOutputSettings.UseBone ? CreateAudiometricThresholds(m_dataSet?.GetAudiogram(earside, TransducerType.Bone)) : null;

            ac = ConvertAudiometricThresholds(curveData, ac);

            return bc != null
                ? new AudiometricThresholds(ac.Keys.ToArray(), ac.Values.ToArray(), bc.Keys.ToArray(), bc.Values.ToArray())
                : new AudiometricThresholds(ac.Keys.ToArray(), ac.Values.ToArray());
        }

        /// <summary>
        /// The requested ear's thresholds are held in "left" and the opposite ear's in "right", and
        /// are swapped into the constructor when the request is for the right ear. For example, a
        /// right-ear request with a binaural aid passes (opposite ear, requested ear). A monaural
        /// request passes null for the other ear.
        /// </summary>
        private AudiometricMeasures? CreateAudiometricMeasures(Earside earside)
        {
            AudiometricThresholds left = CreateAudiometricThresholds(earside);
            if (left == null)
                return null;

            AudiometricThresholds right = null;

            if (GetHearingAidSettings(earside).IsBinaural == true)
            {
                right = CreateAudiometricThresholds(earside.Opposite());
            }

            var audiometricMeasures = earside.IsLeft() ? new AudiometricMeasures(left, right) : new AudiometricMeasures(right, left);
            return audiometricMeasures;
        }

        private HearingAid CreateHearingAidDevice(Earside earside)
        {
            // The channel count is clamped to between 2 and 18: 1 becomes 2, 24 becomes 18, and 8
            // stays 8.
            return new HearingAid(ConvertLimiting(FittingSettings.FittingNalSettings.Limiting), Math.Max(2, Math.Min(GetHearingAidSettings(earside).NumberOfChannels, 18)));
        }

        /// <summary>
        /// Each side gets a hearing aid if the request includes it or if the requested ear's aid is
        /// binaural; otherwise it gets NoDevice. For example, a Left request with IsBinaural false
        /// gives (HearingAid, NoDevice).
        /// </summary>
        private Devices CreateDevices(Earside earside)
        {
            Device left = earside.Includes(Earside.Left) || GetHearingAidSettings(earside).IsBinaural == true
                ? CreateHearingAidDevice(Earside.Left)
                : new NoDevice();
            Device right = earside.Includes(Earside.Right) || GetHearingAidSettings(earside).IsBinaural == true
                ? CreateHearingAidDevice(Earside.Right)
                : new NoDevice();

            return new Devices(left, right);
        }

        /// <summary>
        /// For coupler targets with a REAR coupler REUR, that single REUR is used for both ears.
        /// Otherwise the per-ear REURs are passed in slot order 0 then 1.
        /// </summary>
        private RealEarAcoustics CreateRealEarAcoustics(bool coupler = false)
        {
            if (coupler && m_nalCouplerReur != null)
            {
                return new RealEarAcoustics(m_nalCouplerReur, m_nalCouplerReur);
            }

            return new RealEarAcoustics(m_nalReur[0], m_nalReur[1]);
        }

        private CouplerAcoustics CreateCouplerAcoustics()
        {
            return new CouplerAcoustics(m_nalRecd[0], m_nalRecd[1]);
        }

        /// <summary>
        /// A child prediction uses a fresh User aged six months; any other prediction type passes
        /// null, and CreatePredictedREUR then uses the current User.
        /// </summary>
        protected override IList<GainPoint> CalcPredictedReur(PredictionType predictionType)
        {
            NALNL3.User user = null;
            if (predictionType == PredictionType.Child)
            {
                user = CreateUser();
                user.AgeDOB = FittingAge.Months6.ToDateOfBirth();
            }
            NALNL3.PredictedREUR results = CreatePredictedREUR(user);
            return results.REURFrequencies.Zip(results.REURValues, (f, g) => new GainPoint((int)Math.Round(f), g)).ToList();
        }

        /// <summary>
        /// Frequencies are rounded to whole numbers, as in GetPredictedRecd.
        /// </summary>
        protected override IList<GainPoint> CalcPredictedRecd(Earside earside, PredictionType predictionType)
        {
            NALNL3.PredictedRECD results = CreatePredictedRECD(earside);
            return results?.RECDFrequencies.Zip(results.RECDValues, (f, g) => new GainPoint((int)Math.Round(f), g)).ToList();
        }

        /// <summary>
        /// The RECD is predicted from the current User and the requested ear's hearing-aid
        /// settings, with the earpiece taken from the RecdType setting. It returns null before any
        /// settings exist.
        /// </summary>
        private NALNL3.PredictedRECD CreatePredictedRECD(Earside earside)
        {
            if (FittingSettings == null)
                return null;

            NALNL3.User user = User;

            var hearingAidSettings = GetHearingAidSettings(earside);
            var hearingAidType = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
            var hearingAidFittingDepth = ConvertDepthEnum(hearingAidSettings.FittingDepth);
            var tube = ConvertTubingEnum(hearingAidSettings.HearingAidType.HaveTube() ? hearingAidSettings.Tubing : HiTubing.None);
            var ventsoutType = ConvertVentoutEnum(hearingAidSettings.VentSize);
            var earpieceType = ConvertEarpieceType(FittingSettings.FittingOutputSettings.RecdType);

            return new NALNL3.PredictedRECD(user, tube, ventsoutType, hearingAidFittingDepth, hearingAidType, earpieceType);
        }

        /// <summary>
        /// Returns null when FittingSettings is null. Otherwise the reference conversions can throw
        /// for unmapped settings.
        /// </summary>
        private NALNL3.PredictedREUR CreatePredictedREUR(NALNL3.User user = null)
        {
            if (FittingSettings == null)
                return null;

            var referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
            var referencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);

            return new NALNL3.PredictedREUR(user ?? User, referencePosition, referenceOrientation);
        }

        /// <summary>
        /// Asks the library which modules suit this user, these thresholds and these devices. The
        /// first listed reason for the module is recorded even when the module is compatible, and
        /// GetTarget clears it again after a successful call. The result is null when the module is
        /// not in the compatible list.
        /// </summary>
        private NL3Module? ValidateModule(NL3Module module, AudiometricMeasures audMeasures, Devices devices)
        {
            var compatibleModules = NL3.GetCompatibleModules(User, audMeasures, devices);

            if (compatibleModules.Reasons?.TryGetValue(module, out ApiException[] exceptions) == true)
            {
                SetLastException(exceptions[0], module);
            }

            return compatibleModules.Modules.Contains(module) ? module : (NL3Module?)null;
        }

        /// <summary>
        /// Only PEDS is checked; every other module is accepted without asking the library.
        /// </summary>
        public override bool ValidateModule(FittingModuleType moduleType)
        {
            var nlModule = ConvertNL3Module(moduleType);
            if (nlModule == NL3Module.PEDS)
            {
                // Adults are rejected before any thresholds are built. A missing audiogram on one
                // side is allowed, but both sides missing rejects the module.
                if (User.AgeGroup == AgeGroup.Adult)
                    return false;

                AudiometricThresholds left = CreateAudiometricThresholds(Earside.Left);
                AudiometricThresholds right = CreateAudiometricThresholds(Earside.Right);
                if (left == null && right == null)
                    return false;

                var audMeasures = new AudiometricMeasures(left, right);
                var devices = CreateDevices(Earside.Both);

                return ValidateModule(nlModule, audMeasures, devices).HasValue;
            }

            return true;
        }

        /// <summary>
        /// Central target path. It makes sure acoustics exist, builds measures, serves the cache or
        /// calls the library, and turns the raw result into points. Any exception is recorded and
        /// yields null.
        /// </summary>
        private IList<FittingPoint> GetTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel = 0)
        {
            RealEarTargets GetRealEarNalTargets(RealEarResults? nalResults)
            {
                return earside.IsLeft() ? nalResults?.RealEarTargetsLeft : nalResults?.RealEarTargetsRight;
            }

            SpeechOGramTargets GetSpeechOGramNalTargets(SpeechOGramResults? nalResults)
            {
                return earside.IsLeft() ? nalResults?.SpeechTargetsLeft : nalResults?.SpeechTargetsRight;
            }

            CouplerTargets GetCouplerNalTargets(CouplerResults? nalResults)
            {
                return earside.IsLeft() ? nalResults?.CouplerTargetsLeft : nalResults?.CouplerTargetsRight;
            }

            IList<FittingPoint> result = null;
            var levels = new[] { (double)inputLevel };
            var hearingAidSettings = GetHearingAidSettings(earside);
            try
            {
                // The configured module, not the validated one, is used both in the cache key and
                // in the target parameters.
                var module = ConvertNL3Module(FittingSettings.ModuleType);

                // Make sure REUG and RECD has been calculated.
                if (m_nalReur[0] == null || m_nalReur[1] == null)
                    CalcReur(Earside.Both);

                if (m_nalRecd[0] == null || m_nalRecd[1] == null)
                    CalcRecd(Earside.Both);

                // Null here means the requested ear has no usable AC thresholds, and no library
                // call is made.
                var audMeasures = CreateAudiometricMeasures(earside);
                if (audMeasures == null)
                {
                    return null;
                }

                // The cache key pairs this request with the audiometric measures, so changing only
                // the module or input level leads to a new lookup instead of a stale result.
                var request = (earside, fittingCurveType, module, inputLevel);
                object lastNalResults;
                {
                    var cachedNalResults = m_cache.Find(audMeasures.Value, request);

                    // Records the raw result in lastNalResults as a side effect, so a fresh
                    // library result can be added to the cache after parsing. Each curve type
                    // reads its own field, and the earside picks the left or right part of the
                    // library result.
                    IList<FittingPoint> ParseNalResults( object nalResults )
                    {
                        lastNalResults = nalResults;
                        switch ( fittingCurveType )
                        {
                            case FittingCurveType.REIG:
                                return ConvertNalTarget(GetRealEarNalTargets(nalResults as RealEarResults?)?.REIGValues);
                            case FittingCurveType.REAG:
                                return ConvertNalTarget(GetRealEarNalTargets(nalResults as RealEarResults?)?.REAGValues);
                            case FittingCurveType.REARSpl:
                                // REAR is derived as REAG plus the input level: an REAG of 20 dB
                                // at a 65 dB input gives a point at 85.
                                return ConvertNalTarget(GetRealEarNalTargets(nalResults as RealEarResults?)?.REAGValues, inputLevel);
                            case FittingCurveType.LtasSpl:
                            case FittingCurveType.SpeechOgramMinMax:
                            case FittingCurveType.PeakSpl:
                                // PeakSpl curves are shifted up by 10 dB relative to the RMS speech
                                // values; the speech-o-gram curve types use the values unchanged.
                                double offset = fittingCurveType == FittingCurveType.PeakSpl ? 10 : 0 /* no change for CAM Speech-o-gram curve type*/;
                                var targets = GetSpeechOGramNalTargets(nalResults as SpeechOGramResults?);
                                return ConvertNalTarget(targets.SpeechRMSValues, offset, targets.SpeechMinValues, targets.SpeechMaxValues);
                            case FittingCurveType.CouplerGain:
                                return ConvertNalTarget(GetCouplerNalTargets(nalResults as CouplerResults?)?.TwoCCValues);
                            case FittingCurveType.MPO:
                                return ConvertNalTarget(GetCouplerNalTargets(nalResults as CouplerResults?)?.SSPLValues);
                            default:
                                return null;
                        }
                    }

                    if (cachedNalResults != null)
                    {
                        result = ParseNalResults( cachedNalResults );
                    }
                    else
                    {
                        var compression = ConvertCompressionSpeed(hearingAidSettings.CompressionSpeed);
                        var modulePointsOfInputCompressionTreshold = FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold;
                        var inputSignalType = ConvertInputSignalType(FittingSettings.FittingDslSettings.VerificationSignal);

                        var devices = CreateDevices(earside);

                        var validatedModule = ValidateModule(module, audMeasures.Value, devices);

                        // An incompatible module ends the request with null. Any reason
                        // ValidateModule found stays in LastException.
                        if (validatedModule == null)
                        {
                            return null;
                        }

                        var targetParameters = new TargetParameters(levels, module, compression, modulePointsOfInputCompressionTreshold, inputSignalType);

                        var rea = CreateRealEarAcoustics(false);

                        RealEarAcoustics? couplerOutputCharacteristics = null;
                        // Coupler curves need output characteristics. If a settings change
                        // discarded the coupler REUR, it is rebuilt here before use.
                        if (fittingCurveType.IsCoupler())
                        {
                            if (m_nalCouplerReur == null)
                            {
                                CalcCouplerReur();
                            }

                            couplerOutputCharacteristics = CreateRealEarAcoustics(true);
                        }

                        // Reset so that curve types that produce no library call, such as the
                        // predicted curves, are never cached.
                        lastNalResults = null;

                        if (module == NL3Module.PEDS && fittingCurveType == FittingCurveType.CouplerGain)
                        {
                            SuiteProps.StartWaitCursor();
                        }

                        // Calls into the library and parsing are serialised on this instance.
                        lock (this)
                        {
                            switch (fittingCurveType)
                            {
                                case FittingCurveType.REIG:
                                case FittingCurveType.REAG:
                                case FittingCurveType.REARSpl:
                                    result = ParseNalResults(NL3.GenerateRealEarTargets(User, targetParameters, audMeasures.Value, devices, rea));
                                    break;
                                case FittingCurveType.LtasSpl:
                                case FittingCurveType.SpeechOgramMinMax:
                                case FittingCurveType.PeakSpl:
                                    result = ParseNalResults(NL3.GenerateSpeechOGramTargets(User, targetParameters, audMeasures.Value, devices, rea));
                                    break;
                                case FittingCurveType.CouplerGain:
                                    CreateCouplerAcoustics();
                                    result = ParseNalResults(NL3.GenerateCouplerTargets(User, targetParameters, audMeasures.Value, devices, CreateCouplerAcoustics(), couplerOutputCharacteristics));
                                    break;
                                case FittingCurveType.MPO:
                                    result = ParseNalResults(NL3.GenerateCouplerTargets(User, targetParameters, audMeasures.Value, devices, CreateCouplerAcoustics(), couplerOutputCharacteristics));
                                    break;
                                case FittingCurveType.None:
                                case FittingCurveType.PredictedRecd:
                                case FittingCurveType.PredictedReug:
                                case FittingCurveType.AcInSpl:
                                case FittingCurveType.UclInSpl:
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(fittingCurveType));
                            }
                        }

                        // A completed call clears any earlier error, including a reason recorded
                        // during module validation.
                        SetLastException(null, module);
                        if (lastNalResults != null)
                        {
                            m_cache.Add(audMeasures.Value, request, lastNalResults);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Called without a module, so a repeated ApiException from here is compared
                // against a null module.
                SetLastException(e);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Maps values by position onto c_frequencies19, so target must have no more entries than
        /// that array. A 999 entry is dropped but still moves the index. For example, [10, 999, 12]
        /// gives points at c_frequencies19[0] and [2]. The result is null when the input is empty
        /// or every entry is 999.
        /// </summary>
        private IList<FittingPoint> ConvertNalTarget(IEnumerable<double> target, double offset = 0, IEnumerable<double> minValues = null, IEnumerable<double> maxValues = null)
        {
            if (target == null || !target.Any())
                return null;

            var result = new List<FittingPoint>();

            var i = 0;
            // Min and max are used only when both are given. They advance in step with target and
            // receive the same offset as the main value.
            if (minValues != null && maxValues != null)
            {
                var mi = minValues.GetEnumerator();
                var ma = maxValues.GetEnumerator();
                mi.MoveNext();
                ma.MoveNext();
                foreach (var element in target)
                {
                    // magic number 999 usually represents that frequency in c_frequencies19 is vady and cannot be used and UI must not display such point
                    // however some targets from nal library returns some undefined values for some frequencies
                    // 999 as magic number is clear flag which frequency point is valid and which not.
                    if (element != 999d)
                    {
                        result.Add(new FittingPoint(c_frequencies19[i], element + offset) { Min = mi.Current + offset, Max = ma.Current + offset });
                    }
                    // Advancing even for dropped entries keeps the later values, minimums and
                    // maximums aligned with their frequencies.
                    ++i;
                    mi.MoveNext();
                    ma.MoveNext();
                }
            }
            else
            {
                foreach (var element in target)
                {
                    // magic number 999 usually represents that frequency in c_frequencies19 is vady and cannot be used and UI must not display such point
                    // however some targets from nal library returns some undefined values for some frequencies
                    // 999 as magic number is clear flag which frequency point is valid and which not.
                    if (element != 999d)
                    {
                        result.Add(new FittingPoint(c_frequencies19[i], element + offset));
                    }
                    ++i;
                }
            }

            // Null rather than an empty list, so callers test for null only.
            return result.Any() ? result : null;
        }

        /// <summary>
        /// Lazily yields one row of a 2-D array across the second dimension's bounds. The array is
        /// read only when the sequence is enumerated.
        /// </summary>
        public static IEnumerable<double> GetRow(double[,] array, int row = 0)
        {
            for (var i = array.GetLowerBound(1); i <= array.GetUpperBound(1); i++)
                yield return array[row, i];
        }
        /// <summary>
        /// Only the first row of each 2-D array is used. Min and max rows are passed on only when
        /// those arrays are given.
        /// </summary>
        private IList<FittingPoint> ConvertNalTarget(double[,] target, double offset = 0, double[,] minValues = null, double[,] maxValues = null)
        {
            if (target == null || target.Rank == 0 || target.Length == 0)
                return null;

            return ConvertNalTarget(Row(target), offset, minValues != null ? Row(minValues) : null, maxValues != null ? Row(maxValues) : null);
        }

        /// <summary>
        /// Every SPL audiogram conversion here uses the same fixed m_redd point.
        /// </summary>
        private IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData)
        {
            return MakeSplAudiogram(curveData, m_redd.Select(p => new GainPoint(p.Item1, p.Item2)).ToList());
        }

        /// <summary>
        /// Built on first use from the current fitting settings and kept until OnClientChanged.
        /// Settings changes alone do not rebuild it.
        /// </summary>
        private NALNL3.User User
        {
            get
            {
                if (m_nalUser == null)
                {
                    m_nalUser = CreateUser();
                }

                return m_nalUser;
            }
        }

        /// <summary>
        /// Returns null when there is no client or no date of birth. Any exception during
        /// construction is recorded, logged and turned into null.
        /// </summary>
        private NALNL3.User CreateUser(IClientData client)
        {
            try
            {
                if (client == null || !client.DateOfBirth.HasValue)
                    return null;

                return new NALNL3.User(
                    client.DateOfBirth.Value,
                    ConvertGender(client.Gender),
                    ConvertExperience(FittingSettings.FittingClientSettings.HearingAidExperience),
                    ConvertLanguage(FittingSettings.FittingClientSettings.LanguageType)
                );
            }
            catch (Exception e)
            {
                SetLastException(e);
                ErrorLogger.Log("NAL-NL3", e);
            }

            return null;
        }

        /// <summary>
        /// Never returns null. If building from settings throws, the error is recorded and logged,
        /// and a fallback User with unknown gender, first-time experience and English is returned.
        /// </summary>
        private NALNL3.User CreateUser()
        {
            try
            {
                return new NALNL3.User(
                    FittingSettings.FittingClientSettings.DateOfBirth,
                    ConvertGender(FittingSettings.FittingClientSettings.Gender),
                    ConvertExperience(FittingSettings.FittingClientSettings.HearingAidExperience),
                    ConvertLanguage(FittingSettings.FittingClientSettings.LanguageType)
                );
            }
            catch (Exception e)
            {
                SetLastException(e);
                ErrorLogger.Log("NAL-NL3", e);
            }

            return new NALNL3.User(false, NALNL3.Gender.Unknown, NALNL3.Experience.FirstTime, NALNL3.Language.English);
        }

        /// <summary>
        /// A module change keeps the cache, because the module is part of every cache key. Any
        /// other change clears the cache. Changes to the coupler target type, RECD type or
        /// reference settings also drop the acoustics that depend on them, so GetTarget rebuilds
        /// them on the next request.
        /// </summary>
        protected override void OnSettingsChanged(string propName)
        {
            switch (propName)
            {
                case nameof(FittingSettings.ModuleType):
                    break;
                default:
                    m_cache.Clear();
                    switch (propName)
                    {
                        case nameof(FittingSettings.FittingNalSettings.CouplerTargetType):
                            m_nalCouplerReur = null;
                            break;
                        case nameof(FittingSettings.FittingOutputSettings.RecdType):
                            m_nalRecd[0] = m_nalRecd[1] = null;
                            break;
                        case nameof(FittingSettings.FittingNalSettings.ReferencePosition):
                        case nameof(FittingSettings.FittingNalSettings.ReferenceOrientation):
                            m_nalReur[0] = m_nalReur[1] = null;
                            m_nalCouplerReur = null;
                            break;
                    }
                    break;
            }

            base.OnSettingsChanged(propName);
        }

        /// <summary>
        /// A new client invalidates the User, the duplicate-error state, cached results and every
        /// REUR, because predictions depend on the client's age. All of these are rebuilt lazily on
        /// the next target request.
        /// </summary>
        protected override void OnClientChanged()
        {
            m_nalUser = null;
            m_lastErrorCode = null;

            m_cache.Clear();
            m_nalReur[0] = m_nalReur[1] = null;
            m_nalCouplerReur = null;
            base.OnClientChanged();
        }

        /// <summary>
        /// The cache is cleared before the base class releases its own resources.
        /// </summary>
        public override void Dispose() 
        {
            m_cache.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Lazily yields one row of a 2-D array across the second dimension's bounds, reading the
        /// array only as the sequence is enumerated; ConvertNalTarget uses it with row 0.
        /// </summary>
        internal static IEnumerable<double> Row(double[,] array, int row = 0)
        {
            for (var i = array.GetLowerBound(1); i <= array.GetUpperBound(1); i++)
                yield return array[row, i];
        }
    }
}
