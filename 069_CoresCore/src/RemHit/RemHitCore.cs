/*
 * Runs REM/HIT measurements on a device's FFT pipeline and turns its raw frames into calibrated,
 * averaged per-ear results. Set Hardware and call Activate before Start: activation takes the
 * device's IFftControl and subscribes to its FFT and RMS streams, and CanStart stays false without
 * it. Start clears the running ears, applies the settings and starts the pipeline and test signal.
 * Each FFT frame is corrected by the device calibration, offsets, tube response and, when set up,
 * open fit, then averaged into the ear's result. RMS packets are corrected the same way and raised
 * through OnRms, which the level regulator listens to, while Stop raises the results and lets the
 * open-fit control calibrate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers.Implementations;
using Averaging = Common.Interfaces.Core.RemHit.AveragingMode;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// The REM/HIT measurement core over the probe hardware. It keeps the measurement settings,
    /// starts and stops the FFT pipeline of the hardware (<see cref="FftControl"/>), hands its data on
    /// per ear (immediate, stable, peak) and keeps the result per ear, averaged over the measuring
    /// time. The microphone calibration comes from the hardware device. Without an FFT pipeline (no
    /// probe hardware connected) the core cannot start.
    /// </summary>
    public class RemHitCore : PropertyChangeHelper, IRemHitCore
    {
        private readonly int m_coreNumber;
        private MeasurementSettings m_measurementSettings;
        private readonly GeneralRemSettings m_generalRemSettings;
        private readonly IPlaylistManager m_playlistManager;
        private readonly RemMeasurement[] m_measurements = { new RemMeasurement(), new RemMeasurement() };
        private readonly RemRmsMeasurement[] m_rmsMeasurements = { new RemRmsMeasurement(), new RemRmsMeasurement() };

        /// <summary>
        /// The sound level calibrator measurement of each probe: how the probe's level is read
        /// while a calibrator sits on it (off, measuring).
        /// </summary>
        public global::Cores.Core.RemHit.CalibratorMeasurement[] CalibratorMeasurement { get; } =
            { new global::Cores.Core.RemHit.CalibratorMeasurement(), new global::Cores.Core.RemHit.CalibratorMeasurement() };
        /// <summary>
        /// Last averaged result per ear, indexed by Earside.Index(); null until a frame arrives
        /// after a start or reset.
        /// </summary>
        private readonly Result[] m_results = new Result[2];
        /// <summary>
        /// Probe output limits per ear, matched to frames by exact frequency only.
        /// </summary>
        private readonly ProbePoint[][] m_probeLevelLimits = new ProbePoint[2][];
        /// <summary>
        /// Extra probe correction [dB] per ear, added on top of the device calibration in both the
        /// FFT and RMS paths.
        /// </summary>
        private readonly double[] m_probeCalOffsets = new double[2];
        private readonly double[] m_referenceCalOffsets = new double[2];
        /// <summary>
        /// Per-ear probe tube response; its gain at the nearest frequency is subtracted from each
        /// probe output.
        /// </summary>
        private readonly IProbeResponseCalibration[] m_probeResponseCalibrations = new IProbeResponseCalibration[2];
        private readonly GainPoint[][] m_recd = new GainPoint[2][];
        /// <summary>
        /// Frames received per ear since the last start or reset.
        /// </summary>
        private readonly int[] m_sampleCounts = new int[2];
        /// <summary>Per ear the frames the result averages (the running average in the exponential modes).</summary>
        private readonly List<(DateTime Time, ProbePoint[] Points)>[] m_frames = { new List<(DateTime, ProbePoint[])>(), new List<(DateTime, ProbePoint[])>() };
        private IHardware m_hardware;
        private IFftControl m_fftControl;
        private Earside m_activeEarside = Earside.Both;
        /// <summary>
        /// Fixed by Start from ValidateEarside and kept after Stop, so Stop and the open-fit
        /// control can still read which ears ran.
        /// </summary>
        private Earside m_activeRunningEarside = Earside.None;
        private bool m_isActive;
        private bool m_isRunning;
        private DateTime m_startTime;
        private double m_level;
        /// <summary>
        /// Wired to this core in the constructor; it subscribes to OnRms and PropertyChanged and
        /// moves TestSignal.
        /// </summary>
        private readonly PassiveLevelRegulator m_levelRegulator = new PassiveLevelRegulator();
        private readonly OpenFitControl m_openFitControl;

        public RemHitCore(int coreNumber, MeasurementSettings measurementSettings, GeneralRemSettings generalRemSettings, IPlaylistManager playlistManager)
        {
            m_coreNumber = coreNumber;
            m_measurementSettings = measurementSettings;
            m_generalRemSettings = generalRemSettings;
            m_playlistManager = playlistManager;
            // TestSignal must exist before the open-fit control is built, since that control keeps
            // a reference to it.
            TestSignal = new TestSignal(playlistManager);
            m_levelRegulator.Core = this;
            m_openFitControl = new OpenFitControl(this) { LevelRegulator = m_levelRegulator, TestSignal = TestSignal };
        }

        #region Hardware
        public IHardware Hardware
        {
            get => m_hardware;
            set
            {
                // Assigning the same hardware again does nothing, so the pipeline is not
                // re-attached.
                if (m_hardware == value) return;
                // A running measurement on the old device is stopped first, so its results are
                // raised before the pipeline changes.
                if (m_isRunning) Stop();
                m_hardware = value;
                TestSignal.Hardware = value;
                // Only an active core takes the new device's pipeline; AttachFftControl detaches
                // the old one first.
                if (m_isActive) AttachFftControl();
                OnPropertyChanged();
                // ProbeCalibration is read from the device, so it changes with the hardware.
                OnPropertyChanged(nameof(ProbeCalibration));
                OnPropertyChanged(nameof(CanStart));
            }
        }

        public int CoreNumber => m_coreNumber;
        public virtual int ProbeNumber => 1;
        /// <summary>
        /// Null without hardware, device or interface; MicCalibration then corrects by 0 dB.
        /// </summary>
        public IRemHitCalibration ProbeCalibration => m_hardware?.Device?.GetInterface<IRemHitCalibration>();
        public IFftControl FftControl => m_fftControl;

        /// <summary>Settling and measuring times of an auto-stopped run (REM settings, or the HIT test's).</summary>
        public MeasurementSettings MeasurementSettings
        {
            get => m_measurementSettings;
            set => m_measurementSettings = value;
        }
        public IProbeResponseCalibrator ProbeResponseCalibrator => m_hardware?.Device?.GetInterface<IProbeResponseCalibrator>();
        public virtual IOpenFitControl OpenFitControl => m_openFitControl;
        public virtual ILevelRegulator LevelRegulator => m_levelRegulator;
        public ITestSignal TestSignal { get; }
        public IPlaylistManager PlaylistManager => m_playlistManager;
        public Dispatcher Dispatcher { get; set; }

        /// <summary>Opens the device if it is closed (as the audiometer does) and takes its FFT pipeline and test signal.</summary>
        public void Activate()
        {
            if (m_isActive) return;
            var device = m_hardware?.Device;
            // Only a closed device is opened.
            if (device != null && !device.IsOpen) device.Open(false);
            m_isActive = true;
            AttachFftControl();
            TestSignal.Activate();
            OnPropertyChanged(nameof(IsActive));
            OnPropertyChanged(nameof(CanStart));
        }

        public void Deactivate()
        {
            if (!m_isActive) return;
            // Stopping first raises the results while the pipeline is still attached.
            if (m_isRunning) Stop();
            TestSignal.Deactivate();
            DetachFftControl();
            m_isActive = false;
            OnPropertyChanged(nameof(IsActive));
            OnPropertyChanged(nameof(CanStart));
        }

        public bool IsActive => m_isActive;

        private void AttachFftControl()
        {
            // Detaching first keeps the handlers from being subscribed twice and deactivates any
            // previous pipeline.
            DetachFftControl();
            m_fftControl = m_hardware?.Device?.GetInterface<IFftControl>();
            // Without an FFT interface the core stays active, but CanStart remains false.
            if (m_fftControl == null) return;
            // Dispatcher has to be set before Activate to reach the pipeline.
            if (Dispatcher != null) m_fftControl.Dispatcher = Dispatcher;
            m_fftControl.Activate();
            // A null measurement array counts as empty.
            foreach (var measurement in m_fftControl.Measurement ?? new IMeasurement[0])
                measurement.NewDataAvailable += OnNewFftData;
            foreach (var measurement in m_fftControl.RmsStreamMeasurement ?? new IRmsStreamMeasurement[0])
                measurement.NewRmsDataAvailable += OnNewRmsData;
        }

        private void DetachFftControl()
        {
            if (m_fftControl == null) return;
            foreach (var measurement in m_fftControl.Measurement ?? new IMeasurement[0])
                measurement.NewDataAvailable -= OnNewFftData;
            foreach (var measurement in m_fftControl.RmsStreamMeasurement ?? new IRmsStreamMeasurement[0])
                measurement.NewRmsDataAvailable -= OnNewRmsData;
            m_fftControl.Deactivate();
            m_fftControl = null;
        }
        #endregion

        #region Settings
        public Earside? UseMicrophone { get; set; }

        public Earside ActiveEarside
        {
            get => m_activeEarside;
            set
            {
                // Results and the running ears are kept per ear, so the ear may only change
                // between runs.
                if (m_isRunning) throw new InvalidOperationException("The earside cannot be changed while running.");
                SetProperty(value, ref m_activeEarside);
            }
        }

        public Earside ActiveRunningEarside => m_activeRunningEarside;

        /// <summary>
        /// A fixed microphone ear overrides every request; otherwise a single ear passes through
        /// and anything else becomes Both. Example: UseMicrophone Right with a request for Left
        /// gives Right.
        /// </summary>
        public Earside ValidateEarside(Earside earside)
        {
            if (UseMicrophone == Earside.Left || UseMicrophone == Earside.Right) return UseMicrophone.Value;
            return earside == Earside.Left || earside == Earside.Right ? earside : Earside.Both;
        }

        public Earside ReferenceEarside => UseMicrophone ?? Earside.Both;
        public int? OctaveBands { get; set; }
        public int? MaxFrequency { get; set; }
        public AveragingMode? AveragingMode { get; set; }
        public double? AveragingTimeFactor { get; set; }
        public double? AveragingTime { get; set; }
        public double? ImmediateAveragingTime { get; set; }
        public double? RmsAveragingTime { get; set; }
        public WeightingType? RmsWeightingType { get; set; }
        public int SamplesPerSecond { get; set; } = 10;
        public double? MeasurementTime { get; set; }
        /// <summary>
        /// The stimulus level; the signal is set to it (the regulator then moves the signal) unless
        /// the regulator is disabled, when the level only names the regulated signal's step.
        /// </summary>
        public double Level
        {
            get => m_level;
            set
            {
                m_level = value;
                // Only an explicit true leaves the signal alone; null or false set it.
                // PassiveLevelRegulator.TargetLevel also writes here.
                if (IsLevelRegulatorDisabled != true) TestSignal.Level = value;
                OnPropertyChanged();
            }
        }
        public VocalEffortType? VocalEffort { get; set; }
        public bool? BypassSignalCalibration { get; set; }
        public double? Tolerance { get; set; }
        public bool? IsLevelRegulatorDisabled { get; set; }
        public bool? ProcessRms { get; set; }
        public bool? ProcessImmediateData { get; set; }
        public bool? ProcessStableData { get; set; }
        public GainControlMode? ProbeGainControlMode { get; set; }
        public GainHintType? ProbeGainHint { get; set; }
        public GainControlMode? ReferenceGainControlMode { get; set; }
        public bool? UseInlineSpeakerCalibration { get; set; }
        public bool UseProbeLEDs { get; set; }
        /// <summary>
        /// 0 without a pipeline; the regulator waits TotalLatency as milliseconds after each move
        /// of the signal.
        /// </summary>
        public double InputLatency => m_fftControl?.Latency ?? 0.0;
        public double TotalLatency => InputLatency + TestSignal.Latency;
        #endregion

        #region Read
        public IMeasurement[] Measurement => m_measurements;
        public IRmsMeasurement[] RmsMeasurement => m_rmsMeasurements;

        /// <summary>
        /// False without a pipeline, and true when the device has no probe state monitor or neither
        /// check is asked for. Otherwise every ear of the validated side must be ready when strict,
        /// and must not be reported uncalibrated when isCalibrated; an unknown (null) calibration
        /// state passes.
        /// </summary>
        public bool IsReady(Earside earside, bool strict = false, bool isCalibrated = false)
        {
            if (m_fftControl == null) return false;
            var monitor = m_hardware?.Device?.GetInterface<IRemProbeStateMonitor>();
            if (monitor == null || !strict && !isCalibrated) return true;
            return Sides(ValidateEarside(earside)).All(ear =>
                (!strict || monitor.IsReady(ear)) && (!isCalibrated || monitor.IsCalibrated(ear) != false));
        }

        public bool CanStart => m_isActive && !m_isRunning && m_fftControl != null;
        #endregion

        #region Control
        public void Start(bool autoStop = true, Earside earside = Earside.Both)
        {
            // Throws the exception the other overload reports.
            if (!Start(out var exception, autoStop, earside)) throw exception;
        }

        public bool Start(out Exception exception, bool autoStop, Earside earside = Earside.Both)
        {
            exception = null;
            if (!CanStart)
            {
                // The message tells a missing pipeline apart from an inactive or already running
                // core.
                exception = new InvalidOperationException(m_fftControl == null ? Common.Localization.Properties.Resources.NoHardwareFound : Common.Localization.Properties.Resources.RemCoreCannotStart);
                return false;
            }
            m_activeRunningEarside = ValidateEarside(earside);
            // Only the ears of this run are cleared; the other ear keeps an earlier result, so
            // IsResultReady can still be true from it.
            foreach (var ear in Sides(m_activeRunningEarside))
            {
                m_results[ear.Index()] = null;
                m_sampleCounts[ear.Index()] = 0;
                m_frames[ear.Index()].Clear();
            }
            IsAutoStop = autoStop;
            m_startTime = DateTime.Now;
            // Set before the pipeline starts, because OnNewFftData drops frames while not running.
            m_isRunning = true;
            try
            {
                foreach (var rms in m_rmsMeasurements)
                {
                    // Each setting takes the core's own value, else the settings', else keeps the
                    // current one.
                    rms.WeightingType = RmsWeightingType ?? m_generalRemSettings?.RmsWeighting ?? rms.WeightingType;
                    rms.AverageTime = RmsAveragingTime ?? m_measurementSettings?.RmsAveragingPeriod ?? rms.AverageTime;
                }
                m_fftControl.MaxFrequency = MaxFrequency ?? m_measurementSettings?.MaxFrequency ?? m_fftControl.MaxFrequency;
                m_fftControl.OctaveDivider = OctaveBands ?? m_measurementSettings?.OctaveBands ?? m_fftControl.OctaveDivider;
                // The probe gain mode is only changed when one is set.
                if (ProbeGainControlMode != null) m_fftControl.ProbeGainControlMode = ProbeGainControlMode.Value;
                m_fftControl.Start(m_activeRunningEarside);
                TestSignal.IsPlaying = true;
            }
            catch (Exception e)
            {
                // On failure no open-fit or running notification is raised, and the exception goes
                // back to the caller.
                m_isRunning = false;
                exception = e;
                return false;
            }
            // Called only after a successful start, so an active, uncalibrated open-fit control
            // calibrates on this run.
            m_openFitControl.OnStarted();
            OnRunningChanged();
            return true;
        }

        public void Stop(Earside earside = Earside.Both)
        {
            if (!m_isRunning) return;
            // The signal stops before the pipeline does.
            TestSignal.IsPlaying = false;
            m_fftControl?.Stop();
            // Cleared before the results are raised, so IsResultReady is already true and any late
            // frames are dropped.
            m_isRunning = false;
            LastStopTime = DateTime.Now;
            foreach (var ear in Sides(m_activeRunningEarside))
            {
                var result = m_results[ear.Index()];
                if (result?.Points != null) OnResultData?.Invoke(ear, result.Points);
            }
            OnRunningChanged();
            OnPropertyChanged(nameof(IsResultReady));
            // Last, so the open-fit control reads the final results of the ears that ran.
            m_openFitControl.OnStopped();
        }

        private void OnRunningChanged()
        {
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(CanStart));
        }

        public bool IsRunning => m_isRunning;
        public bool IsAutoStop { get; private set; }
        public DateTime LastStopTime { get; private set; }
        public bool IsResultReady => !m_isRunning && m_results.Any(r => r != null);
        /// <summary>
        /// Any side whose Index is not 0 or 1 gives null.
        /// </summary>
        public IRemHitCore.IResult GetResult(Earside earside) => earside.Index() is int i && i >= 0 && i < 2 ? m_results[i] : null;
        public int GetTotalSampleCount(Earside earside) => Sides(earside).Sum(ear => m_sampleCounts[ear.Index()]);

        /// <summary>
        /// Example: a run time of 10 s with 4 s elapsed gives 0.4; capped at 1, and 0 without a run
        /// time.
        /// </summary>
        public double TestProgress =>
            m_isRunning && RunTime > 0 ? Math.Min(1.0, (DateTime.Now - m_startTime).TotalSeconds / RunTime.Value) : 0.0;

        /// <summary>
        /// Length [s] of a run: its measurement time, else the settling and measuring time of the
        /// measurement settings (those for speech with a speech signal); null without either.
        /// </summary>
        private double? RunTime
        {
            get
            {
                // An explicit MeasurementTime wins; without settings the result is null, so no
                // auto stop happens and progress stays 0.
                if (MeasurementTime != null || m_measurementSettings == null) return MeasurementTime;
                return IsSpeech
                    ? m_measurementSettings.SpeechSettlingPeriod + m_measurementSettings.SpeechMeasuringPeriod
                    : m_measurementSettings.NoiseSettlingPeriod + m_measurementSettings.NoiseMeasuringPeriod;
            }
        }

        private bool IsSpeech
        {
            get
            {
                var type = TestSignal.SignalType;
                // Speech means a signal type whose name contains "Speech", or Ists, IstsMpo or
                // Icra.
                return type.ToString().Contains("Speech") || type == SignalType.Ists || type == SignalType.IstsMpo || type == SignalType.Icra;
            }
        }

        /// <summary>
        /// Seconds from the start (or reset) in which the result is the last frame alone: the settling
        /// period of a run timed by the measurement settings.
        /// </summary>
        private double SettlingTime =>
            MeasurementTime != null || m_measurementSettings == null ? 0.0
            : IsSpeech ? m_measurementSettings.SpeechSettlingPeriod : m_measurementSettings.NoiseSettlingPeriod;

        /// <summary>Clears the results (a running measurement goes on and starts its time again).</summary>
        public void Reset(bool fullReset = false)
        {
            // Restarting the time restarts the settling period, so averaging begins afresh.
            m_startTime = DateTime.Now;
            Array.Clear(m_results, 0, m_results.Length);
            Array.Clear(m_sampleCounts, 0, m_sampleCounts.Length);
            foreach (var frames in m_frames) frames.Clear();
            if (fullReset)
            {
                // A full reset drops the core's own overrides, so the next start falls back to the
                // settings.
                AveragingMode = null;
                AveragingTime = null;
                MeasurementTime = null;
                ProcessRms = ProcessImmediateData = ProcessStableData = null;
            }
            OnPropertyChanged(nameof(IsResultReady));
        }

        public void ResetState() => Reset(false);

        /// <summary>
        /// These per-ear accessors index by Earside.Index(), so each call concerns one single ear.
        /// </summary>
        public double GetProbeCalOffset(Earside earside) => m_probeCalOffsets[earside.Index()];
        public void SetProbeCalOffset(Earside earside, double offset) => m_probeCalOffsets[earside.Index()] = offset;
        public double GetReferenceCalOffset(Earside earside) => m_referenceCalOffsets[earside.Index()];
        public void SetReferenceCalOffset(Earside earside, double offset) => m_referenceCalOffsets[earside.Index()] = offset;
        public IProbeResponseCalibration GetProbeResponseCalibration(Earside earside) => m_probeResponseCalibrations[earside.Index()];
        public void SetProbeResponseCalibration(Earside earside, IProbeResponseCalibration calibration) => m_probeResponseCalibrations[earside.Index()] = calibration;
        public GainPoint[] GetRecd(Earside earside) => m_recd[earside.Index()];
        public void SetRecd(Earside earside, GainPoint[] recdPoins) => m_recd[earside.Index()] = recdPoins;

        /// <summary>
        /// Last reference RMS per ear, from each ear's RMS measurement.
        /// </summary>
        public double[] ReferenceRms => m_rmsMeasurements.Select(m => m.RefRms).ToArray();
        public double ReferenceLevel => Level;

        public void SetProbeLevelLimits(Earside earside, ProbePoint[] points)
        {
            // With Both, the same array is stored for both ears.
            if (points == null) throw new ArgumentNullException(nameof(points));
            foreach (var ear in Sides(earside)) m_probeLevelLimits[ear.Index()] = points;
        }

        public bool IsProbeLevelLimitExceeded { get; private set; }
        #endregion

        #region Data
        public event NewDataPointsDelegate OnProcessData;
        public event NewDataPointsDelegate OnPeakData;
        public event NewDataPointsDelegate OnImmediateData;
        public event NewDataPointsDelegate OnStableData;
        public event NewDataPointsDelegate OnResultData;
        public event NewReferenceRmsDelegate OnReferenceRms;
        public event NewRmsDelegate OnRms;
        public event SampleStreamDataDelegate OnSampleStreamData;

        /// <summary>
        /// New FFT points of one ear: applies the microphones' calibration (and, calibrated, the open
        /// fit's), checks the probe level limits, hands the points on and averages them into the ear's
        /// result. A measurement with an auto stop ends when its run time has passed.
        /// </summary>
        private void OnNewFftData(Earside earside, ProbePoint[] points)
        {
            // Frames arrive only while running and only for an ear of this run.
            if (!m_isRunning || points == null || !m_activeRunningEarside.Includes(earside)) return;
            int index = earside.Index();
            // Corrections in dB are the device value plus the core's offset. Example: a reference
            // calibration of 2.5 with an offset of -0.5 raises every input by 2.0.
            double reference = MicCalibration(earside, RemHitCalibrationType.Reference) + m_referenceCalOffsets[index];
            double probe = MicCalibration(earside, RemHitCalibrationType.Probe) + m_probeCalOffsets[index];
            var tube = m_probeResponseCalibrations[index]?.Points ?? new GainPoint[0];
            var calibrated = points.Select(p => new ProbePoint(p.Frequency, p.Input + reference,
                p.Output + probe - Nearest(tube, t => t.Frequency, p.Frequency).Gain)).ToArray();
            // The open-fit control rewrites Input in place. It is skipped while calibrating, so
            // the calibration run records the real reference response.
            if (m_openFitControl.IsActive && !m_openFitControl.IsCalibrating) OpenFitControl.Process(earside, calibrated);
            var limits = m_probeLevelLimits[index];
            if (limits != null)
            {
                // The limit is exceeded when a probe output lies above the limit at the same
                // frequency. One flag serves both ears, so it reflects the last ear checked.
                bool exceeded = calibrated.Any(p => limits.Any(l => l.Frequency == p.Frequency && p.Output > l.Output));
                if (exceeded != IsProbeLevelLimitExceeded)
                {
                    IsProbeLevelLimitExceeded = exceeded;
                    OnPropertyChanged(nameof(IsProbeLevelLimitExceeded));
                }
            }
            m_sampleCounts[index]++;
            // The result is rebuilt from each frame, with the core's level as reference and no
            // target level.
            m_results[index] = new Result(Average(index, calibrated), ReferenceLevel, null, TestSignal.Level);
            OnProcessData?.Invoke(earside, calibrated);
            m_measurements[index].Raise(earside, calibrated);
            // Only an explicit false suppresses immediate or stable data.
            if (ProcessImmediateData != false) OnImmediateData?.Invoke(earside, calibrated);
            OnPeakData?.Invoke(earside, calibrated);
            if (ProcessStableData != false) OnStableData?.Invoke(earside, calibrated);
            OnPropertyChanged(nameof(TestProgress));
            // An auto stop runs inside this handler, on the thread that delivers the frame.
            if (IsAutoStop && RunTime > 0 && (DateTime.Now - m_startTime).TotalSeconds >= RunTime.Value) Stop();
        }

        /// <summary>
        /// New RMS values of one ear (reference and probe microphone, their calibration and offsets
        /// applied), handed on while the RMS is processed; a streamed packet gives the RMS of its points.
        /// </summary>
        private void OnNewRmsData(Earside earside, StreamRmsPoint[] points)
        {
            if (ProcessRms == false || points == null || points.Length == 0) return;
            int index = earside.Index();
            // Levels are averaged as power and corrected afterwards. Example: packets of 60 and 70
            // dB average 5.5e6, giving 67.4 dB before calibration. Running is not checked here;
            // the regulator checks it itself.
            double referenceRms = 10 * Math.Log10(points.Average(p => Math.Pow(10, p.ReferenceRms / 10))) + MicCalibration(earside, RemHitCalibrationType.Reference) + m_referenceCalOffsets[index];
            double probeRms = 10 * Math.Log10(points.Average(p => Math.Pow(10, p.ProbeRms / 10))) + MicCalibration(earside, RemHitCalibrationType.Probe) + m_probeCalOffsets[index];
            m_rmsMeasurements[index].Raise(earside, referenceRms, probeRms);
            OnReferenceRms?.Invoke(earside, referenceRms);
            // The level regulator regulates from this event.
            OnRms?.Invoke(earside, referenceRms, probeRms);
        }

        /// <summary>The device's calibration value [dB] of a microphone of the ear; 0 without one.</summary>
        private double MicCalibration(Earside earside, RemHitCalibrationType type) => ProbeCalibration?.GetCalValue(earside, type) ?? 0.0;

        /// <summary>The point nearest to the frequency on a log scale; the default one when there is none.</summary>
        internal static T Nearest<T>(IEnumerable<T> points, Func<T, int> frequency, int at) =>
            points.OrderBy(p => Math.Abs(Math.Log((double)Math.Max(frequency(p), 1) / Math.Max(at, 1)))).FirstOrDefault();

        /// <summary>
        /// The ear's result with a new frame: the frame itself while the run settles; then the frames
        /// since, averaged as AveragingMode says: None the last frame; Exponential (in dB) or
        /// ExponentialLinear (in power) the new frame weighing half; SevenPassPointWise each point over
        /// the last seven frames (in power); Ltas (in dB) or LtasLinear (in power, the default) over the
        /// last AveragingTime seconds, or the whole measuring time when it is unset.
        /// </summary>
        private ProbePoint[] Average(int index, ProbePoint[] frame)
        {
            var frames = m_frames[index];
            var now = DateTime.Now;
            var mode = AveragingMode ?? Averaging.LtasLinear;
            // During settling, and in mode None, the frame list is emptied, so averaging after
            // settling starts only from later frames.
            if ((now - m_startTime).TotalSeconds < SettlingTime || mode == Averaging.None)
            {
                frames.Clear();
                return frame;
            }
            bool exponential = mode == Averaging.Exponential || mode == Averaging.ExponentialLinear;
            frames.Add((now, frame));
            // Frames of another length, from changed band settings, are dropped, since points are
            // averaged by position.
            frames.RemoveAll(f => f.Points.Length != frame.Length);
            // One frame comes in per call, so removing one keeps the list at seven.
            if (mode == Averaging.SevenPassPointWise && frames.Count > 7) frames.RemoveAt(0);
            // Without AveragingTime, every frame since settling is kept.
            if (!exponential && AveragingTime > 0) frames.RemoveAll(f => (now - f.Time).TotalSeconds > AveragingTime);
            bool inDb = mode == Averaging.Ltas || mode == Averaging.Exponential;
            // Example with 60 and 70 dB: the dB modes give 65, the power modes 67.4.
            double Mean(int i, Func<ProbePoint, double> value) => inDb
                ? frames.Average(f => value(f.Points[i]))
                : 10 * Math.Log10(frames.Average(f => Math.Pow(10, value(f.Points[i]) / 10)));
            var average = frame.Select((p, i) => new ProbePoint(p.Frequency, Mean(i, q => q.Input), Mean(i, q => q.Output))).ToArray();
            // The list is left holding only the new average, so the next call averages it with one
            // new frame, each weighing half. Example in dB: 60 before and 70 new give 65.
            if (exponential)
            {
                frames.Clear();
                frames.Add((now, average));
            }
            return average;
        }

        /// <summary>
        /// Yields each single ear the value includes, left first.
        /// </summary>
        private static IEnumerable<Earside> Sides(Earside earside)
        {
            if (earside.Includes(Earside.Left)) yield return Earside.Left;
            if (earside.Includes(Earside.Right)) yield return Earside.Right;
        }
        #endregion

        /// <summary>
        /// A fixed snapshot of one ear's result; this core always passes a null target level.
        /// </summary>
        private class Result : IRemHitCore.IResult
        {
            public Result(ProbePoint[] points, double referenceLevel, double? targetLevel, double signalLevel)
            {
                Points = points;
                ReferenceLevel = referenceLevel;
                TargetLevel = targetLevel;
                SignalLevel = signalLevel;
            }

            public ProbePoint[] Points { get; }
            public double ReferenceLevel { get; }
            public double? TargetLevel { get; }
            public double SignalLevel { get; }
        }
    }
}
