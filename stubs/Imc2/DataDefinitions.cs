// Stand-in for the HIMSA IMC2 SDK data definitions (Himsa.IMC2.DataDefinitions): the return codes,
// command parameters and measurement records that an IMC2 server exchanges with the fitting software.
// Only the members Common.Imc uses; plain data with no behaviour of its own.
using System;
using System.Collections.Generic;

namespace Himsa.IMC2.DataDefinitions
{
    /// <summary>Result of an IMC2 command. The ERR_/SUCCESS codes answer the custom (JSON) command.</summary>
    public enum IMC2RetParam
    {
        OK = 0,
        Busy = 1,
        InputError = 2,
        SystemBusy = 4,
        SystemError = 8,
        OpenFitCalibrationMissing = 16,
        SUCCESS = 0x100,
        ERR_INVALID_PARAMETER = 0x101,
        ERR_OPERATION_FAIL = 0x102,
    }

    public enum IMC2CmdParamProtocolNo { AIM = 0, FullRangeCalibration = 1, ProbeLevelVerification = 2 }

    public enum TSide { Left = 0, Right = 1, BothAtOnce = 2 }

    public enum TCouplerAdapter { Unknown }

    public enum TCouplerType { Unknown, ProbeTube, ProbeMic }

    public enum TMeasurementIdentification { Unknown, RealEar, EarPlug, HearingAid, EarMold, OpenFit, OpenFitUnaided, OmniShield, PostframeMPO }

    public enum TMeasurementType { RealEar, EarPlug, HearingAid, EarMold, OpenFit, OmniShield, PostFrameMPO }

    public enum TCurveTypeCode { EarPlug, HearingAid, EarMoldLike, OpenFit, OmniShield, PostframeMPO }

    public enum TMeasurementMode { Undefined, PostframeMPO }

    public enum TMeasurementCalibrationMode { OpenFit }

    public enum TMeasurementResolution { Undefined, FullOctave, _13_of_Octave, _14_of_Octave, _18_of_Octave }

    public enum TReferenceMicrophonePosition { Undefined, ProbeTubeTip, External }

    public enum TSignalOutput { Undefined, OutputSPL }

    public enum TTransducerType { Insert, Mic }

    public enum TSignalType { Burst, MaleVoice, Ists, Icra, PinkNoise, WhiteNoise, SpeechNoise, LiveVoice, OutputPressure }

    public enum TAveragingType { MeanOfExp, StandardExpAveraging, LinearAveraging, PeakHold, UnknownOrPeak }

    public enum TVocalEffort { Undefined, Normal, Raised, Loud, Shout }

    public enum TPointStatus { PressureLevel }

    public enum ShowMode { Normal, Maximized, PreferDialog, Minimized }

    public struct MeasurementConditions
    {
        public TSide Side { get; set; }
        public DateTime Date { get; set; }
        public TMeasurementIdentification MeasurementIdentification { get; set; }
        public TMeasurementMode MeasurementMode { get; set; }
        public TMeasurementResolution MeasurementResolution { get; set; }
        public TReferenceMicrophonePosition ReferenceMicrophonePostion { get; set; }
        public TCouplerAdapter CouplerAdapter { get; set; }
        public TCouplerType CouplerType { get; set; }
        public TSignalType SignalType { get; set; }
        public TSignalOutput SignalOutput { get; set; }
        public TTransducerType TransducerType { get; set; }
        public TVocalEffort VocalEffort { get; set; }
        /// <summary>dB SPL</summary>
        public int SignalLevel { get; set; }
        /// <summary>Seconds</summary>
        public double SignalDuration { get; set; }
        public TAveragingType AveragingType { get; set; }
        /// <summary>Milliseconds; -1 for the server's default</summary>
        public int AveragingTime { get; set; }
        public int[] Percentiles { get; set; }
    }

    public class MeasurementPoint
    {
        public int Frequency { get; set; }
        public decimal Input { get; set; }
        public decimal Output { get; set; }
        public TPointStatus Status { get; set; }
        public decimal Percentile1 { get; set; }
        public decimal Percentile2 { get; set; }
        public decimal Percentile3 { get; set; }
    }

    public struct MeasurementTypes
    {
        public List<TMeasurementType> MeasTypes;
    }

    public class CouplerCodes
    {
        public List<TCouplerType> Codes { get; set; }
    }

    public class SignalProperty
    {
        public TSignalType SignalType { get; set; }
        public string SignalName { get; set; }
        public int FrequencyMin { get; set; }
        public int FrequencyMax { get; set; }
        public int LevelSplMin { get; set; }
        public int LevelSplMax { get; set; }
    }

    public class SignalProperties
    {
        public List<SignalProperty> Properties { get; set; }
    }

    public class TargetCurve
    {
    }

    public class SoundLevel
    {
        public TSide Side { get; set; }
        public List<MeasurementPoint> MeasurePoints { get; set; }
    }

    public class ShowModuleEX
    {
        public ShowMode ShowMode { get; set; }
    }

    public class ShowModule
    {
        public ShowMode DisplayMode { get; set; }
    }

    /// <summary>The curves to clear, each by its index and curve type.</summary>
    public class ClearCurves
    {
        public List<(int, TCurveTypeCode)> Curves { get; set; }
    }

    public class ProbeCalibration
    {
        public TSide Side { get; set; }
    }

    public class PrepareSystem
    {
    }
}
