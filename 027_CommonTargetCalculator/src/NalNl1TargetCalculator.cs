/*
 * Builds NAL-NL1 fitting targets for one ear by turning the client's audiogram, hearing-aid
 * settings and NAL reference settings into integer codes and arrays for the NalNl1Imports
 * functions. CalculateTarget is the single entry point. It sends gain, speech and output curves
 * through GetTarget, which holds a lock while it loads crossovers, compression thresholds and
 * per-ear RECD/REUR and then asks for the chosen curve. Predicted RECD/REUG, REDD and SPL
 * audiograms come from separate helpers. The value 999 marks empty slots in both directions:
 * unfilled thresholds are sent as 999, and returned points equal to 999 are dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SuiteTools;

namespace Common.TargetCalculator
{
  internal class NalNl1TargetCalculator : BaseNalTargetCalculator
  {
    #region Constants

    private const int PREDICTED_DATA = 0;
    private const int CLIENT_DATA = 1;

    /// <summary>
    /// Despite their names, these two values are what ConvertReferencePosition returns for the
    /// reference position.
    /// </summary>
    private const int NAL1_TARGET_TYPE_REIR = 0;
    private const int NAL1_TARGET_TYPE_REAR = 1;

    /// <summary>
    /// Coupler codes returned by ConvertCouplerType: HA1 for either HA1 earpiece and HA2 for
    /// everything else.
    /// </summary>
    private const int NAL1_COUPLER_HA1 = 1;
    private const int NAL1_COUPLER_HA2 = 2;

    #endregion

    #region Static fields

    /// <summary>
    /// Curves reported as changed when UpdateTargets gets no list. It holds the same curves as the
    /// constructor's list, in a different order.
    /// </summary>
    private static readonly FittingCurveType[] c_allTargets =
    {
      FittingCurveType.REIG,
      FittingCurveType.REAG,
      FittingCurveType.LtasSpl,
      FittingCurveType.PeakSpl,
      FittingCurveType.SpeechOgramMinMax,
      FittingCurveType.REARSpl,
      FittingCurveType.PredictedRecd,
      FittingCurveType.PredictedReug,
      FittingCurveType.AcInSpl,
      FittingCurveType.UclInSpl,
      FittingCurveType.CouplerGain,
      FittingCurveType.MPO,
      FittingCurveType.Redd
    };

    #endregion

    #region Public methods and operators

    /// <summary>
    /// Registers every curve type that CalculateTarget can compute, apart from None.
    /// </summary>
    public NalNl1TargetCalculator()
      : base(
        new List<FittingCurveType>
        {
          FittingCurveType.REIG,
          FittingCurveType.REAG,
          FittingCurveType.LtasSpl,
          FittingCurveType.REARSpl,
          FittingCurveType.PeakSpl,
          FittingCurveType.SpeechOgramMinMax,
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

    #endregion

    #region Properties

    public override FittingPrescriptionType FittingType
    {
      get { return FittingPrescriptionType.NalNl1; }
    }

    /// <summary>
    /// Reads the product version of the NAL library file in the install folder. It gives null when
    /// no configuration resolves or when any exception is thrown.
    /// </summary>
    public override string Version
    {
      get
      {
        try
        {
          IConfiguration cfg = SuiteProps.Resolve<IConfiguration>();
          if (cfg != null)
          {
            return
              FileVersionInfo.GetVersionInfo(Path.Combine(cfg.InstallPath, "NALNL1v150.dll"))?.ProductVersion;
          }
        }
        catch
        {
          // ignored
        }
        return null;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns null without FittingSettings. Otherwise it converts the birth date and reference
    /// settings and zips the 19 returned gains with the 19-point frequency list.
    /// </summary>
    protected override IList<GainPoint> CalcPredictedReur(PredictionType predictionType = PredictionType.Client)
    {
      if (FittingSettings == null)
      {
        return null;
      }
      // For the child prediction the age is fixed at one month instead of the client's real
      // date of birth.
      int dateOfBirth = ConvertDateOfBirth(
        predictionType == PredictionType.Child ? FittingAge.Month1.ToDateOfBirth() : FittingSettings.FittingClientSettings.DateOfBirth);
      int orientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
      int position = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);

      var gains = new double[19];
      NalNl1Imports.GetREURindiv(gains, 0, dateOfBirth, orientation, position);
      return c_frequencies19.Zip(gains, (f, g) => new GainPoint(f, g)).ToList();
    }

    /// <summary>
    /// The tubing code uses HiTubing.None whenever the aid type has no tube, so a tube setting left
    /// over from another aid type is ignored.
    /// </summary>
    protected override IList<GainPoint> CalcPredictedRecd(Earside earside, PredictionType predictionType = PredictionType.Client)
    {
      if (FittingSettings == null)
      {
        return null;
      }
      HearingAidSettings settings = GetHearingAidSettings(earside);

      int dateOfBirth = ConvertDateOfBirth(
        predictionType == PredictionType.Child ? FittingAge.Month1.ToDateOfBirth() : FittingSettings.FittingClientSettings.DateOfBirth);
      int aidtype = ConvertAidTypeEnum(settings.HearingAidType);
      int tubing = ConvertTubingEnum(settings.HearingAidType.HaveTube() ? settings.Tubing : HiTubing.None);
      int ventOut = ConvertVentoutEnum(settings.VentSize);
      var gains = new double[19];
      NalNl1Imports.GetRECDindiv(gains, 0, dateOfBirth, aidtype, tubing, ventOut);
      return c_frequencies19.Zip(gains, (f, g) => new GainPoint(f, g)).ToList();
    }

    /// <summary>
    /// Drops points equal to 999 and gives null rather than an empty target when no point is left.
    /// </summary>
    private TargetData GetPredictedRecd(Earside earside)
    {
      var recdFittingGains = CalcPredictedRecd(earside);
      if (recdFittingGains == null)
      {
        return null;
      }
      var recd = new List<FittingPoint>();
      for (int i = 0; i < recdFittingGains.Count; i++)
      {
        if (recdFittingGains[i].Gain != 999d)
        {
          recd.Add(new FittingPoint(recdFittingGains[i]));
        }
      }
      if (!recd.Any())
      {
        return null;
      }
      return new TargetData { Target = recd };
    }

    /// <summary>
    /// Built from the REUR prediction, filtered like the RECD. Its parameters always claim a
    /// calculated HA2 coupler, with the earpiece taken from the configured RECD type.
    /// </summary>
    private TargetData GetPredictedReug()
    {
      var target = new List<FittingPoint>();
      var reurFittingGains = CalcPredictedReur();
      if (reurFittingGains == null)
      {
        return null;
      }
      for (int i = 0; i < reurFittingGains.Count; i++)
      {
        if (reurFittingGains[i].Gain != 999d)
        {
          target.Add(new FittingPoint(reurFittingGains[i]));
        }
      }
      if (!target.Any())
      {
        return null;
      }
      return new TargetData { Target = target, Params = new RecdParams { IsCalculated = true, CouplerType = CouplerType.HA2, EarpieceType = FittingSettings.FittingOutputSettings.RecdType.ToEarpieceType() } };
    }

    /// <summary>
    /// Returns null when there is no audiogram data or InitializeArrays fails. Otherwise it returns
    /// only the 19-point values not equal to 999, each shifted by outputLevelOffset.
    /// </summary>
    private IList<FittingPoint> GetTarget(Earside earside, int inputLevel, FittingCurveType fittingCurveType)
    {
      if (m_dataSet == null)
      {
        return null;
      }
      var target = new List<FittingPoint>();

      HearingAidSettings hearingAidSettings = GetHearingAidSettings(earside);

      var gain = new double[c_frequencies19.Length];
      double[] predictedSoftSpeech = null;
      double[] predictedLoudSpeech = null;
      var ac = new int[c_frequencies9.Length];
      var bc = new int[c_frequencies9.Length];
      var aCother = new int[c_frequencies9.Length];

      int orientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
      int position = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
      int limit = ConvertLimit(FittingSettings.FittingNalSettings.Limiting);
      // A null IsBinaural counts as monaural.
      int hearingAidNumber = ConvertHearingAidNumber(hearingAidSettings.IsBinaural != null && (bool) hearingAidSettings.IsBinaural);
      var wbsct = new double[19];
      // Every one of the 19 channels is selected for the compression-threshold call.
      bool[] selChanns = new bool[19];
      int aidtype = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
      // Stays 0 for gain curves. REARSpl sets it to the input level and PeakSpl to 10, turning
      // values into output levels.
      double outputLevelOffset = 0;
      for (int i = 0; i < selChanns.Length; i++)
      {
        selChanns[i] = true;
      }

      if (!InitializeArrays(earside, ac, bc, aCother))
      {
        return null;
      }

      // The set-up calls below load crossovers, thresholds, RECD and REUR before the curve call
      // that reads them. The lock stops two calls on this instance from interleaving those steps.
      lock (this)
      {
        // The crossovers follow the aid's own channel count, up to 18 channels.
        double[] xOver = CalcXOverFrequencies(earside, Math.Min(18, hearingAidSettings.NumberOfChannels)).ToArray();
        int xoversize = xOver.Length;
        NalNl1Imports.setBWC(xoversize, xOver);

        for (int i = 0; i < 19; ++i)
        {
          // Every band is seeded with the same wideband compression threshold before the library
          // call.
          wbsct[i] = FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold;
        }
        // ConvertToTargetType throws for types it does not map. Every curve type that
        // CalculateTarget routes here has a mapping.
        NalNl1Imports.CompressionThreshold(wbsct, 0, (int)ConvertToTargetType(fittingCurveType),
          FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold,
          aidtype, orientation, position, selChanns);

        // Both ears' RECD and REUR are computed if either ear is missing, and then only this ear's
        // entry is passed on.
        if (m_internalRecd[0] == null || m_internalRecd[1] == null)
        {
          CalcRecd();
        }
        if (m_internalReur[0] == null || m_internalReur[1] == null)
        {
          CalcReur();
        }
        NalNl1Imports.SetRECDindiv(m_internalRecd[earside.Index()]);
        NalNl1Imports.SetREURindiv(m_internalReur[earside.Index()], 1,
          ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth),
          orientation, position);

        switch (fittingCurveType)
        {
          case FittingCurveType.REIG:
            {
              NalNl1Imports.RealEarInsertionGain(gain, ac, bc, inputLevel, limit, xoversize, orientation, position, aCother, hearingAidNumber);
              break;
            }
          case FittingCurveType.REAG:
            {
              NalNl1Imports.RealEarAidedGain(gain, ac, bc, inputLevel, orientation, position, limit,
                xoversize, aCother, hearingAidNumber, false, 1);
              break;
            }
          case FittingCurveType.REARSpl:
            {
              NalNl1Imports.RealEarAidedGain(gain, ac, bc, inputLevel, orientation, position, limit, xoversize,
                aCother, hearingAidNumber, false, 1);
              // Example: aided gain 20 dB at 65 dB input becomes 85 dB SPL.
              outputLevelOffset = inputLevel;
              break;
            }
          case FittingCurveType.SpeechOgramMinMax:
          case FittingCurveType.PeakSpl:
          case FittingCurveType.LtasSpl:
            {
              predictedLoudSpeech = new double[c_frequencies19.Length];
              predictedSoftSpeech = new double[c_frequencies19.Length];
              // For these curves the first output array becomes the point value, and the loud and
              // soft arrays later set Max and Min.
              NalNl1Imports.Speech_o_Gram(gain, predictedLoudSpeech, predictedSoftSpeech, new double[19], ac, bc, inputLevel,
                orientation, position, aCother, hearingAidNumber);
              if (fittingCurveType == FittingCurveType.PeakSpl)
              {
                // Peak SPL is the same result lifted by 10 dB. For example, an LTAS value of 70
                // becomes 80.
                outputLevelOffset = 10;
              }
            }
            break;
          case FittingCurveType.AcInSpl:
            {
              // Here only the fourth output array is kept as gain, and the other outputs go to
              // throwaway arrays.
              NalNl1Imports.Speech_o_Gram(new double[19], new double[19], new double[19],
                gain, ac, bc, inputLevel, orientation, position, aCother, hearingAidNumber);
              break;
            }
          case FittingCurveType.CouplerGain:
            {
              int tubing = ConvertTubingEnum(hearingAidSettings.Tubing);
              int ventOut = ConvertVentoutEnum(hearingAidSettings.VentSize); ;
              var channelFreqSpaced = new int[19];
              // The coupler argument is 0 when no REUG is stored. Otherwise it is the HA1 or HA2
              // code from the RECD type.
              NalNl1Imports.TccCouplerGain(gain, ac, bc, inputLevel, orientation, position, limit, xoversize, ConvertNALTargetType(),
                aidtype, aCother, hearingAidNumber, false, 0, tubing, ventOut,
                m_reug == null ? 0 : ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType),
                channelFreqSpaced);
              break;
            }
          case FittingCurveType.MPO:
            {
              NalNl1Imports.getMPO(gain, 1, ac, bc, xoversize, limit);
              break;
            }
          // These types leave gain all zeros, so they would yield 19 zero points with no offset.
          case FittingCurveType.None:
          case FittingCurveType.PredictedRecd:
          case FittingCurveType.PredictedReug:
          case FittingCurveType.UclInSpl:
            break;
          default:
            throw new ArgumentOutOfRangeException("fittingCurveType");
        }
      }

      for (int i = 0; i < 19; i++)
      {
        // Frequencies where the library returned 999 are left out of the target, so the list can
        // have fewer than 19 points.
        if (gain[i] != 999d)
        {
          var point = new FittingPoint(IndexToFrequency19(i), gain[i] + outputLevelOffset);
          // Min and Max are set only when both speech arrays exist and both hold a real value at
          // this frequency.
          if (predictedSoftSpeech != null && predictedLoudSpeech != null &&
            predictedSoftSpeech[i] != 999d && predictedLoudSpeech[i] != 999d)
          {
            // Max takes the loud-speech value and Min the soft-speech value, and both are shifted
            // by the same offset as the gain.
            point.Max = predictedLoudSpeech[i] + outputLevelOffset;
            point.Min = predictedSoftSpeech[i] + outputLevelOffset;
          }
          target.Add(point);
        }
      }
      return target;
    }

    /// <summary>
    /// Asks for the 9-point REDD and keeps every value, including any 999.
    /// </summary>
    private IList<GainPoint> GetRedd9()
    {
      var redd = new List<GainPoint>();
      var gain = new double[c_frequencies9.Length];
      NalNl1Imports.GetREDDindiv9(gain, 0);
      for (int i = 0; i < gain.Length; i++)
      {
        redd.Add(new GainPoint(IndexToFrequency9(i), gain[i]));
      }
      return redd;
    }

    /// <summary>
    /// Same as GetRedd9 but on the 19-point grid. MakeSplAudiogram and the Redd curve use this one.
    /// </summary>
    private IList<GainPoint> GetRedd19()
    {
      var redd = new List<GainPoint>();
      var gain = new double[c_frequencies19.Length];
      NalNl1Imports.GetREDDindiv(gain, 0);
      for (int i = 0; i < gain.Length; i++)
      {
        redd.Add(new GainPoint(IndexToFrequency19(i), gain[i]));
      }
      return redd;
    }

    private IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData)
    {
      return MakeSplAudiogram(curveData, GetRedd19());
    }

    private IList<FittingPoint> ACAudiogramInSpl(Earside earside)
    {
      return MakeSplAudiogram(GetCommonAudiogram(earside));
    }

    /// <summary>
    /// When there is no UCL curve for this ear, the null curve data is passed straight to the
    /// converter.
    /// </summary>
    private IList<FittingPoint> UclAudiogramInSpl(Earside earside)
    {
      AudiometryCurveData curveData = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.UCL);
      return MakeSplAudiogram(curveData);
    }


    /// <summary>
    /// Fills the 9-point air (ac), bone (bc) and other-ear (aCother) arrays, with every slot
    /// starting at 999. It returns false when there is no data set or no usable audiogram for the
    /// ear.
    /// </summary>
    private bool InitializeArrays(Earside earside, int[] ac, int[] bc, int[] aCother)
    {
      for (int i = 0; i < ac.Length; i++)
      {
        ac[i] = 999;
        bc[i] = 999;
        if (aCother != null)
        {
          aCother[i] = 999;
        }
      }

      if (m_dataSet == null)
      {
        return false;
      }
      // EnsureRequiredThresholds checks the audiogram against c_RequiredFrequencies. A null result
      // makes the calculation give up.
      AudiometryCurveData curveData = EnsureRequiredThresholds(GetCommonAudiogram(earside), c_RequiredFrequencies);
      if (curveData == null)
      {
        return false;
      }
      if (curveData != null)
      {
        foreach (AudiometryDataPoint dataPoint in curveData)
        {
          if (dataPoint.Status.CanUseForFitting())
          {
            // Frequencies outside the 9-point grid give -1 and are skipped.
            int index = FrequencyToIndex9(dataPoint.Frequency);
            if (index != -1)
            {
              // Levels are rounded away from zero, so 32.5 becomes 33 and -2.5 becomes -3.
              ac[index] = (int)Math.Round(dataPoint.Level, MidpointRounding.AwayFromZero);
            }
          }
        }

        if (aCother != null)
        {
          // The other ear is read with this ear's transducer. If no such curve exists, aCother
          // stays all 999.
          AudiometryCurveData curveDataMirrored = GetCommonAudiogram(earside.Opposite(), curveData.TransducerData?.Transducer);
          if (curveDataMirrored != null)
          {
            foreach (AudiometryDataPoint dataPoint in curveDataMirrored)
            {
              if (dataPoint.Status.CanUseForFitting())
              {
                int index = FrequencyToIndex9(dataPoint.Frequency);
                if (index != -1)
                {
                  aCother[index] = (int)Math.Round(dataPoint.Level, MidpointRounding.AwayFromZero);
                }
              }
            }
          }
        }
      }

      // Bone thresholds are used only when the settings allow it, and only points whose status
      // permits fitting.
      if (FittingSettings.FittingOutputSettings.UseBone)
      {
        AudiometryCurveData boneCurveData =
          m_dataSet.FirstOrDefault(n => n.TransducerData?.Transducer?.Type == TransducerType.Bone && n.Earside == earside &&
                                        n.ThresholdType == ThresholdType.Threshold);
        if (boneCurveData != null)
        {
          foreach (AudiometryDataPoint dataPoint in boneCurveData)
          {
            int index = FrequencyToIndex9(dataPoint.Frequency);
            if (index != -1 && dataPoint.Status.CanUseForFitting())
            {
              bc[index] = (int)Math.Round(dataPoint.Level, MidpointRounding.AwayFromZero);
            }
          }
        }
      }

      //we have to fill them
      for (int i = 0; i < bc.Length; i++)
      {
        // Any bone slot still empty takes the air value. For example, ac 40 with no bone point
        // gives bc 40, which means no air-bone gap.
        if (bc[i] == 999)
        {
          bc[i] = ac[i];
        }
      }

      return true;
    }

    /// <summary>
    /// Head surface maps to 1 and undisturbed field maps to 0. Any other value throws.
    /// </summary>
    private int ConvertReferencePosition(NalReferencePosition referencePosition)
    {
      switch (referencePosition)
      {
        case NalReferencePosition.HeadSurface:
          return NAL1_TARGET_TYPE_REAR;
        case NalReferencePosition.UnditurbedField:
          return NAL1_TARGET_TYPE_REIR;
        default:
          throw new ArgumentOutOfRangeException("referencePosition");
      }
    }

    /// <summary>
    /// 0 degrees maps to 0 and 45 degrees maps to 1. Any other orientation throws.
    /// </summary>
    private int ConvertReferenceOrientation(NalReferenceOrientation referenceOrientation)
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
    /// REIG keeps its own type, the speech and aided curves use REAG, and the coupler and MPO
    /// curves use 2cc gain. Other types throw.
    /// </summary>
    private NalNl1Imports.TARGET_TYPE ConvertToTargetType(FittingCurveType fittingCurveType)
    {
      switch (fittingCurveType)
      {
        case FittingCurveType.REIG:
          return NalNl1Imports.TARGET_TYPE.REIG;
        case FittingCurveType.LtasSpl:
        case FittingCurveType.REARSpl:
        case FittingCurveType.PeakSpl:
        case FittingCurveType.SpeechOgramMinMax:
        case FittingCurveType.REAG:
        case FittingCurveType.AcInSpl:
          return NalNl1Imports.TARGET_TYPE.REAG;
        case FittingCurveType.CouplerGain:
        case FittingCurveType.MPO:
          return NalNl1Imports.TARGET_TYPE.TWOCCGAIN;
        default:
          throw new ArgumentOutOfRangeException("fittingCurveType");
      }
    }

    /// <summary>
    /// Packs the date as the digits year, month, day: year times 10000 plus month times 100 plus
    /// day.
    /// </summary>
    private int ConvertDateOfBirth(DateTime dateOfBirth)
    {
      return dateOfBirth.Year * 10000 + dateOfBirth.Month * 100 + dateOfBirth.Day;
    }

    /// <summary>
    /// Any RECD type other than the two HA1 entries, including unknown values, gives HA2.
    /// </summary>
    private int ConvertCouplerType(RecdType type)
    {
      switch (type)
      {
        case RecdType.HA1_Tip:
        case RecdType.HA1_Mold:
          return NAL1_COUPLER_HA1;
        case RecdType.HA2_Tip:
        case RecdType.HA2_Mold:
        default:
          return NAL1_COUPLER_HA2;
      }
    }

    /// <summary>
    /// CIC, ITC and unknown types share code 0.
    /// </summary>
    private int ConvertAidTypeEnum(HiType type)
    {
      switch (type)
      {
        case HiType.CIC:
          return 0;
        case HiType.ITC:
          return 0;
        case HiType.ITE:
          return 1;
        case HiType.BTE:
          return 2;
        case HiType.OPEN:
          return 3;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Thin tube gives 6 and no tubing gives 7. Every other tubing gives 0.
    /// </summary>
    private int ConvertTubingEnum(HiTubing tubing)
    {
      switch (tubing)
      {
        case HiTubing.ThinTube:
          return 6;
        case HiTubing.None:
          return 7;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Only a 1 mm vent has its own code (2). All other vents give 0.
    /// </summary>
    private int ConvertVentoutEnum(HiVentTypes ventout)
    {
      switch (ventout)
      {
        case HiVentTypes.Mm1:
          return 2;
        default:
          return 0;
      }
    }

    /// <summary>
    /// A REAR coupler target gives 1, and any other choice gives 0.
    /// </summary>
    private int ConvertNALTargetType()
    {
      return FittingSettings.FittingNalSettings.CouplerTargetType == NalCouplerTargetType.REAR ? 1 : 0;
    }

    /// <summary>
    /// Unknown limiting values give 0, the same as Off.
    /// </summary>
    private int ConvertLimit(NalLimiting limit)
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

    private int ConvertHearingAidNumber(bool isBinaural)
    {
      return isBinaural ? 1 : 0;
    }

    #endregion

    #region Implemented Interfaces

    #region INalTargetCalculator

    /// <summary>
    /// Gain and speech curves, coupler gain and MPO go through GetTarget and are always wrapped,
    /// even when the list is null. The predicted curves give a null TargetData when no point
    /// survives. None gives null, and any other type throws.
    /// </summary>
    public override TargetData CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
    {
      switch (fittingCurveType)
      {
        case FittingCurveType.REIG:
        case FittingCurveType.REAG:
        case FittingCurveType.LtasSpl:
        case FittingCurveType.PeakSpl:
        case FittingCurveType.SpeechOgramMinMax:
        case FittingCurveType.REARSpl:
          return new TargetData
          {
            Target = GetTarget(earside, inputLevel, fittingCurveType)
          };
        case FittingCurveType.PredictedRecd:
          return GetPredictedRecd(earside);
        case FittingCurveType.PredictedReug:
          return GetPredictedReug();
        case FittingCurveType.AcInSpl:
          return new TargetData
          {
            Target = ACAudiogramInSpl(earside)
          };
        case FittingCurveType.UclInSpl:
          return new TargetData
          {
            Target = UclAudiogramInSpl(earside)
          };
        case FittingCurveType.CouplerGain:
          return new TargetData() { Target = GetTarget(earside, inputLevel, FittingCurveType.CouplerGain) };
        case FittingCurveType.MPO:
          return new TargetData() { Target = GetTarget(earside, inputLevel, FittingCurveType.MPO) };
        case FittingCurveType.Redd:
          // Each GainPoint is converted to a FittingPoint, and the 999 values are not filtered
          // here.
          return new TargetData { Target = GetRedd19()?.Select(p => (FittingPoint)p).ToList() };

        case FittingCurveType.None:
          return null;
        default:
          throw new ArgumentOutOfRangeException("fittingCurveType");
      }
    }

    /// <summary>
    /// Does nothing while target notifications are disabled. A null list is reported as all curves
    /// in c_allTargets.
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

      this.InvokeTargetsUpdated(changedCurves);
    }

    #endregion
    #endregion
  }
}
