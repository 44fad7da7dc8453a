/*
 * Computes NAL-NL2 fitting targets and predicted ear acoustics by turning fitting settings into
 * the integer codes and fixed-length arrays that the NalNl2Imports calls take. CalculateTarget is
 * the entry point. Real-ear, speech, coupler and MPO curves go through GetTarget. GetTarget fills
 * 9-point audiograms from the data set, then, under a lock, makes the import Set calls for client,
 * crossover, compression and ear acoustics in a fixed order. It then adjusts the audiogram for the
 * test transducer and reads back a 19-point result. Predicted RECD and REUR come from import Get
 * calls, while AC and UCL curves in SPL and REDD are built from measured data and REDD values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SuiteTools;

namespace Common.TargetCalculator
{
    /// <summary>
    /// NAL-NL2 implementation of the base NAL calculator; it supplies the prescription type, the
    /// library version and the per-curve calculation, and reports changed curves through the base
    /// notification.
    /// </summary>
    internal class NalNl2TargetCalculator : BaseNalTargetCalculator
    {
        /// <summary>
        /// Curves reported as changed when UpdateTargets gets no list.
        /// </summary>
        private static readonly FittingCurveType[] c_allTargets =
        {
            FittingCurveType.REIG,
            FittingCurveType.REAG,
            FittingCurveType.REARSpl,
            FittingCurveType.SpeechOgramMinMax,
            FittingCurveType.LtasSpl,
            FittingCurveType.PeakSpl,
            FittingCurveType.PredictedRecd,
            FittingCurveType.PredictedReug,
            FittingCurveType.AcInSpl,
            FittingCurveType.UclInSpl,
            FittingCurveType.MPO,
            FittingCurveType.CouplerGain,
            FittingCurveType.Redd,
        };

        /// <summary>
        /// Passes the curve types this calculator supports to the base class.
        /// </summary>
        public NalNl2TargetCalculator()
            : base(
                   new List<FittingCurveType>
                   {
                       FittingCurveType.REIG,
                       FittingCurveType.REAG,
                       FittingCurveType.SpeechOgramMinMax,
                       FittingCurveType.LtasSpl,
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
        {
        }

        /// <summary>
        /// Fixed prescription identifier for this calculator.
        /// </summary>
        public override FittingPrescriptionType FittingType { get { return FittingPrescriptionType.NalNl2; } }
        /// <summary>
        /// Reads the product version of NAL-NL2.dll in the configured install folder; any exception
        /// while resolving the configuration or reading the file yields null instead of
        /// propagating.
        /// </summary>
        public override string Version
        {
            get
            {
                try
                {
                    // When the configuration cannot be resolved to an instance, the property falls
                    // through to the null return below.
                    var appConfig = SuiteProps.Resolve<IConfiguration>();
                    if (appConfig != null)
                    {
                        var dllPath = Path.Combine(appConfig.InstallPath, "NAL-NL2.dll");
                        var versionInfo = FileVersionInfo.GetVersionInfo(dllPath);
                        return versionInfo?.ProductVersion;
                    }
                }
                catch
                {
                    // silent try - not critical
                }

                return null;
            }
        }

        /// <summary>
        /// Integer codes handed to the import calls; each group mirrors one converter method
        /// further down.
        /// </summary>
        private const Int32 PREDICTED_DATA = 0;
        private const Int32 CLIENT_DATA = 1;

        /// <summary>
        /// Coupler codes returned by ConvertCouplerType: HA1 types map to 0, and all other RECD
        /// types map to 1.
        /// </summary>
        private const Int32 NAL2_COUPLER_HA1 = 0;
        private const Int32 NAL2_COUPLER_HA2 = 1;

        /// <summary>
        /// Coupler target type codes returned by ConvertNALTargetType for the coupler gain
        /// calculation.
        /// </summary>
        private const Int32 NAL2_TARGET_TYPE_REIR = 0;
        private const Int32 NAL2_TARGET_TYPE_REAR = 1;

        /// <summary>
        /// Earpiece codes returned by ConvertRecdEarpiece; unknown RECD types fall back to the tip
        /// code.
        /// </summary>
        private const Int32 NAL2_EARPIECE_TIP = 0;
        private const Int32 NAL2_EARPIECE_MOLD = 1;

        #region Targets and predicted REXX

        /// <summary>
        /// Builds the predicted RECD for one ear from the ear's aid settings and the RECD type,
        /// returning 19 gain points paired with c_frequencies19. Without FittingSettings it returns
        /// null, and callers treat that as no curve.
        /// </summary>
        protected override IList<GainPoint> CalcPredictedRecd(Earside earside, PredictionType predictionType)
        {
            if (FittingSettings == null)
            {
                return null;
            }

            HearingAidSettings hearingAidSettings = GetHearingAidSettings(earside);

            // An adult prediction ignores the client's birth date and uses the date
            // FittingAge.Adult converts to, so the result does not depend on the client's age.
            Int32 dateOfBirth = ConvertDateOfBirth(predictionType == PredictionType.Adult
                                                       ? FittingAge.Adult.ToDateOfBirth()
                                                       : FittingSettings.FittingClientSettings.DateOfBirth);

            Int32 hetypenum = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
            Int32 depth = ConvertDepthEnum(hearingAidSettings.FittingDepth);
            // Aids without a tube are passed as Undefined tubing, which ConvertTubingEnum maps to
            // 5 rather than the 0 used for every defined tubing.
            Int32 tubesize = ConvertTubingEnum(hearingAidSettings.HearingAidType.HaveTube() ? hearingAidSettings.Tubing : HiTubing.Undefined);
            Int32 ventsize = ConvertVentoutEnum(hearingAidSettings.VentSize);
            Int32 couplers = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
            ConvertRecdEarpiece(FittingSettings.FittingOutputSettings.RecdType);

            // The import call fills this 19-element array in place; Zip below stops at the shorter
            // sequence, so the pairing relies on c_frequencies19 matching this length.
            Double[] aRecd = new Double[19];
            NalNl2Imports.GetRECDh_indiv_NL2(aRecd, 0, dateOfBirth, hetypenum, tubesize, ventsize, couplers, depth);

            return c_frequencies19.Zip(aRecd, (freq, gain) => new GainPoint(freq, gain)).ToList();
        }

        /// <summary>
        /// Wraps the predicted RECD as target data, dropping 999 entries, which mark frequencies
        /// without a value. It returns null when the calculation gives nothing or when every entry
        /// is 999, so an all-999 curve is reported as absent rather than empty.
        /// </summary>
        private TargetData GetPredictedRecd(Earside earside, PredictionType predictionType = PredictionType.Child)
        {
            var aRecd = CalcPredictedRecd(earside, predictionType);
            if (aRecd == null)
            {
                return null;
            }

            var targets = new List<FittingPoint>();
            for (var i = 0; i < aRecd.Count; i++)
            {
                if (aRecd[i].Gain != 999d)
                {
                    targets.Add(new FittingPoint(aRecd[i]));
                }
            }

            var target = targets.Count == 0 ? null : targets;

            // RecdParams marks the curve as calculated and records the coupler and earpiece
            // derived from the same RecdType used in the calculation.
            return target == null
                ? null
                : new TargetData
                {
                    Target = target, 
                    Params = new RecdParams
                    {
                        IsCalculated = true,
                        CouplerType = FittingSettings.FittingOutputSettings.RecdType.ToCouplerType(),
                        EarpieceType = FittingSettings.FittingOutputSettings.RecdType.ToEarpieceType()
                    }
                };
        }

        /// <summary>
        /// Predicted REUR from the client's birth date, or the adult date for an adult prediction,
        /// plus the NAL reference orientation and position. It returns 19 gain points, or null
        /// without FittingSettings.
        /// </summary>
        protected override IList<GainPoint> CalcPredictedReur(PredictionType predictionType = PredictionType.Child)
        {
            if (FittingSettings == null)
            {
                return null;
            }

            Int32 dateOfBirth = ConvertDateOfBirth(predictionType == PredictionType.Adult
                                                       ? FittingAge.Adult.ToDateOfBirth()
                                                       : FittingSettings.FittingClientSettings.DateOfBirth);
            Int32 referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
            Int32 referencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);

            Double[] reur = new Double[19];
            NalNl2Imports.GetREURindiv(reur, 0, dateOfBirth, referenceOrientation, referencePosition);
            return c_frequencies19.Zip(reur, (freq, gain) => new GainPoint(freq, gain)).ToList();
        }

        /// <summary>
        /// Always uses the default child prediction, so the client's own birth date drives the
        /// REUR. It drops 999 entries and returns null when none remain.
        /// </summary>
        private TargetData GetPredictedReur()
        {
            var aReur = CalcPredictedReur();
            if (aReur == null)
            {
                return null;
            }

            var targets = new List<FittingPoint>();
            for (var i = 0; i < aReur.Count; i++)
            {
                if (aReur[i].Gain != 999d)
                {
                    targets.Add(new FittingPoint(aReur[i]));
                }
            }

            return !targets.Any() ? null : new TargetData {Target = targets};
        }

        /// <summary>
        /// Pushes the client's birth date, hearing aid experience, tonal language and gender into
        /// the import state. GetTarget calls this first inside its lock so that the later
        /// calculations see this client. An undefined language throws from ConvertToLanguage.
        /// </summary>
        private void SetClient()
        {
            NalNl2Imports.SetAdultChild(2, ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth));
            NalNl2Imports.SetExperience(ConvertHearingAidExperience(FittingSettings.FittingClientSettings.HearingAidExperience));
            NalNl2Imports.SetTonalLanguage(ConvertToLanguage(FittingSettings.FittingClientSettings.LanguageType));
            NalNl2Imports.SetGender(ConvertGender(FittingSettings.FittingClientSettings.Gender));
        }

        /// <summary>
        /// Runs the full NAL-NL2 sequence for one curve type and returns the resulting points. It
        /// returns null when there is no data set or no usable air-conduction audiogram for the
        /// ear. After InitializeArrays, audiogramLeft holds this ear's air conduction,
        /// audiogramRight holds bone conduction when enabled, and audiogramOtherEar holds the
        /// opposite ear; missing values stay at 999.
        /// </summary>
        private IList<FittingPoint> GetTarget(Earside earside, Int32 inputLevel, FittingCurveType fittingCurveType)
        {
            if (DataSet == null)
            {
                return null;
            }

            var target = new List<FittingPoint>();
            var hearingAidSettings = GetHearingAidSettings(earside);

            Double[] a19GaindB = new Double[19];
            // The limits stay null except for the speech curve types, so only those points receive
            // Min and Max.
            Double[] upperGainLimit = null;
            Double[] lowerGainLimit = null;

            // adjustment added to the calculated targets, 0 by default
            Double outputAdjustment = 0;

            // Required intermediary values
            var audiogramLeft = new Double[9];
            // All three audiograms hold 9 points, indexed by FrequencyToIndex9, and start at 999
            // so that untested frequencies stay marked as absent.
            var audiogramRight = new Double[9];
            var audiogramOtherEar = new Double[9];

            // Variables for unchanged integral parameters
            var aBwc = new Double[19];
            var transducerNumber = new Int32[19];
            var clientDateOfBirth = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
            var limitingType = ConvertLimit(FittingSettings.FittingNalSettings.Limiting);
            var referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
            var referencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
            // A null IsBinaural counts as not binaural, which gives the single-aid code 0.
            var hearingAidCount = ConvertHearingAidNumber(hearingAidSettings.IsBinaural.HasValue && hearingAidSettings.IsBinaural.Value);
            var hearingAidType = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
            var tubingSize = ConvertTubingEnum(hearingAidSettings.Tubing);
            var ventoutSize = ConvertVentoutEnum(hearingAidSettings.VentSize);
            var earpieceType = ConvertRecdEarpiece(FittingSettings.FittingOutputSettings.RecdType);
            var couplerType = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
            var haDepth = ConvertDepthEnum(hearingAidSettings.FittingDepth);

            // Set values to unchanged integral parameters
            for (var i = 0; i < transducerNumber.Length; i++)
            {
                // Every one of the 19 transducer entries is set to 1 before it is passed to
                // CompressionThreshold_NL2.
                transducerNumber[i] = 1;
            }

            // if audiogram is absent, return null
            if (!InitializeArrays (earside, audiogramLeft, audiogramRight, audiogramOtherEar))
            {
                return null;
            }

            // The Set calls below configure state that the later import calls read, so the whole
            // set-then-calculate sequence runs under one lock to keep two GetTarget calls on this
            // instance from interleaving.
            lock (this)
            {
                SetClient();

                // Crossover frequencies follow the aid's own channel count, up to 18 channels.
                var bwc = CalcXOverFrequencies(earside, Math.Min(18, hearingAidSettings.NumberOfChannels), true).ToArray();
                // The crossover count goes to setBWC and then to every target call as the channel
                // count; for example, an aid with 24 channels gives 18 crossover frequencies and a
                // count of 18.
                var bwcLength = bwc.Length;
                NalNl2Imports.setBWC(bwcLength, bwc);

                for (var i = 0; i < aBwc.Length; i++)
                {
                    // Every band starts at the wideband compression threshold before the array is
                    // handed to CompressionThreshold_NL2.
                    aBwc[i] = FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold;
                }

                // ConvertToTargetType throws for curve types it does not map, so this line is
                // reached only for REIG, REAG, REARSpl, the speech curves, CouplerGain and MPO.
                NalNl2Imports.CompressionThreshold_NL2(aBwc, 0, (Int32)ConvertToTargetType(fittingCurveType),
                                                       FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold,
                                                       hearingAidType, referenceOrientation, referencePosition, transducerNumber);
                NalNl2Imports.SetCompSpeed(ConvertCompressionSpeed(hearingAidSettings.CompressionSpeed));

                // Both ears' internal RECD and REUR are calculated together the first time either
                // ear is missing; later calls reuse the stored arrays.
                if (m_internalRecd[0] == null || m_internalRecd[1] == null)
                {
                    CalcRecd(Earside.Both);
                }

                if (m_internalReur[0] == null || m_internalReur[1] == null)
                {
                    CalcReur(Earside.Both);
                }

                // Only the requested ear's stored REUR and RECD, picked by earside.Index(), are
                // loaded into the import state.
                NalNl2Imports.SetREURindiv(m_internalReur[earside.Index()], 1, clientDateOfBirth,
                                           referenceOrientation, referencePosition);
                NalNl2Imports.SetRECDh_indiv_NL2(m_internalRecd[earside.Index()]);

                Double[] aP1dt = new Double[19];
                // The transducer RECD is read for the current aid, tubing, vent, earpiece, coupler
                // and depth, and then set back, so the target calls use this client's values.
                NalNl2Imports.GetRECDt_indiv_NL2(aP1dt, 0, clientDateOfBirth, hearingAidType, tubingSize,
                                                 ventoutSize, earpieceType, couplerType, haDepth);
                NalNl2Imports.SetRECDt_indiv_NL2(aP1dt);

                NalNl2Imports.SetREDDindiv(null, 0);
                // This adjusts audiogramLeft and audiogramOtherEar in place for the test
                // transducer, so it must run after InitializeArrays and before the target calls.
                AdjustAudiogram(earside, audiogramLeft, audiogramOtherEar);

                switch (fittingCurveType)
                {
                    case FittingCurveType.REIG: // REIR with mod in params
                        NalNl2Imports.RealEarInsertionGain_NL2(a19GaindB, audiogramLeft, audiogramRight, inputLevel, limitingType, bwcLength, referenceOrientation, referencePosition, audiogramOtherEar, hearingAidCount);
                        break;
                    case FittingCurveType.REAG: // REAG
                        NalNl2Imports.RealEarAidedGain_NL2(a19GaindB, audiogramLeft, audiogramRight, inputLevel, limitingType, bwcLength, referenceOrientation, referencePosition, audiogramOtherEar, hearingAidCount);
                        break;
                    case FittingCurveType.REARSpl:  // REAG + inputLevel
                        NalNl2Imports.RealEarAidedGain_NL2(a19GaindB, audiogramLeft, audiogramRight, inputLevel, limitingType, bwcLength, referenceOrientation, referencePosition, audiogramOtherEar, hearingAidCount);
                        // REARSpl is the aided gain shifted by the input level; for example, a
                        // gain of 20 dB at an input of 65 gives a point at 85.
                        outputAdjustment = inputLevel;
                        break;
                    case FittingCurveType.SpeechOgramMinMax: // Speech-o-gram
                    case FittingCurveType.LtasSpl: // Speech
                    case FittingCurveType.PeakSpl: // Speech peaks
                        upperGainLimit = new Double[19];
                        lowerGainLimit = new Double[19];
                        NalNl2Imports.Speech_o_Gram_NL2(a19GaindB, upperGainLimit, lowerGainLimit, new Double[19],
                                                        audiogramLeft, audiogramRight, inputLevel, limitingType, 
                                                        bwcLength, referencePosition, referenceOrientation, 
                                                        audiogramOtherEar, hearingAidCount);
                        if (fittingCurveType == FittingCurveType.PeakSpl)
                        {
                            // Speech peaks reuse the speech-o-gram result with 10 added to the
                            // value and to both limits.
                            outputAdjustment = 10;
                        }
                        break;
                    case FittingCurveType.AcInSpl: // Speech in Ampliphied speech
                        // Only the fourth output is kept for AcInSpl. CalculateTarget never routes it
                        // here, though.
                        NalNl2Imports.Speech_o_Gram_NL2(new Double[19], new Double[19], new Double[19], a19GaindB, audiogramLeft,
                                                        audiogramRight, inputLevel, limitingType, bwcLength, referencePosition,
                                                        referenceOrientation, audiogramOtherEar, hearingAidCount);
                        break;
                    case FittingCurveType.CouplerGain:
                        NalNl2Imports.TccCouplerGain_NL2(a19GaindB, audiogramLeft, audiogramRight, inputLevel, limitingType, bwcLength,
                                                         referenceOrientation, referencePosition, ConvertNALTargetType(), hearingAidType,
                                                         audiogramOtherEar, hearingAidCount, tubingSize, ventoutSize, 0, new int[19]);
                        break;
                    case FittingCurveType.MPO:
                        // MPO uses neither the input level nor the ear-acoustics arguments; only
                        // the audiograms, channel count and limiting type are passed.
                        NalNl2Imports.getMPO_NL2(a19GaindB, 1, audiogramLeft, audiogramRight, bwcLength, limitingType);
                        break;
                    case FittingCurveType.None:
                    case FittingCurveType.PredictedRecd:
                    case FittingCurveType.PredictedReug:
                    case FittingCurveType.UclInSpl:
                        // These types leave the gain array at zeros, so the loop below returns 19
                        // zero points; CalculateTarget routes none of them here.
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("fittingCurveType");
                }
            }

            // Builds the result, skipping 999 entries and adding the same offset to the value and
            // to the limits. Min and Max are set only when both limits at that index are valid.
            for (var i = 0; i < 19; i++)
            {
                if (a19GaindB[i] != 999d)
                {
                    var point = new FittingPoint(IndexToFrequency19(i), a19GaindB[i] + outputAdjustment);
                    if (upperGainLimit != null && lowerGainLimit != null && 
                        upperGainLimit[i] != 999d &&
                        lowerGainLimit[i] != 999d)
                    {
                        point.Max = upperGainLimit[i] + outputAdjustment;
                        point.Min = lowerGainLimit[i] + outputAdjustment;
                    }
                    target.Add(point);
                }
            }

            return target;
        }

        #endregion

        /// <summary>
        /// Maps the language setting to the import's tonal flag; any value other than NonTonal or
        /// Tonal throws.
        /// </summary>
        private Int32 ConvertToLanguage(FittingLanguage languageType)
        {
            switch (languageType)
            {
                case FittingLanguage.NonTonal:
                    return 0;
                case FittingLanguage.Tonal:
                    return 1;
                default:
                    throw new ArgumentException("Cannot be undefined: " + languageType.ToString());
            }
        }

        /// <summary>
        /// Reads the 9-point individual REDD from the import state, paired with the 9 audiogram
        /// frequencies.
        /// </summary>
        private IList<GainPoint> GetRedd9()
        {
            var redd = new List<GainPoint>();

            Double[] aRedd = new Double[9];
            NalNl2Imports.GetREDDindiv9(aRedd, 0);
            for (int i = 0; i < 9; i++)
            {
                redd.Add(new GainPoint(IndexToFrequency9(i), aRedd[i]));
            }

            return redd;
        }

        /// <summary>
        /// Reads the 19-point individual REDD in the same way; no 999 filtering is applied, so
        /// every index produces a point.
        /// </summary>
        private IList<GainPoint> GetRedd19()
        {
            var redd = new List<GainPoint>();

            Double[] aRedd = new Double[19];
            NalNl2Imports.GetREDDindiv(aRedd, 0);
            for (int i = 0; i < aRedd.Length; i++)
            {
                redd.Add(new GainPoint(IndexToFrequency19(i), aRedd[i]));
            }

            return redd;
        }


        /// <summary>
        /// Shifts air-conduction thresholds in place according to the transducer they were measured
        /// with. Headphone transducers leave them unchanged, and any transducer not listed throws.
        /// Shifted values are clamped to -10..130, and 999 entries are left untouched.
        /// </summary>
        private void AdjustAudiogram(Earside earside, Double[] audiogramLeft, Double[] acOtherEar)
        {
            var dateOfBirth = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
            switch (FittingTransducer)
            {
                case FittingTransducer.InsertTip:
                case FittingTransducer.InsertEarMold:
                {
                    var recdOfUser = new Double[9];
                    var recdOfAdult = new Double[9];
                    var redd = new Double[9];
                    var aReurOfUser = new Double[9];
                    // Insert phones: the user's transducer RECD is compared with a second RECD
                    // computed with a fixed constant in the birth-date argument and tubing 2 and
                    // vent 1 in place of the aid's settings.
                    HearingAidSettings hearingAidSettings = GetHearingAidSettings(earside);
                    Int32 hetypenum = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
                    Int32 tubesize = ConvertTubingEnum(hearingAidSettings.Tubing);
                    Int32 ventsize = ConvertVentoutEnum(hearingAidSettings.VentSize);
                    Int32 depth = ConvertDepthEnum(hearingAidSettings.FittingDepth);
                    Int32 earpieceType = ConvertRecdEarpiece(FittingSettings.FittingOutputSettings.RecdType);
                    Int32 couplers = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
                    NalNl2Imports.GetRECDt_indiv9_NL2(recdOfUser, 0, dateOfBirth, hetypenum, tubesize, ventsize, earpieceType, couplers, depth);
                    NalNl2Imports.GetRECDt_indiv9_NL2(recdOfAdult, 0, 99990101, hetypenum, 2, 1, earpieceType, couplers, depth);
                    NalNl2Imports.GetREDDindiv9(redd, 0);

                    for (var k = 0; k < 9; k++)
                    {
                        // Adding REDD here and subtracting it again below leaves a net shift of
                        // recdOfUser minus recdOfAdult. For example, with 12 and 8, a threshold of
                        // 50 becomes 54.
                        aReurOfUser[k] = redd[k] + recdOfUser[k] - recdOfAdult[k];
                    }

                    // The insert case iterates over audiogramLeft.Length, so acOtherEar must be at
                    // least as long as the 9-point arrays.
                    for (var i = 0; i < audiogramLeft.Length; i++)
                    {
                        if (audiogramLeft[i] != 999d)
                        {
                            audiogramLeft[i] = Math.Max(-10.0, Math.Min(130.0, audiogramLeft[i] + aReurOfUser[i] - redd[i]));
                        }

                        if (acOtherEar[i] != 999d)
                        {
                            acOtherEar[i] = Math.Max(-10.0, Math.Min(130.0, acOtherEar[i] + aReurOfUser[i] - redd[i]));
                        }
                    }

                    break;
                }
                case FittingTransducer.Loudspeaker0:
                case FittingTransducer.Loudspeaker45:
                case FittingTransducer.Loudspeaker90:
                {
                    // Loudspeaker case: the shift is the client's REUR minus an REUR computed with
                    // a fixed constant in the birth-date argument, both for the configured
                    // orientation and position.
                    var redd1 = new Double[9];
                    var redd0 = new Double[9];
                    var hearingAidPosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
                    var referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
                    NalNl2Imports.GetREURindiv9(redd0, 0, 19700101, referenceOrientation, hearingAidPosition);
                    NalNl2Imports.GetREURindiv9(redd1, 1, dateOfBirth, referenceOrientation, hearingAidPosition);
                    
                    for (var i = 0; i < 9; i++)
                    {
                        if (audiogramLeft[i] != 999d)
                        {
                            // For example, REUR values of 3 for the client and 1 for the fixed
                            // reference raise a 40 dB threshold to 42.
                            audiogramLeft[i] = Math.Max(-10.0, Math.Min(130.0, audiogramLeft[i] + redd1[i] - redd0[i]));
                        }

                        if (acOtherEar[i] != 999d)
                        {
                            acOtherEar[i] = Math.Max(-10.0, Math.Min(130.0, acOtherEar[i] + redd1[i] - redd0[i]));
                        }
                    }

                    break;
                }
                case FittingTransducer.Undefined:
                case FittingTransducer.Tdh:
                case FittingTransducer.AD629:
                case FittingTransducer.Sennheiser_HDA200:
                case FittingTransducer.Circumaural:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps curve types to the library target type used for the compression threshold call.
        /// Aided and speech curves share REAG, and coupler gain and MPO share the coupler type; any
        /// other type, including AcInSpl, throws.
        /// </summary>
        private NalNl2Imports.TARGET_TYPE ConvertToTargetType(FittingCurveType fittingCurveType)
        {
            switch (fittingCurveType)
            {
                case FittingCurveType.REIG:
                    return NalNl2Imports.TARGET_TYPE.REIG;
                case FittingCurveType.REAG:
                case FittingCurveType.REARSpl:
                case FittingCurveType.SpeechOgramMinMax:
                case FittingCurveType.LtasSpl:
                case FittingCurveType.PeakSpl:
                    return NalNl2Imports.TARGET_TYPE.REAG;
                case FittingCurveType.CouplerGain:
                case FittingCurveType.MPO:
                    return NalNl2Imports.TARGET_TYPE.TWOCCGAIN;
                default:
                    throw new ArgumentOutOfRangeException("fittingCurveType");
            }
        }

        /// <summary>
        /// Head surface maps to 1 and the undisturbed field to 0; any other value throws, which
        /// aborts the calculation.
        /// </summary>
        private Int32 ConvertReferencePosition(NalReferencePosition referencePosition)
        {
            switch (referencePosition)
            {
                case NalReferencePosition.HeadSurface:
                    return 1;
                case NalReferencePosition.UnditurbedField:
                    return 0;
                default:
                    throw new ArgumentOutOfRangeException("referencePosition");
            }
        }

        /// <summary>
        /// Only 0 and 45 degrees are mapped; any other orientation throws.
        /// </summary>
        private Int32 ConvertReferenceOrientation(NalReferenceOrientation referenceOrientation)
        {
            switch (referenceOrientation)
            {
                case NalReferenceOrientation.Degree0:
                    return 0;
                case NalReferenceOrientation.Degree45:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException("referenceOrientation");
            }
        }

        /// <summary>
        /// Packs a date as a yyyymmdd integer; for example, 7 March 1985 gives 1985*10000 + 3*100 +
        /// 7 = 19850307.
        /// </summary>
        private Int32 ConvertDateOfBirth(DateTime dateOfBirth)
        {
            return dateOfBirth.Year * 10000 + dateOfBirth.Month * 100 + dateOfBirth.Day;
        }

        /// <summary>
        /// HA1 tip and mold map to the HA1 code; both HA2 types and any unlisted RECD type map to
        /// HA2.
        /// </summary>
        private Int32 ConvertCouplerType(RecdType type)
        {
            switch (type)
            {
                case RecdType.HA1_Tip:
                case RecdType.HA1_Mold:
                    return NAL2_COUPLER_HA1;
                case RecdType.HA2_Mold:
                case RecdType.HA2_Tip:
                default:
                    return NAL2_COUPLER_HA2;
            }
        }

        /// <summary>
        /// Static, unlike the other converters; only mold types give the mold code.
        /// </summary>
        private static Int32 ConvertRecdEarpiece(RecdType type)
        {
            switch (type)
            {
                case RecdType.HA1_Tip:
                case RecdType.HA2_Tip:
                    return NAL2_EARPIECE_TIP;
                case RecdType.HA1_Mold:
                case RecdType.HA2_Mold:
                    return NAL2_EARPIECE_MOLD;
                default:
                    return NAL2_EARPIECE_TIP;
            }
        }

        /// <summary>
        /// ITE and CIC share code 0, and any unlisted aid type also maps to 0.
        /// </summary>
        private Int32 ConvertAidTypeEnum(HiType type)
        {
            switch (type)
            {
                case HiType.ITE:
                    return 0;
                case HiType.CIC:
                    return 0;
                case HiType.ITC:
                    return 1;
                case HiType.RIC:
                    return 2;
                case HiType.BTE:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unlisted depths fall back to the shallow code 0.
        /// </summary>
        private Int32 ConvertDepthEnum(HiDepth depth)
        {
            switch (depth)
            {
                case HiDepth.Shallow:
                    return 0;
                case HiDepth.Standard:
                    return 1;
                case HiDepth.Deep:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only Undefined is distinguished, as code 5; every defined tubing value maps to 0.
        /// </summary>
        private Int32 ConvertTubingEnum(HiTubing tubing)
        {
            switch (tubing)
            {
                case HiTubing.Undefined:
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Vent sizes 1 to 5 mm map to 0 to 4; Occluded and any unlisted value share code 0 with 1
        /// mm.
        /// </summary>
        private Int32 ConvertVentoutEnum(HiVentTypes ventout)
        {
            switch (ventout)
            {
                case HiVentTypes.Mm1:
                    return 0;
                case HiVentTypes.Mm2:
                    return 1;
                case HiVentTypes.Mm3:
                    return 2;
                case HiVentTypes.Mm4:
                    return 3;
                case HiVentTypes.Mm5:
                    return 4;
                case HiVentTypes.Occluded:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads the coupler target type from the NAL settings; only REIR selects the insertion
        /// code, and every other value selects the aided code.
        /// </summary>
        private Int32 ConvertNALTargetType()
        {
            Int32 iResult;
            switch (FittingSettings.FittingNalSettings.CouplerTargetType)
            {
                case NalCouplerTargetType.REIR:
                    iResult = NAL2_TARGET_TYPE_REIR;
                    break;
                default:
                    iResult = NAL2_TARGET_TYPE_REAR;
                    break;
            }
            return iResult;
        }

        /// <summary>
        /// Unlisted limiting values fall back to Off, code 0.
        /// </summary>
        private Int32 ConvertLimit(NalLimiting limit)
        {
            switch (limit)
            {
                case NalLimiting.Off:
                    return 0;
                case NalLimiting.WideBand:
                    return 1;
                case NalLimiting.MultiChannel:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Binaural gives 1 and anything else gives 0; this is the value passed as the aid-count
        /// argument to the target calls.
        /// </summary>
        private Int32 ConvertHearingAidNumber(Boolean isBinaural)
        {
            var num_ha = 0;
            if (isBinaural)
            {
                num_ha = 1;
            }
            return num_ha;
        }

        /// <summary>
        /// Unlisted genders fall back to the male code 0.
        /// </summary>
        private Int32 ConvertGender(Gender gender)
        {
            switch (gender)
            {
                case Gender.Male:
                    return 0;
                case Gender.Female:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Ages from 15 to 18 years and Adult map to 0; every other age maps to 1.
        /// </summary>
        private Int32 ConvertClientAgeToType(FittingAge age)
        {
            switch (age)
            {
                case FittingAge.Years18:
                case FittingAge.Years17:
                case FittingAge.Years16:
                case FittingAge.Years15:
                case FittingAge.Adult:
                    return 0;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Unlisted experience values fall back to the experienced code 0.
        /// </summary>
        private Int32 ConvertHearingAidExperience(HearingAidExperience hearingAidExperience)
        {
            switch (hearingAidExperience)
            {
                case HearingAidExperience.Experienced:
                    return 0;
                case HearingAidExperience.NewUser:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Fast, slow and dual map to 0, 1 and 2; unlisted values fall back to fast.
        /// </summary>
        private Int32 ConvertCompressionSpeed(HiCompressionSpeed compressionSpeed)
        {
            switch (compressionSpeed)
            {
                case HiCompressionSpeed.Fast:
                    return 0;
                case HiCompressionSpeed.Slow:
                    return 1;
                case HiCompressionSpeed.Dual:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Check Audiogram availablity, set values to audiogram left, audiogram right and audiogram other ear, return true on success
        /// </summary>
        private Boolean InitializeArrays(Earside earside, Double[] audiogramLeft, Double[] audiogramRight, Double[] acOtherEar)
        {
            // All three arrays are reset to 999 first, over audiogramLeft's length, so any
            // frequency not filled below stays marked as absent.
            for (var i = 0; i < audiogramLeft.Length; i++)
            {
                audiogramLeft[i] = audiogramRight[i] = acOtherEar[i] = 999d;
            }

            if (m_dataSet == null)
            {
                return false;
            }

            // Required thresholds are ensured for this ear's common audiogram; a null result means
            // no usable audiogram, and GetTarget then returns null.
            var ac = EnsureRequiredThresholds(GetCommonAudiogram(earside), c_RequiredFrequencies, true);

            if (ac == null)
            {
                return false;
            }

            if (ac != null)
            {
                foreach (var point in ac)
                {
                    // Only points whose status allows fitting and whose frequency maps to one of
                    // the 9 indices are copied; others keep 999.
                    if(point.Status.CanUseForFitting())
                    {
                        var freqIndex9 = FrequencyToIndex9(point.Frequency);
                        if (freqIndex9 != -1)
                        {
                            audiogramLeft[freqIndex9] = point.Level;
                        }
                    }
                }
            }

            if (acOtherEar != null)
            {
                // The other ear is looked up with the same transducer as this ear's curve. If it
                // is missing, its array stays all 999 and the method still succeeds.
                var acOther = EnsureRequiredThresholds(GetCommonAudiogram(earside.Opposite(), ac.TransducerData?.Transducer), c_RequiredFrequencies, true);

                if (acOther != null)
                {
                    foreach (var point in acOther)
                    {
                        if (point.Status.CanUseForFitting())
                        {
                            var freqIndex9 = FrequencyToIndex9(point.Frequency);
                            if (freqIndex9 != -1)
                            {
                                acOtherEar[freqIndex9] = point.Level;
                            }
                        }
                    }
                }
            }

            // Use bone
            if (FittingSettings.FittingOutputSettings.UseBone)
            {
                // Bone conduction comes from the first threshold curve for this ear whose
                // transducer type is Bone.
                Func<AudiometryCurveData, Boolean> searchPredicate = n =>
                    n.TransducerData?.Transducer?.Type == TransducerType.Bone && n.Earside == earside && n.ThresholdType == ThresholdType.Threshold;

                AudiometryCurveData aBt = m_dataSet.FirstOrDefault(searchPredicate);
                IEnumerable<AudiometryDataPoint> p500 = aBt?.Where(p => p.Status.CanUseForFitting());

                // Bone values are used only when the usable points include both 500 and 2000 Hz;
                // otherwise audiogramRight stays all 999.
                if (p500 != null && p500.Any(n => n.Frequency == 500) && p500.Any(n => n.Frequency == 2000))
                {
                    foreach (var point in p500)
                    {
                        if (point.Status.CanUseForFitting())
                        {
                            var freqIndex9 = FrequencyToIndex9(point.Frequency);
                            if (freqIndex9 != -1)
                            {
                                audiogramRight[freqIndex9] = point.Level;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Converts a curve to SPL with the 19-point individual REDD read from the import state.
        /// </summary>
        private IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData)
        {
            return MakeSplAudiogram(curveData, GetRedd19());
        }

        /// <summary>
        /// AC in SPL comes from this ear's common audiogram as stored, without the transducer
        /// adjustment GetTarget applies.
        /// </summary>
        private IList<FittingPoint> ACAudiogramInSpl(Earside earside)
        {
            return MakeSplAudiogram(GetCommonAudiogram(earside));
        }

        private IList<FittingPoint> UclAudiogramInSpl(Earside earside)
        {
            // Picks the first UCL curve for the ear; with no data set or no match, a null curve is
            // passed on to the conversion.
            AudiometryCurveData curveData = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.UCL);
            return MakeSplAudiogram(curveData);
        }

        /// <summary>
        /// Routes each curve type either to the library sequence or to SPL conversions of measured
        /// data. None returns null, and unknown types throw.
        /// </summary>
        public override TargetData CalculateTarget(Earside earside, FittingCurveType fittingCurveType, Int32 inputLevel)
        {
            switch (fittingCurveType)
            {
                case FittingCurveType.REIG:
                case FittingCurveType.REAG:
                case FittingCurveType.SpeechOgramMinMax:
                case FittingCurveType.REARSpl:
                case FittingCurveType.LtasSpl:
                case FittingCurveType.PeakSpl:
                    // When GetTarget returns null, this still returns a TargetData whose Target is
                    // null, unlike the predicted curves, which return null themselves.
                    var targetData = new TargetData()
                    {
                        Target = GetTarget(earside, inputLevel, fittingCurveType)
                    };
                    return targetData;
                case FittingCurveType.PredictedRecd:
                    // Predicted RECD always uses the child prediction, that is, the client's own
                    // birth date.
                    return GetPredictedRecd(earside);
                case FittingCurveType.PredictedReug:
                    return GetPredictedReur();
                case FittingCurveType.AcInSpl:
                    // AcInSpl comes from the measured audiogram converted to SPL, not from the
                    // speech-o-gram branch in GetTarget.
                    return new TargetData() { Target = ACAudiogramInSpl(earside) };
                case FittingCurveType.UclInSpl:
                    return new TargetData() { Target = UclAudiogramInSpl(earside) };
                case FittingCurveType.CouplerGain:
                    return new TargetData() { Target = GetTarget(earside, inputLevel, fittingCurveType) };
                case FittingCurveType.MPO:
                    // MPO - no inputlevel
                    return new TargetData() { Target = GetTarget(earside, inputLevel, fittingCurveType) };
                case FittingCurveType.Redd:
                    // REDD - no inputlevel
                    return new TargetData() { Target = GetRedd19()?.Select(p => (FittingPoint)p).ToList() };
                case FittingCurveType.None:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException("fittingCurveType");
            }
        }

        /// <summary>
        /// Notifies listeners about changed curves only when the base allows it; otherwise it
        /// returns without notifying. A null list is replaced by the full c_allTargets set.
        /// </summary>
        protected override void UpdateTargets(IList<FittingCurveType> changedCurves = null)
        {
            if (!CanInvokeTargetsUpdated)
            {
                return;
            }

            if (changedCurves == null)
            {
                changedCurves = c_allTargets;
            }

            InvokeTargetsUpdated(changedCurves);
        }
    }
}
