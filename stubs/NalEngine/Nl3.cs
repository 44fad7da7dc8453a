// Stand-in for the licensed managed NAL-NL3 fitting-formula library (NAL-NL3.dll, namespace NALNL3), with
// only the members Common.TargetCalculator calls. The formula is not rebuilt: no module is reported
// compatible, and no target, predicted transform or threshold conversion is computed.
using System;
using System.Collections.Generic;

namespace NALNL3
{
    public enum NL3Module { Linear, WDRC, PEDS }
    public enum AgeGroup { Adult, Child }
    public enum Gender { Unknown, Male, Female }
    public enum Experience { FirstTime, Experienced }
    public enum Language { English, French }
    public enum Limiting { Off, Comfort, UCLs }
    public enum CompressionSpeed { Slow, Fast, VeryFast }
    public enum InputSignalType { OverallLinearSpeech, Noise }
    public enum AidType { BTE, ITC, ITE, InsertPhone }
    public enum Coupler { AdultHA1, AdultHA2 }
    public enum Earpiece { CShell, EarMold }
    public enum FittingDepth { FirstBend, MiddleConcha, RingingTheBell }
    public enum MicDirection { Horizontal, Disregard }
    public enum MicPosition { DrumMic, BTAEarMold }
    public enum Tubing { NoTube, Tube3_5 }
    public enum Vent { V1, V2, V3, Open }

    public enum ApiErrorCode
    {
        PediatricAgeForPEDSRequired,
        HearingLossTooHighForLinear,
        HearingLossTooHighForUncomfortableLevelLimiting,
        HearingLossTooHighForNormalLevelComfort,
        HearingLossTooHighForPedsComfort,
        HearingLossTooHighForClinicalDefaults,
        HearingLossTooHighForClinicalDefaultsWhileFittingMonaural,
        InvalidNumberOfChannels,
        InvalidHearingLossForPEDSCompressionThresholds,
    }

    public class ApiException : Exception
    {
        public ApiException(ApiErrorCode code, string message = null) : base(message ?? code.ToString())
        {
            Code = code;
        }

        public ApiErrorCode Code { get; }
    }

    public class User
    {
        public User(DateTime ageDOB, Gender gender, Experience experience, Language language)
        {
            AgeDOB = ageDOB;
        }

        /// <summary>A user of no given birth date: a child or an adult.</summary>
        public User(bool child, Gender gender, Experience experience, Language language)
            : this(child ? DateTime.Today : DateTime.MinValue, gender, experience, language)
        {
        }

        public DateTime AgeDOB { get; set; }

        public AgeGroup AgeGroup => AgeDOB.AddYears(18) > DateTime.Today ? AgeGroup.Child : AgeGroup.Adult;
    }

    public abstract class REUR
    {
        public double[] REURFrequencies { get; protected set; } = new double[0];
        public double[] REURValues { get; protected set; } = new double[0];
    }

    public class MeasuredREUR : REUR
    {
        public MeasuredREUR(double[] values, MicPosition position, MicDirection direction)
        {
            REURValues = values;
        }
    }

    /// <summary>No prediction: the frequencies and values stay empty.</summary>
    public class PredictedREUR : REUR
    {
        public PredictedREUR(User user, MicPosition position, MicDirection direction)
        {
        }
    }

    public abstract class RECD
    {
        public double[] RECDFrequencies { get; protected set; } = new double[0];
        public double[] RECDValues { get; protected set; } = new double[0];
    }

    public class MeasuredRECD : RECD
    {
        public MeasuredRECD(double[] values, Coupler coupler, Tubing tubing, Vent vent, FittingDepth depth, AidType aidType, Earpiece earpiece)
        {
            RECDValues = values;
        }
    }

    /// <summary>No prediction: the frequencies and values stay empty.</summary>
    public class PredictedRECD : RECD
    {
        public PredictedRECD(User user, Tubing tubing, Vent vent, FittingDepth depth, AidType aidType, Earpiece earpiece)
        {
        }
    }

    public class AudiometricThresholds
    {
        public AudiometricThresholds(double[] acFreq, double[] acHL)
        {
            ACFreq = acFreq;
            ACHL = acHL;
        }

        public AudiometricThresholds(double[] acFreq, double[] acHL, double[] bcFreq, double[] bcHL)
            : this(acFreq, acHL)
        {
            BCHL = bcHL;
        }

        public double[] ACFreq { get; }
        public double[] ACHL { get; }
        public double[] BCHL { get; }
    }

    public struct AudiometricMeasures
    {
        public AudiometricMeasures(AudiometricThresholds left, AudiometricThresholds right)
        {
            ThresholdsLeft = left;
            ThresholdsRight = right;
        }

        public AudiometricThresholds ThresholdsLeft { get; }
        public AudiometricThresholds ThresholdsRight { get; }
    }

    /// <summary>Threshold conversions of the library; none is made, so the callers keep their own values.</summary>
    public static class NL3Convert
    {
        public static AudiometricThresholds InsertEarphoneThresholdsHL(double[] freq, double[] hl, RECD recd) => null;
        public static AudiometricThresholds LoudspeakerThresholdsSPL(double[] freq, double[] spl, REUR reur) => null;
        public static AudiometricThresholds LoudspeakerThresholdsHL(double[] freq, double[] hl, REUR reur) => null;
    }

    public abstract class Device
    {
    }

    public class NoDevice : Device
    {
    }

    public class HearingAid : Device
    {
        public HearingAid(Limiting limiting, int channels)
        {
        }
    }

    public class Devices
    {
        public Devices(Device left, Device right)
        {
        }
    }

    public struct RealEarAcoustics
    {
        public RealEarAcoustics(REUR left, REUR right)
        {
        }
    }

    public class CouplerAcoustics
    {
        public CouplerAcoustics(RECD left, RECD right)
        {
        }
    }

    public class TargetParameters
    {
        public TargetParameters(double[] levels, NL3Module module, CompressionSpeed compressionSpeed, double compressionThreshold, InputSignalType inputSignalType)
        {
        }
    }

    /// <summary>Targets are per input level (rows) and frequency (columns).</summary>
    public class RealEarTargets
    {
        public double[,] REIGValues { get; } = new double[0, 0];
        public double[,] REAGValues { get; } = new double[0, 0];
    }

    public class SpeechOGramTargets
    {
        public double[,] SpeechRMSValues { get; } = new double[0, 0];
        public double[,] SpeechMinValues { get; } = new double[0, 0];
        public double[,] SpeechMaxValues { get; } = new double[0, 0];
    }

    public class CouplerTargets
    {
        public double[,] TwoCCValues { get; } = new double[0, 0];
        public double[,] SSPLValues { get; } = new double[0, 0];
    }

    public struct RealEarResults
    {
        public RealEarTargets RealEarTargetsLeft { get; set; }
        public RealEarTargets RealEarTargetsRight { get; set; }
    }

    public struct SpeechOGramResults
    {
        public SpeechOGramTargets SpeechTargetsLeft { get; set; }
        public SpeechOGramTargets SpeechTargetsRight { get; set; }
    }

    public struct CouplerResults
    {
        public CouplerTargets CouplerTargetsLeft { get; set; }
        public CouplerTargets CouplerTargetsRight { get; set; }
    }

    public class CompatibleModules
    {
        public NL3Module[] Modules { get; set; } = new NL3Module[0];
        /// <summary>
        /// Reasons is left null here, and Modules is always empty. The library's dictionary maps a
        /// module to the ApiExceptions that rule it out, but this stub gives no reason for any
        /// module.
        /// </summary>
        public Dictionary<NL3Module, ApiException[]> Reasons { get; set; }
    }

    public static class NL3
    {
        /// <summary>No formula, so no module is compatible.</summary>
        public static CompatibleModules GetCompatibleModules(User user, AudiometricMeasures measures, Devices devices) => new CompatibleModules();

        /// <summary>
        /// The parameters and audiometric measures are ignored, and each side gets targets whose
        /// arrays are 0 by 0. GetLength(0) and GetLength(1) are therefore both 0, and any loop over
        /// levels or frequencies runs no times. The library instead gives one row per input level
        /// and one column per frequency.
        /// </summary>
        public static RealEarResults GenerateRealEarTargets(User user, TargetParameters parameters, AudiometricMeasures measures, Devices devices, RealEarAcoustics acoustics)
            => new RealEarResults { RealEarTargetsLeft = new RealEarTargets(), RealEarTargetsRight = new RealEarTargets() };

        public static SpeechOGramResults GenerateSpeechOGramTargets(User user, TargetParameters parameters, AudiometricMeasures measures, Devices devices, RealEarAcoustics acoustics)
            => new SpeechOGramResults { SpeechTargetsLeft = new SpeechOGramTargets(), SpeechTargetsRight = new SpeechOGramTargets() };

        public static CouplerResults GenerateCouplerTargets(User user, TargetParameters parameters, AudiometricMeasures measures, Devices devices, CouplerAcoustics couplerAcoustics, RealEarAcoustics? outputCharacteristics)
            => new CouplerResults { CouplerTargetsLeft = new CouplerTargets(), CouplerTargetsRight = new CouplerTargets() };
    }
}
