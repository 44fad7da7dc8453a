using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Converters;
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Flags enum. Each value combines RemHitMicsFlags bits: Left 0x01, Right 0x02, Probe 0x04,
    /// Reference 0x08, Box 0x10.
    /// </summary>
    [Flags]
    public enum RemHitMics
    {
        Undefined	   = 0x00,
        /// <summary>
        /// These two refer to members declared below. C# allows this because enum constants are
        /// resolved independently of order. LeftBoth = 0x0D.
        /// </summary>
        LeftBoth       = (LeftProbe | LeftRef),
        RightBoth	   = (RightProbe | RightRef),

        /// <summary>
        /// 0x05 = Left | Probe. LeftRef 0x09 = Left | Reference. RightProbe 0x06 = Right | Probe.
        /// RightRef 0x0A = Right | Reference.
        /// </summary>
        LeftProbe      = 0x05,
        LeftRef        = 0x09,
        RightProbe     = 0x06,
        RightRef       = 0x0A,
		/// <summary>
		/// Coupler 0x14 = Probe | Box. Reference 0x18 = Reference | Box. Neither carries a side
		/// bit.
		/// </summary>
		Coupler        = 0x14,
		Reference	   = 0x18,
		/// <summary>
		/// All = 0x1F, all five flag bits.
		/// </summary>
		All = (LeftProbe | LeftRef | RightProbe | RightRef | Coupler),
        // All microphones of one side, the probes, and the references of both sides.
        Left           = 0x01,
        Right          = 0x02,
        Probe          = 0x04,
        ReferenceBoth  = (LeftRef | RightRef),
        // Microphone setups offered by the REM microphone calibration; they name no side or
        // microphone, so they stand for all of them.
        AA             = 0x100,
        SM_1           = 0x200,
        SM_2           = 0x300,
        SG_1           = 0x400,
        SG_2           = 0x500,
        SG_3           = 0x600,
        SG_4           = 0x700,
    }

    // Used by external hardware, do not change as values are transfered
    //  13 14 15 16 17
    //  r l b p i b i R L left/right (I=In Box, B=Both, P=Probe
    //  0x00 => (IP B  RP    LP    Right)
    //  0x01 => (I  BP RP    LP    Right)
    //  0x02 => (IP LP RP    LP    Right)	
    //  0x03 => (I  BP RP    LP    Right)
    //  0x04 => (IP B  LP    LP    Right)
    //  0x05 => (I  BP LP    LP    Right)
    //  0x06 => (IP LP    LP LP    Right)
    //  0x07 => (I  BP    LP LP    Right)
    //  0x08 => (IP B  RP RP    Left)
    //  0x09 => (I  BP RP RP    Left)
    //  0x0a => (IP LP RP RP    Left)	
    //  0x0b => (I  BP RP RP    Left)
    //  0x0c => (IP B  LP RP    Left)
    //  0x0d => (I  BP LP RP    Left)
    //  0x0e => (IP LP    RP RP Left)
    //  0x0f => (I  BP    RP RP Left)
    //  0x10 => (IP B  RP    RP Both)
    //  0x11 => (I  BP RP    RP Both)
    //  0x12 => (IP LP RP    RP Both)	
    //  0x13 => (I  BP RP    RP Both)
    //  0x14 => (IP B  LP    RP Both)
    //  0x15 => (I  BP LP    RP Both)
    //  0x16 => (IP LP    LP RP Both)
    //  0x17 => (I  BP    LP RP Both)
    //  0x18 => (IP B  RP RP    Right && Left)
    //  0x19 => (I  BP RP RP    Right && Left)
    //  0x1a => (IP LP RP RP    Right && Left)	
    //  0x1b => (I  BP RP RP    Right && Left)
    //  0x1c => (IP B  LP RP    Right && Left)
    //  0x1d => (I  BP LP RP    Right && Left)
    //  0x1e => (IP LP    RP RP Right && Left)
    //  0x1f => (I  BP    RP RP Right && Left)

    [Flags]
    public enum RemHitMicsFlags
    {
        /// <summary>
        /// Bit meanings behind the RemHitMics values. Side = 0x03 masks both ear bits.
        /// </summary>
        Left            = 0x01,
        Right           = 0x02,
        Side            = (Left | Right),
        Probe           = 0x04,
        Reference       = 0x08,
        Box             = 0x10,
    }

    /// <summary>
    /// Per-side callbacks. Each call carries one ear side.
    /// </summary>
    public static class RemHitMicsExtensions
    {
        private const int c_sides = (int)RemHitMicsFlags.Side;
        private const int c_mics = (int)(RemHitMicsFlags.Probe | RemHitMicsFlags.Reference);

        /// <summary>True when the set holds the side's microphones, or names no side (then it holds both).</summary>
        public static bool HasSideOrDefault(this RemHitMics mics, Earside earside)
        {
            int sides = (int)mics & c_sides;
            return sides == 0 || earside.Index() is int i && i >= 0 && i < 2 && (sides & (1 << i)) != 0;
        }

        public static bool HasSideOrDefault(this RemHitMics mics, int side) => mics.HasSideOrDefault(side.ToEarside());

        /// <summary>True when the set holds reference microphones, or names no microphone (then it holds both).</summary>
        public static bool HasReference(this RemHitMics mics) => ((int)mics & c_mics) == 0 || ((int)mics & (int)RemHitMicsFlags.Reference) != 0;

        /// <summary>True when the set holds probe microphones, or names no microphone (then it holds both).</summary>
        public static bool HasProbe(this RemHitMics mics) => ((int)mics & c_mics) == 0 || ((int)mics & (int)RemHitMicsFlags.Probe) != 0;

        public static bool HasCalMic(this RemHitMics mics, Hardware.RemHitCalibrationType calType) =>
            calType == Hardware.RemHitCalibrationType.Reference ? mics.HasReference() :
            calType == Hardware.RemHitCalibrationType.Probe && mics.HasProbe();

        /// <summary>The microphone calibrated against the other: the probe unless only references are in the set.</summary>
        public static Hardware.RemHitCalibrationType ToCalMic(this RemHitMics mics) =>
            mics.HasProbe() ? Hardware.RemHitCalibrationType.Probe : Hardware.RemHitCalibrationType.Reference;
    }

    public delegate void NewDataPointsDelegate(Earside earside, ProbePoint[] points);
    public delegate void NewReferenceRmsDelegate(Earside earside, double rms);
    /// <summary>
    /// Reference RMS comes before probe RMS in the argument order.
    /// </summary>
    public delegate void NewRmsDelegate(Earside earside, double referenceRms, double probeRms);
    public delegate void SampleStreamDataDelegate(Earside earside, SampleStreamPoint[] points);

    /// <summary>
    /// Central contract of the measurement engine. It covers settings, starting and stopping,
    /// results, calibration offsets, output and events. Many settings are nullable, so null can be
    /// passed.
    /// </summary>
    public interface IRemHitCore : INotifyPropertyChanged
    {
        #region Properties
        #region
        IHardware Hardware { get; set; }
        int CoreNumber { get; }
        /// <summary>
        /// The number of the microphone that is mapped to the probe tube.
        /// Valid values are 1, 2 and 3
        /// </summary>
        int ProbeNumber { get; }
        /// <summary>
        /// Nullable, so no side may be chosen.
        /// </summary>
        Earside? UseMicrophone { get; set; }
        void Activate();
        bool IsActive { get; }
        void Deactivate();

        /// <summary>
        /// Selects the side. Defaults to both. 
        /// Requires at least one side selected.
        /// Cannot be changed while running. 
        /// </summary>
        Earside ActiveEarside { get; set; }
        /// <summary>
        /// The side actually running, which may differ from ActiveEarside.
        /// </summary>
        Earside ActiveRunningEarside { get; }
        /// <summary>
        /// Returns an ear side usable for the given request.
        /// </summary>
        Earside ValidateEarside(Earside earside);
        Earside ReferenceEarside { get; }
        /// <summary>
        /// Null leaves the setting unset, 0 turns octave bands off, and n gives 1/n-octave
        /// resolution.
        /// </summary>
        int? OctaveBands { get; set; }       // 0 = off, n = nth Octave
        int? MaxFrequency { get; set; }      // Max frequency
        /// <summary>
        /// Gets or sets the averaging mode to be used
        /// </summary>
        AveragingMode? AveragingMode { get; set; }
        /// <summary>
        /// Gets or sets the averaging time factor to be used
        /// </summary>
        double? AveragingTimeFactor { get; set; }
        /// <summary>
        /// Gets or sets an hour degree of averaging
        /// </summary>
        double? AveragingTime { get; set; }
        /// <summary>
        /// Gets or sets an immediate degree of averaging
        /// </summary>
        double? ImmediateAveragingTime { get; set; }
        /// <summary>
        /// Gets or sets the averaging time
        /// </summary>
        double? RmsAveragingTime { get; set; }
        /// <summary>
        /// Gets or sets the rms weighting
        /// </summary>
        WeightingType? RmsWeightingType { get; set; }
        /// <summary>
        /// Used for averaging
        /// </summary>
        int SamplesPerSecond { get; set; }
        /// <summary>
        /// Nullable: null leaves the measurement time unset.
        /// </summary>
        double? MeasurementTime { get; set; }
        ILevelRegulator LevelRegulator { get; }
        /// <summary>Gets or sets the output level of the signal in dBSPL</summary>
        double Level { get; set; }
        ITestSignal TestSignal { get; }
        VocalEffortType? VocalEffort { get; set; }
        bool? BypassSignalCalibration { get; set; }
        IOpenFitControl OpenFitControl { get; }

        #endregion
        #endregion

        #region Read
        IMeasurement[] Measurement { get; }
        IRmsMeasurement[] RmsMeasurement { get; }
        /// <summary>
        /// strict and isCalibrated add readiness conditions. Both are off by default.
        /// </summary>
        bool IsReady(Earside earside, bool strict = false, bool isCalibrated = false);
        bool CanStart { get; }
        #endregion

        #region Control
        /// <summary>
        /// autoStop defaults to true, so a plain Start may end on its own.
        /// </summary>
        void Start(bool autoStop = true, Earside earside = Earside.Both);
        /// <summary>
        /// Non-throwing variant. Failure comes back as false plus the exception.
        /// </summary>
        bool Start(out Exception exception, bool autoStop, Earside earside = Earside.Both);
        void Stop(Earside earside = Earside.Both);
        bool IsRunning { get; }
        /// <summary>
        /// Gets if autostop is true on last start.
        /// </summary>
        bool IsAutoStop { get; }
        /// <summary>
        /// Time of the last stop.
        /// </summary>
        DateTime LastStopTime { get; }
        bool IsResultReady { get; }
        /// <summary>
        /// Per-side result. Check IsResultReady first.
        /// </summary>
        IResult GetResult(Earside earside);

        /// <summary>
        /// Gets and sets the level tolerance in dB, used by the level regulator.
        /// </summary>
        double? Tolerance { get; set; }
        /// <summary>
        /// Samples collected for one side.
        /// </summary>
        int GetTotalSampleCount(Earside earside);
        /// <summary>
        /// fullReset defaults to false, giving a partial reset unless asked otherwise.
        /// </summary>
        void Reset(bool fullReset = false);
        double TestProgress { get; }
        bool? IsLevelRegulatorDisabled { get; set; }
        /// <summary>
        /// Probe and reference calibration offsets are kept separately per side.
        /// </summary>
        double GetProbeCalOffset(Earside earside);
        void SetProbeCalOffset(Earside earside, double offset);
        double GetReferenceCalOffset(Earside earside);
        void SetReferenceCalOffset(Earside earside, double offset);
        IProbeResponseCalibration GetProbeResponseCalibration(Earside earside);
        void SetProbeResponseCalibration(Earside earside, IProbeResponseCalibration calibration);
        /// <summary>
        /// RECD values are stored per side as gain points.
        /// </summary>
        GainPoint[] GetRecd(Earside earside);
        void SetRecd(Earside earside, GainPoint[] recdPoins);

        /// <summary>
        /// One reference RMS per channel.
        /// </summary>
        double[] ReferenceRms { get; }
        double ReferenceLevel { get; }

        #endregion

        #region Events
        /// <summary>
        /// Each event fires once per ear side, as described for IMeasurement.
        /// </summary>
        event NewDataPointsDelegate OnProcessData;
        event NewDataPointsDelegate OnPeakData;
        event NewDataPointsDelegate OnImmediateData;
        event NewDataPointsDelegate OnStableData;
        event NewDataPointsDelegate OnResultData;
        event NewReferenceRmsDelegate OnReferenceRms;
        event NewRmsDelegate OnRms;
        event SampleStreamDataDelegate OnSampleStreamData;
        /// <summary>
        /// These switches control whether RMS, immediate and stable data are processed.
        /// </summary>
        bool? ProcessRms { get; set; }
        bool? ProcessImmediateData { get; set; }
        bool? ProcessStableData { get; set; }
        #endregion

        #region Gain
        /// <summary>
        /// Probe and reference gain modes are nullable, so null can be passed.
        /// </summary>
        GainControlMode? ProbeGainControlMode { get; set; }
        GainHintType? ProbeGainHint { get; set; }
        GainControlMode? ReferenceGainControlMode { get; set; }
        #endregion
        #region Output

        /// <summary>
        ///  Gets a play list manager for controlling the different playlist.
        /// </summary>
        IPlaylistManager PlaylistManager { get; }


        // Limit how much output can get to the magic 100 dBSPL regardless of calibration level
        // A value of null will raise an exception
        void SetProbeLevelLimits(Earside earside, ProbePoint[] points);

        /// <summary>
        /// True when output has hit the limit set by SetProbeLevelLimits.
        /// </summary>
        bool IsProbeLevelLimitExceeded { get; }

        #endregion

        /// <summary>
        /// Use inline speaker calibration.
        /// </summary>
        bool? UseInlineSpeakerCalibration { get; set; }

        /// <summary>
        /// ResetState and Reset(bool) are separate members.
        /// </summary>
        void ResetState();

        Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Gets the input latency in seconds.
        /// </summary>
        double InputLatency { get; }

        /// <summary>
        /// Gets the total latency in seconds.
        /// </summary>
        double TotalLatency { get; }

        /// <summary>
        /// Underlying FFT pipeline of this core.
        /// </summary>
        IFftControl FftControl { get; }
        /// <summary>
        /// Toggles use of the probe LEDs.
        /// </summary>
        bool UseProbeLEDs { get; set; }
        IRemHitCalibration ProbeCalibration { get; }
        /// <summary>
        /// Gets the controller of the probe response calibration.
        /// </summary>
        IProbeResponseCalibrator ProbeResponseCalibrator { get; }

        /// <summary>
        /// Result snapshot for one side, with the levels that applied when it was taken.
        /// </summary>
        public interface IResult
        {
            /// <summary>
            /// The measured points for this side.
            /// </summary>
            ProbePoint[] Points { get; }
            /// <summary>
            /// Reference level for this result.
            /// </summary>
            double ReferenceLevel { get; }
            /// <summary> The probe limit applied to the output level. </summary>
            double? TargetLevel { get; }
            /// <summary> The level the signal was set to. </summary>
            double SignalLevel { get; }
        }
    }
}
