/*
 * Serves an external fitting host's real-ear measurement commands by driving a REM core and
 * reporting results back through events. The host normally calls PrepareSystem, then
 * SetMeasurementConditions, then StartMeasurement or one of the calibration commands. Activate
 * opens the hardware on first use and subscribes to core events. Peak frames feed the percentile
 * processor, stable frames and MPO data become NewCurveReady curves, and the core's IsRunning
 * dropping to false raises MeasurementEnded and stores the result. Commands arriving off the
 * module controller's thread are marshalled to its dispatcher, host events are mostly raised under
 * lock(this), and a one-shot timer sends heartbeats every four seconds until Shutdown.
 */
using Common.Config.TestSettings.Rem;
using Common.Data.Rem.Percentile;
using Common.Imc.TestData.Rem.Percentile;
using Common.Interfaces;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Cores.RemProbeGuide;
using Seldavex.Imc.ServerWrapper;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Himsa.IMC2.DataDefinitions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Common.Imc
{
    /// <summary>
    /// IMC server implementation for controlling REM measurements and HIMSA RE software integration.
    /// This class handles real-time communication with external RE solution software,
    /// managing measurement conditions, data transfer, device control, and measurement processing.
    /// </summary>
    public class ImcControl : IImcControlServer
    {
        /// <summary>
        /// Interval in milliseconds between heartbeat signals sent to the RE solution.
        /// </summary>
        private const int HEARTBEAT_INTERVAL = 4000;

        /// <summary>
        /// Provides access to core application components and modules.
        /// </summary>
        private readonly IModuleController m_moduleController;

        /// <summary>
        /// Core component responsible for REM operations and signal processing.
        /// </summary>
        private readonly IRemCore m_remCore;

        /// <summary>
        /// Window for displaying and managing IMC-communication related messages and logging information.
        /// </summary>
        private readonly ILogWindow m_logWindow;

        /// <summary>
        /// Timer instance that triggers regular heartbeat signals to the RE solution. 
        /// Prevents connection timeouts.
        /// </summary>
        private Timer m_heartbeaTimer;

        /// <summary>
        /// Tracks whether the IMC interface is currently active within the device. 
        /// </summary>
        private bool? m_isActive;

        /// <summary>
        /// Current measurement parameters including signal type, levels, and earside selection.
        /// </summary>
        private MeasurementConditions m_measurementConditions;

        /// <summary>
        /// The current earside selection for the next upcoming or ongoing measurement.
        /// </summary>
        private Earside m_earside;

        /// <summary>
        /// Identifier for the current test type being performed; used to trigger specific REM sequences.
        /// </summary>
        private TestId m_testId;

        /// <summary>
        /// Unique identifier for the current measurement session.
        /// </summary>
        private TMeasurementIdentification m_measurementIdentification;

        /// <summary>
        /// Interface for communicating with the connected REM device hardware.
        /// </summary>
        private readonly IHardwareDevice m_hardwareDevice;

        /// <summary>
        /// The REM hardware that the device belongs to.
        /// </summary>
        private readonly IHardware m_hardware;

        /// <summary>
        /// Defines supported test signal types and their parameters.
        /// </summary>
        private readonly List<SignalProperty> m_signals;

        /// <summary>
        /// Handles calculation of percentile values over multiple probe points.
        /// </summary>
        private PercentileProcessor m_percentileProcessor;

        /// <summary>
        /// Current status code of the IMC system. Possible values: 0 (OK), 1 (Busy), 2 (InputError), 8 (SystemError).
        /// </summary>
        private IMC2RetParam m_status = IMC2RetParam.SystemError;

        /// <summary>
        /// Manages test data collection and storage during measurements.
        /// </summary>
        private readonly ImcData m_data;

        /// <summary>
        /// Indicates if Open Fit microphone calibration is in progress.
        /// </summary>
        private bool m_isCalibratingOpenFit;

        /// <summary>
        /// Sequential index number used to uniquely identify individual measurements within a test session.
        /// </summary>
        private int m_measurementIndex = -1;

        /// <summary>
        /// REM settings loaded from the settings manager.
        /// </summary>
        private readonly RemSettings m_remSettings;

        /// <summary>
        /// Controls the IMC probe placement accuracy guide.
        /// </summary>
        private RemProbeGuide m_probeGuide;

        /// <summary>
        /// Component for monitoring and reporting application usage statistics.
        /// </summary>
        private readonly ITelemetryControl m_telemetryControl;

        /// <summary>
        /// Last error type reported to telemetry; controls uniqueness of telemetry reports.
        /// </summary>
        private IMCErrorType m_previousErrorType;

        /// <summary>
        /// Represents the aided Speech Intelligibility Index (SII) values as a two-element array for left and right ears. 
        /// Null when not measured; index 0 = left ear; index 1 = right ear.
        /// </summary>
        private double?[] m_rearSII;

        /// <summary>
        /// Represents the unaided Speech Intelligibility Index (SII) values as a two-element array for left and right ears. 
        /// Null when not measured; index 0 = left ear; index 1 = right ear.
        /// </summary>
        private double?[] m_reurSII;

        /// <summary>
        /// Resolves the settings and the REM core, reads two registry switches, looks up the REM
        /// hardware, builds the advertised signal list and creates the data store. The hardware is
        /// not opened here; that waits for the first Activate call from a host command.
        /// </summary>
        public ImcControl(IModuleController moduleController, IRemCore remCore = null)
        {
            m_moduleController = moduleController;
            // The output-type override below writes into this same settings instance after the
            // core factory has been given it.
            m_remSettings = m_moduleController.SettingsManager.GetSetting<RemSettings>();
            // An injected core takes precedence; the null default builds one from the controller
            // and settings.
            m_remCore = remCore ?? ImcCreator.CreateRemCore(moduleController, m_remSettings);
            m_telemetryControl = SuiteProps.Resolve<ITelemetryControl>();

            // Enable IMC debug via registry (REG_DWORD, DebugApi): either
            // HKEY_LOCAL_MACHINE\SOFTWARE\SelviTix to affect all users
            // or HKEY_CURRENT_USER\SOFTWARE\SelviTix to affect current user
            bool trigger = false;
            // A missing key leaves value null through the null-conditional, and a missing DebugApi
            // value yields the boxed default 0, so trigger stays false. Only a DWORD read back as
            // a nonzero int enables logging; a string such as "1" does not match the int pattern.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey($@"Software\SelviTix", false))
            {
                var value = key?.GetValue("DebugApi", 0);
                trigger = value is int i && i != 0;
            }
            if (!trigger)
            {
                // Checked only when the machine-wide switch did not enable logging, so a per-user
                // value of 0 cannot turn off a machine-wide 1.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey($@"Software\SelviTix", false))
                {
                    var value = key?.GetValue("DebugApi", 0);
                    trigger = value is int i && i != 0;
                }
            }
            if (trigger)
            {
                // Without this window m_logWindow stays null and every Log and LogFmt call in the
                // class does nothing.
                m_logWindow = new LogWindow(Path.Combine(m_moduleController.Configuration.ErrorLogPath, "IMC.log"), true);
                Log("IMC2 Log started");
                Log(m_moduleController.Configuration.ProgramName + " " + m_moduleController.Configuration.VersionText);
            }

            // Alter output type via registry (REG_SZ, RemFFType) in
            // HKEY_CURRENT_USER\SOFTWARE\SelviTix\<ProgramKey>\Var to affect current user
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey($@"Software\SelviTix\{SuiteProps.Configuration.ProgramKey}\Var", false))
            {
                // A missing key, a non-string value (the as cast gives null) or text that does not
                // parse as an OutputType leaves the configured output type unchanged.
                if (key != null && Enum.TryParse(key.GetValue("RemFFType") as string, out OutputType outputType))
                {
                    m_remSettings.GeneralRemSettings.FFSpeakerSettings.OutputType = outputType;
                }
            }

            // With no REM hardware both fields are null, and Activate then refuses every command
            // that needs the device.
            m_hardware = moduleController.GetHardware(ModuleId.Rem);
            m_hardwareDevice = m_hardware?.Device;
            // Published for internal helpers and cleared again in Shutdown.
            Current = this;

            m_signals = new List<SignalProperty>();
            // Every TSignalType whose mapped SignalType is not None is advertised, each with the
            // same fixed range of 125–12500 Hz and 30–90 dB SPL. The same list is returned by
            // GetSignalProperties and serves as the whitelist in SetMeasurementConditions.
            foreach (TSignalType type in Enum.GetValues(typeof(TSignalType)))
            {
                var signal = type.ToSignal();
                if (signal != SignalType.None)
                {
                    m_signals.Add(new SignalProperty
                    {
                        SignalType = type,
                        SignalName = signal.ToString(),
                        FrequencyMin = 125,
                        FrequencyMax = 12500,
                        LevelSplMin = 30,
                        LevelSplMax = 90
                    });
                }
            }

            // The data store works on the same core instance, so results it collects come from the
            // measurements this class starts.
            m_data = new ImcData(m_moduleController, m_remCore);
        }

        /// <summary>
        /// Running Shutdown from the finalizer also deactivates the hardware and asks the module
        /// controller to close the application.
        /// </summary>
        ~ImcControl()
        {
            Shutdown();
        }

        internal static ImcControl Current { get; private set; }

        internal IRemCore RemCore
        {
            get { return m_remCore; }
        }

        private ILevelRegulator LevelRegulator
        {
            get { return m_remCore.LevelRegulator; }
        }

        private IProbeResponseCalibrator TubeCalibrator
        {
            get { return m_remCore.ProbeResponseCalibrator; }
        }

        private IOpenFitControl OpenFitControl
        {
            get { return m_remCore.OpenFitControl; }
        }

        private IMpoControl MpoControl
        {
            get { return m_remCore.MpoControl; }
        }

        internal ImcData ImcData
        {
            get { return m_data; }
        }

        private bool IsRunning
        {
            get { return m_remCore.IsRunning; }
        }

        private bool IsCalibrating
        {
            get { return m_remCore.IsRunning && TubeCalibrator.State == TubeCalibratorState.Calibrating; }
        }

        /// <summary>
        /// Set once SetShowModule brings up the interactive UI. While it is true, most commands
        /// return SystemError and every core event handler returns at once, so the UI owns the
        /// core.
        /// </summary>
        internal bool IsUiMode { get; set; }

        /// <summary>
        /// Sends heartbeat notification to the host and checks exceptions.
        /// </summary>
        /// <returns>Returns true if successful; false if the heartbeats invokation fails, indicating communication issues.</returns>
        private bool SendHeartbeat()
        {
            // Any exception thrown by a host handler is swallowed here; the method then logs,
            // shuts everything down and returns false so the timer is not armed again.
            try
            {
                // The lock keeps the heartbeat from running at the same time as the other host
                // events raised under lock(this).
                lock (this)
                {
                    Heartbeat?.Invoke();
                    return true;
                }
            }
            catch
            {
                // should not throw anymore
            }
            Log("Hearbeat exception, exiting");
            Shutdown();
            return false;
        }

        /// <summary>
        /// The timer is one-shot (period -1) and is armed again only after a successful send, so
        /// beats never overlap. If a send takes one second, the next beat starts about five seconds
        /// after the previous one began.
        /// </summary>
        private void HeartbeatHandler(object state)
        {
            if (SendHeartbeat())
            {
                // Null-conditional because StartHeartbeats(false) may already have dropped the
                // timer.
                m_heartbeaTimer?.Change(HEARTBEAT_INTERVAL, -1);
            }
        }

        private bool IsEarsideEnabled(Earside earside)
        {
            // With both ears selected, every side counts as enabled; with Left selected, only Left
            // does.
            return m_earside.IsDualSide() || m_earside == earside;
        }

        /// <summary>
        /// Whether the current test id requires measurement to end after tube delay time has elapsed.
        /// </summary>
        private bool IsAutoStop
        {
            // StartMeasurement passes this as autoStop, so an MPO run continues until
            // StopMeasurement or an error stops the core.
            get { return m_testId != TestId.MPO; }
        }

        private bool IsPercentileEnabled
        {
            // Percentiles are off in UI mode, for MPO tests and while tube calibration is active;
            // the same flag decides whether SendData requests and fills percentile values.
            get { return !IsUiMode && m_testId != TestId.MPO && !TubeCalibrator.IsActive; }
        }

        /// <summary>
        /// Feeds every peak frame into the percentile processor so that later stable curves can
        /// carry percentile values. The processor is created in Activate before these core events
        /// are subscribed.
        /// </summary>
        private void OnPeakData(Earside earside, ProbePoint[] points)
        {
            if (IsUiMode)
            {
                return;
            }

            if (IsPercentileEnabled)
            {
                m_percentileProcessor.Process(earside, points);
            }
        }

        private bool CanSendData
        {
            // Stable curves are withheld in UI mode, during MPO tests (whose curves come through
            // OnMpoData instead) and while the probe placement guide is active.
            get { return !IsUiMode && m_testId != TestId.MPO && m_probeGuide?.IsActive != true; }
        }

        /// <summary>
        /// Called when data points have stabilized and ready for post-processing and transmission.
        /// Updates percentile data if available and initiates the data-send process.
        /// </summary>
        /// <param name="earside">The left or right ear side</param>
        /// <param name="points">Array of probe measurement points</param>
        private void OnStableData(Earside earside, ProbePoint[] points)
        {
            if (CanSendData)
            {
                SendData(earside, points);
            }
        }

        /// <summary>
        /// Called when MPO meter provides measurement data ready for processing.
        /// Forwards the data to the SendData method for transmission.
        /// </summary>
        /// <param name="earside">Specifies whether data is from left or right earside</param>
        /// <param name="points">Collection of probe measurement points containing the test data</param>
        private void OnMpoData(Earside earside, ProbePoint[] points)
        {
            // Bypasses CanSendData, so MPO curves reach SendData even though MPO is excluded from
            // the stable-data path; SendData still drops them in UI mode.
            SendData(earside, points);
        }


        /// <summary>
        /// Prepares and sends measurement data to the host via events.
        /// </summary>
        /// <param name="earside">Indicates whether the measurement is from left or right ear side</param>
        /// <param name="points">Array of probe point measurements containing frequency and sound pressure level data</param>
        private void SendData(Earside earside, ProbePoint[] points)
        {
            if (IsUiMode)
            {
                return;
            }

            if (points == null)
            {
                return;
            }

            // The conditions sent back echo the stored signal type and a fixed mode, microphone
            // position, output and transducer. For a microphone signal the level is the core's
            // reference level; otherwise the core level is rounded away from zero before the int
            // cast, so 64.5 becomes 65 and 64.4 becomes 64.
            var conditions = new MeasurementConditions
            {
                Side = earside.ToTSide(),
                Date = DateTime.Now,
                MeasurementIdentification = m_measurementIdentification,
                MeasurementMode = TMeasurementMode.PostframeMPO,
                ReferenceMicrophonePostion = TReferenceMicrophonePosition.ProbeTubeTip,
                SignalType = m_measurementConditions.SignalType,
                SignalOutput = TSignalOutput.OutputSPL,
                TransducerType = TTransducerType.Insert,
                SignalLevel = (int)(m_measurementConditions.SignalType.ToSignal().IsMicrophone() ? m_remCore.ReferenceLevel : Math.Round(m_remCore.Level, MidpointRounding.AwayFromZero)),
                Percentiles = IsPercentileEnabled ? m_percentileProcessor.Percentages?.ToArray() : null
            };

            var probes = ToMeasurementPoints(points);

            // SetPercentiles fills values only while the processor is already active. Setting it
            // active afterwards means a curve sent while it was inactive (as after StopMeasurement
            // or a tube calibration start) carries no percentiles, and the following curves do.
            if (IsPercentileEnabled)
            {
                SetPercentiles(probes, earside);
                m_percentileProcessor.IsActive = true;
            }

            // The lock serializes this callback with the heartbeat and the other host events.
            lock (this)
            {
                NewCurveReady?.Invoke(probes, conditions, string.Empty);
            }
        }


        /// <summary>
        /// Applies percentile values to the specified measurement points for a given earside.
        /// </summary>
        /// <param name="points">The collection of measurement points to update with percentile values.</param>
        /// <param name="earside">The earside for which to retrieve and apply percentiles.</param>
        private void SetPercentiles(IList<MeasurementPoint> points, Earside earside)
        {
            // Entry i of the per-ear percentile array fills point i, with up to three values going
            // into Percentile1 to Percentile3. For example, an OutputPercentiles of {40.2, 55.0}
            // sets Percentile1 to 40.2 and Percentile2 to 55.0, and leaves Percentile3 untouched.
            if (m_percentileProcessor.IsActive)
            {
                var percentiles = m_percentileProcessor.GetPercentiles(earside);
                // No percentiles yet for this ear leaves the points without values instead of
                // failing.
                if (percentiles == null)
                {
                    return;
                }

                for (int index = 0; index < percentiles.Length; index++)
                {
                    double[] output = percentiles[index].OutputPercentiles;
                    if (output.Length > 0)
                    {
                        points[index].Percentile1 = (decimal)output[0];
                    }
                    if (percentiles[index].OutputPercentiles.Length > 1)
                    {
                        points[index].Percentile2 = (decimal)output[1];
                    }
                    if (percentiles[index].OutputPercentiles.Length > 2)
                    {
                        points[index].Percentile3 = (decimal)output[2];
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to the core stopping and to a probe level overrun. A stop reports
        /// MeasurementEnded unless an open-fit or tube calibration was running, and stores the
        /// result only for ordinary measurements that produced one.
        /// </summary>
        private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (IsUiMode)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(IRemCore.IsRunning):
                    // Only the change to not running matters; the start of a run is ignored.
                    if (m_remCore.IsRunning)
                    {
                        break;
                    }
                    if (!m_isCalibratingOpenFit && !TubeCalibrator.IsActive)
                    {
                        Log("Measurement ended");
                        lock (this)
                        {
                            // The text is the SII JSON from GetMeasurementText, or empty when that
                            // returns null.
                            MeasurementEnded?.Invoke(GetMeasurementText() ?? string.Empty);
                        }
                    }
                    // Tube calibrations and MPO runs are not stored here (MPO curves are saved in
                    // OnMpoFinished), and neither is a stop without a ready result.
                    if (TubeCalibrator.IsActive || MpoControl.IsActive || !m_remCore.IsResultReady)
                    {
                        break;
                    }
                    // Marshalled to the module controller's dispatcher like the other data
                    // additions; the stored entry uses the test, ear selection and index that were
                    // current when the run started.
                    Invoke(() => m_data.Add(m_testId, m_earside, m_measurementIndex));
                    break;
                // Any change notification for this property reports MaxOutputExceeded and stops
                // the core, whatever the new value is.
                case nameof(IRemCore.IsProbeLevelLimitExceeded):
                    lock (this)
                    {
                        Log("Maximum output level exceeded!");
                        SendErrorOccurred(IMCErrorType.MaxOutputExceeded);
                    }
                    m_remCore.Stop();
                    break;
            }
        }

        private string GetMeasurementText()
        {
            // Only the open-fit, open-fit unaided, ear plug and hearing aid tests produce SII
            // text; every other test returns null.
            if (m_testId != TestId.OpenFit && m_testId != TestId.OpenFitUnaided && m_testId != TestId.EarPlug && m_testId != TestId.HearingAid)
            {
                return null;
            }
            // Index 0 holds the left ear and index 1 the right ear, matching the layout of the two
            // SII fields.
            Span<double?> siis = stackalloc double?[2];
            siis[0] = m_data.CalculateSII(Earside.Left);
            siis[1] = m_data.CalculateSII(Earside.Right);
            if (!siis[0].HasValue && !siis[1].HasValue)
            {
                return null;
            }
            // Open-fit results go to m_reurSII and the other two tests to m_rearSII, so each field
            // keeps its last value per ear across tests.
            switch (m_testId)
            {
                case TestId.OpenFit:
                case TestId.OpenFitUnaided:
                    SaveSii(siis, ref m_reurSII);
                    break;
                default:
                    SaveSii(siis, ref m_rearSII);
                    break;
            }
            // Both fields are merged into one object. For example, after an open-fit run gives
            // left 0.4 and a later hearing aid run gives right 0.7, the JSON carries m_reurSII
            // left 0.4 and m_rearSII right 0.7. A field that is still null contributes null for
            // both ears.
            var imcSii = new ImcSII();
            for (int i = 0; i < 2; i++)
            {
                imcSii.Set(i.ToEarside(), m_rearSII?[i], m_reurSII?[i]);
            }
            return JsonTools.SaveText(imcSii, JsonTools.Flags.None);
        }

        /// <summary>
        /// Turns level regulation failures into host errors. Only ErrorState is handled; State
        /// changes and any other error state pass through silently.
        /// </summary>
        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (IsUiMode)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(LevelRegulator.State):
                    break;
                case nameof(LevelRegulator.ErrorState):
                    switch (LevelRegulator.ErrorState)
                    {
                        // These three failures stop the core first and then report Regulation with
                        // the regulator's own error text.
                        case RegulationErrorState.TooMuchNoise:
                        case RegulationErrorState.NotIncreasing:
                        case RegulationErrorState.CannotReachLevel:
                            m_remCore.Stop();
                            SendErrorOccurred(IMCErrorType.Regulation, LevelRegulator.ErrorText);
                            break;
                        // An overload of the probe is reported as exceeded output, before
                        // stopping.
                        case RegulationErrorState.ProbeLimitOverload:
                            SendErrorOccurred(IMCErrorType.MaxOutputExceeded);
                            m_remCore.Stop();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps calibrator outcomes to TubeCalibrationEnded. Success sends empty text, Failure
        /// sends a message and also an error, and both deactivate the calibrator afterwards.
        /// </summary>
        private void OnTubeCalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (IsUiMode)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(TubeCalibrator.LeftCalibration):
                case nameof(TubeCalibrator.RightCalibration):
                    break;
                case nameof(TubeCalibrator.State):
                    {
                        TubeCalibratorState state = TubeCalibrator.State;
                        switch (state)
                        {
                            case TubeCalibratorState.Calibrating:
                                break;
                            case TubeCalibratorState.Success:
                                lock (this)
                                {
                                    TubeCalibrationEnded?.Invoke(TubeCalibrator.Earside.ToTSide(), string.Empty);
                                }
                                Log("Tube calibration stopped: Success");
                                TubeCalibrator.Deactivate();
                                break;
                            case TubeCalibratorState.Failure:
                                lock (this)
                                {
                                    var result = "Failed";
                                    // -1 means no specific probe is blamed. Otherwise the text
                                    // becomes, for example, "Failed, Probe: " followed by the
                                    // value's enum name.
                                    if ((int)TubeCalibrator.InvalidCalibration != -1)
                                    {
                                        result += $", Probe: {TubeCalibrator.InvalidCalibration}";
                                    }
                                    TubeCalibrationEnded?.Invoke(TubeCalibrator.Earside.ToTSide(), result);
                                    SendErrorOccurred(IMCErrorType.Calibration, result);
                                }
                                Log($"Tube calibration stopped: Fail ({TubeCalibrator.InvalidCalibration})");
                                TubeCalibrator.Deactivate();
                                break;
                            case TubeCalibratorState.Cancelled:
                                lock (this)
                                {
                                    // Cancelled notifies only while the calibrator is still
                                    // active, and unlike Success and Failure it does not
                                    // deactivate it.
                                    if (TubeCalibrator.IsActive)
                                    {
                                        TubeCalibrationEnded?.Invoke(TubeCalibrator.Earside.ToTSide(), "Cancelled");
                                    }
                                    Log("Tube calibration stopped: Cancelled");
                                }
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the REM calibration protocol.
        /// </summary>
        /// <param name="protocolNo">
        /// The protocol number to configure:
        /// <list type="bullet">
        ///     <item>AIM (0)</item>
        ///     <item>Full Range Calibration (1)</item>
        ///     <item>Probe Level Verification (2)</item>
        /// </list>
        /// </param>
        /// <returns>The operation result status</returns>
        public IMC2RetParam SetProtocolNo(IMC2CmdParamProtocolNo protocolNo)
        {
            // Only ProbeLevelVerification is accepted; AIM and FullRangeCalibration get
            // InputError, and values outside the enum throw.
            Log(LogFmt(protocolNo));
            switch (protocolNo)
            {
                case IMC2CmdParamProtocolNo.AIM:
                    return IMC2RetParam.InputError;
                case IMC2CmdParamProtocolNo.FullRangeCalibration:
                    return IMC2RetParam.InputError;
                case IMC2CmdParamProtocolNo.ProbeLevelVerification:
                    return IMC2RetParam.OK;
                default:
                    throw new ArgumentOutOfRangeException(nameof(protocolNo), protocolNo, null);
            }
        }

        /// <summary>
        /// Always stops the core first. A visible show mode starts heartbeats and, if the REM
        /// module exists and the UI opens, hands the core to the UI. Minimized reports success only
        /// when no UI is showing.
        /// </summary>
        private bool SetShowModuleEx(ShowModuleEX data)
        {
            m_remCore.Stop();
            switch (data.ShowMode)
            {
                case ShowMode.Normal:
                case ShowMode.Maximized:
                case ShowMode.PreferDialog:
                    // Already in UI mode counts as success without doing anything further.
                    if (IsUiMode)
                    {
                        return true;
                    }
                    StartHeartbeats();
                    if (m_moduleController.GetModuleIfAvailable(ModuleId.Rem) != null)
                    {
                        StartHeartbeats();
                        m_remCore.Stop();
                        if (m_moduleController.ShowUI())
                        {
                            // Drops the IMC event handlers so the UI drives the core alone, but
                            // keeps the device open for the UI to use.
                            Deactivate(true);
                            m_moduleController.SelectedModule = m_moduleController.ShownModules.FirstOrDefault(m => m.ModuleId == ModuleId.Rem);
                            IsUiMode = true;
                            return true;
                        }
                    }
                    else
                    {
                        Log("Cannot initialize UI");
                    }
                    // Reached when the module is missing or ShowUI fails; the caller then answers
                    // SystemError.
                    IsUiMode = false;
                    return false;
                case ShowMode.Minimized:
                    // Once the UI has been shown, it cannot be minimized through this command.
                    return !IsUiMode;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs SetShowModuleEx on the controller's thread, and reports Normal as the display mode
        /// exactly when UI mode ended up on.
        /// </summary>
        public IMC2RetParam SetShowModule(ShowModuleEX data, out ShowModule returnValue)
        {
            Log(LogFmt(data.ShowMode));

            // run on SelviTix thread
            if (!m_moduleController.CheckAccess())
            {
                // The delegate form of Invoke returns the boxed bool result of SetShowModuleEx.
                bool success = (bool)Invoke(new Func<ShowModuleEX, bool>(SetShowModuleEx), data);
                returnValue = new ShowModule { DisplayMode = IsUiMode ? ShowMode.Normal : ShowMode.Minimized };
                return success ? IMC2RetParam.OK : IMC2RetParam.SystemError;
            }

            bool result = SetShowModuleEx(data);
            returnValue = new ShowModule { DisplayMode = IsUiMode ? ShowMode.Normal : ShowMode.Minimized };
            return result ? IMC2RetParam.OK : IMC2RetParam.SystemError;
        }

        public IMC2RetParam GetCouplerCodes(out CouplerCodes couplerCodes)
        {
            Log();
            // The probe tube is the only coupler advertised.
            couplerCodes = new CouplerCodes
            {
                Codes = new List<TCouplerType>
                {
                    TCouplerType.ProbeTube
                }
            };
            return IMC2RetParam.OK;
        }

        public IMC2RetParam GetMeasurementTypes(out MeasurementTypes measurementTypes)
        {
            Log();
            // A fixed list; it does not depend on the hardware or on the signals found in the
            // constructor.
            measurementTypes.MeasTypes = new List<TMeasurementType>
            {
                TMeasurementType.EarMold,
                TMeasurementType.EarPlug,
                TMeasurementType.HearingAid,
                TMeasurementType.OmniShield,
                TMeasurementType.OpenFit,
                TMeasurementType.PostFrameMPO,
                TMeasurementType.RealEar
            };
            return IMC2RetParam.OK;
        }

        public IMC2RetParam GetUnaveragedData(out IEnumerable<IEnumerable<MeasurementPoint>> unaveragedData)
        {
            Log();
            // Unaveraged data is not provided: the host gets null with InputError.
            unaveragedData = null;
            return IMC2RetParam.InputError;
        }

        public IMC2RetParam GetTargetCurve(out TargetCurve targetCurve)
        {
            Log();
            targetCurve = new TargetCurve();
            return IMC2RetParam.InputError;
        }

        /// <summary>
        /// Converts the host's limit points to probe points sorted by ascending frequency. A single
        /// point at 0 Hz is a broadband limit: its Input, for example 110, becomes the regulator's
        /// ProbeLimit and the per-frequency limits are cleared. Any other set replaces the
        /// per-frequency limits and removes the broadband one.
        /// </summary>
        public IMC2RetParam SetMaxSoundLevel(SoundLevel data, out string returnValue)
        {
            Log();
            ProbePoint[] points = null;
            Earside earside = data.Side.ToEarside();
            // Null MeasurePoints leave points null, which clears both the broadband and the
            // per-frequency limits in the else branch.
            if (data.MeasurePoints != null)
            {
                points = data.MeasurePoints.Select(p => new ProbePoint(p.Frequency, (double)p.Input, (double)p.Output)).OrderBy(p => p.Frequency).ToArray();
            }
            if (points != null && points.Length == 1 && points[0].Frequency == 0)
            {
                m_remCore.LevelRegulator.ProbeLimit = points[0].Input;
                m_remCore.SetProbeLevelLimits(earside, null);
            }
            else
            {
                m_remCore.LevelRegulator.ProbeLimit = null;
                m_remCore.SetProbeLevelLimits(earside, points);
            }
            returnValue = null;
            // Logs the lowest Output value among the points, or "not set" when there are none.
            Log($"MaxLevel: {(points == null || points.Length == 0 ? "not set" : $"{points.Min(p => p.Output)}")}");
            return IMC2RetParam.OK;
        }

        /// <summary>
        /// Sets test signal parameters and measurement condition of local test instance to be used with IMC module.
        /// </summary>
        /// <param name="mc">Input parameters</param>
        /// <returns>IMC2RetParam.OK on success; otherwise error.</returns>
        public IMC2RetParam SetMeasurementConditions(ref MeasurementConditions mc)
        {
            // result collects InputError for any field that had to be corrected, while softError
            // marks the corrections after which the core is left unconfigured and m_status becomes
            // InputError.
            var result = IMC2RetParam.OK;

            // This local Log shadows the member and adds a leading space; the direct member calls
            // below use this.Log explicitly.
            void Log(string s, params object[] args)
            {
                this.Log(LogFmt($" {s}", args));
            }

            void LogResult(object s)
            {
                this.Log($"    ->{s}");
            }

            // UI mode is rejected before any marshalling or activation.
            if (IsUiMode)
            {
                this.Log("UI is active!");
                return IMC2RetParam.SystemError;
            }

            // run on SelviTix thread
            if (!m_moduleController.CheckAccess())
            {
                // A ref parameter cannot be captured by a lambda, so a copy is passed through the
                // dispatcher and copied back so the host still sees the corrections.
                var condition = mc;
                Invoke(() => result = SetMeasurementConditions(ref condition));
                mc = condition;
                return result;
            }

            this.Log();

            // Activation opens the hardware lazily; no device or a simulated one yields
            // SystemBusy.
            if (!Activate())
            {
                return IMC2RetParam.SystemBusy;
            }
            if (IsRunning)
            {
                Log("Is running!");
                return IMC2RetParam.Busy;
            }
            // An open probe guide is closed (which also stops the core) before new conditions take
            // effect.
            if (m_probeGuide != null)
            {
                CloseProbeGuide();
            }

            bool softError = false;

            // The stored conditions supply the side, signal type and level basis for later starts
            // and for every curve sent back.
            m_measurementConditions = mc;

            Log("Side", mc.Side);
            // Out-of-range sides make the stored conditions fall back to BothAtOnce without
            // flagging an input error.
            if (mc.Side is < TSide.Left or > TSide.BothAtOnce)
            {
                m_measurementConditions.Side = TSide.BothAtOnce;
            }
            m_earside = m_measurementConditions.Side.ToEarside();
            LogResult(mc.Side);

            Log("CouplerAdapter", mc.CouplerAdapter);
            // Only Unknown is accepted; any other adapter is reset to Unknown and flagged.
            if (mc.CouplerAdapter != TCouplerAdapter.Unknown)
            {
                mc.CouplerAdapter = TCouplerAdapter.Unknown;
                result = IMC2RetParam.InputError;
            }
            LogResult(mc.CouplerAdapter);

            Log("CouplerType", mc.CouplerType);
            // Unknown, probe tube and probe mic pass; any other coupler is reported back as
            // ProbeMic with InputError.
            switch (mc.CouplerType)
            {
                case TCouplerType.Unknown:
                case TCouplerType.ProbeTube:
                case TCouplerType.ProbeMic:
                    break;
                default:
                    mc.CouplerType = TCouplerType.ProbeMic;
                    result = IMC2RetParam.InputError;
                    break;
            }
            LogResult(mc.CouplerType);

            // Set test identification
            Log("MeasurementIdentification", mc.MeasurementIdentification);
            m_testId = mc.MeasurementIdentification.ToTestId();
            // An unrecognized identification still sets the test to EarPlug, but as a soft error
            // it blocks core setup and later starts.
            if (m_testId == TestId.None)
            {
                mc.MeasurementIdentification = TMeasurementIdentification.Unknown;
                m_testId = TestId.EarPlug;
                result = IMC2RetParam.InputError;
                softError = true;
            }
            m_measurementIdentification = mc.MeasurementIdentification;
            LogResult(mc.MeasurementIdentification);

            // Set measurement mode correctly based on hardware configuration.
            Log("MeasurementMode", mc.MeasurementMode);
            // Undefined silently becomes PostframeMPO; any other mode is a soft error.
            switch (mc.MeasurementMode)
            {
                case TMeasurementMode.Undefined:
                    mc.MeasurementMode = TMeasurementMode.PostframeMPO;
                    break;
                case TMeasurementMode.PostframeMPO:
                    break;
                default:
                    mc.MeasurementMode = TMeasurementMode.PostframeMPO;
                    result = IMC2RetParam.InputError;
                    softError = true;
                    break;
            }
            LogResult(mc.MeasurementMode);

            // Set measurement resolution
            Log("MeasurementResolution", mc.MeasurementResolution);
            // Undefined silently becomes FullOctave; the value is later turned into the core's
            // octave band divider.
            switch (mc.MeasurementResolution)
            {
                case TMeasurementResolution.Undefined:
                    mc.MeasurementResolution = TMeasurementResolution.FullOctave;
                    break;
                case TMeasurementResolution.FullOctave:
                case TMeasurementResolution._13_of_Octave:
                case TMeasurementResolution._14_of_Octave:
                case TMeasurementResolution._18_of_Octave:
                    break;
                default:
                    mc.MeasurementResolution = TMeasurementResolution.FullOctave;
                    result = IMC2RetParam.InputError;
                    break;
            }
            LogResult(mc.MeasurementResolution);

            Log("ReferenceMicrophonePostion", mc.ReferenceMicrophonePostion);
            // Undefined and External are both silently changed to ProbeTubeTip; other values are
            // flagged.
            switch (mc.ReferenceMicrophonePostion)
            {
                case TReferenceMicrophonePosition.Undefined:
                case TReferenceMicrophonePosition.External:
                    mc.ReferenceMicrophonePostion = TReferenceMicrophonePosition.ProbeTubeTip;
                    break;
                case TReferenceMicrophonePosition.ProbeTubeTip:
                    break;
                default:
                    mc.ReferenceMicrophonePostion = TReferenceMicrophonePosition.ProbeTubeTip;
                    result = IMC2RetParam.InputError;
                    break;
            }
            LogResult(mc.ReferenceMicrophonePostion);

            Log("SignalOutput", mc.SignalOutput);
            // Undefined silently becomes OutputSPL; any other output is a soft error.
            switch (mc.SignalOutput)
            {
                case TSignalOutput.Undefined:
                    mc.SignalOutput = TSignalOutput.OutputSPL;
                    break;
                case TSignalOutput.OutputSPL:
                    break;
                default:
                    mc.SignalOutput = TSignalOutput.OutputSPL;
                    result = IMC2RetParam.InputError;
                    softError = true;
                    break;
            }
            LogResult(mc.SignalOutput);

            Log("TransducerType", mc.TransducerType);
            // Mic is silently changed to Insert, Insert passes, and anything else is flagged.
            switch (mc.TransducerType)
            {
                case TTransducerType.Mic:
                    mc.TransducerType = TTransducerType.Insert;
                    break;
                case TTransducerType.Insert:
                    break;
                default:
                    mc.TransducerType = TTransducerType.Insert;
                    result = IMC2RetParam.InputError;
                    break;
            }
            LogResult(mc.TransducerType);

            Log("SignalType", mc.SignalType);
            var signalType = SignalType.None;

            TSignalType imcSignalType = mc.SignalType;

            // MPO tests always use OutputPressure, whatever signal the host asked for.
            if (m_testId == TestId.MPO)
            {
                // fixed value as per specification
                imcSignalType = TSignalType.OutputPressure;
            }

            // The signal must be in the advertised list; if it is not, signalType stays None and
            // the core later receives None.
            if (m_signals.Any(n => n.SignalType == imcSignalType))
            {
                signalType = imcSignalType.ToSignal();
                if (signalType == SignalType.None)
                {
                    // unexpected case, set default.
                    imcSignalType = TSignalType.Burst;
                }
            }
            else
            {
                // unsupported signal type, test may not work properly.
                imcSignalType = TSignalType.Burst;
            }

            // Burst here, whether set as the fallback above or requested by the host, makes the
            // reply say MaleVoice with InputError.
            if (imcSignalType == TSignalType.Burst)
            {
                mc.SignalType = TSignalType.MaleVoice;
                result = IMC2RetParam.InputError;
            }
            LogResult(mc.SignalType);

            Log("AveragingTime", mc.AveragingTime);
            Log("AveragingType", mc.AveragingType);
            // Both exponential modes collapse to MeanOfExp; linear, peak hold and unknown-or-peak
            // pass unchanged, and other values are flagged.
            switch (mc.AveragingType)
            {
                case TAveragingType.MeanOfExp:
                case TAveragingType.StandardExpAveraging:
                    mc.AveragingType = TAveragingType.MeanOfExp;
                    break;
                case TAveragingType.LinearAveraging:
                case TAveragingType.PeakHold:
                case TAveragingType.UnknownOrPeak:
                    break;
                default:
                    mc.AveragingType = TAveragingType.MeanOfExp;
                    result = IMC2RetParam.InputError;
                    break;
            }
            LogResult(mc.AveragingType);

            

            // Vocal effort is applied even when a soft error skips the rest of the core setup.
            m_remCore.VocalEffort = mc.VocalEffort.ToVocalEffort();
            Log("VocalEffort", mc.VocalEffort);

            // The core is configured only when there was no soft error; ordinary input errors
            // still configure it with the corrected values.
            if (!softError)
            {
                m_remCore.TestSignal.SignalType = signalType;
                // Media signals need at least one track on the wave player; without one the core's
                // signal is cleared to None, the host is told MaleVoice, and a Media error is
                // sent.
                if (signalType.IsMedia())
                {
                    var mediaPlayer = m_remCore.TestSignal.WavePlayer;
                    if (mediaPlayer?.Tracks?.Any() != true)
                    {
                        Log($"Error: No media files for signal {signalType}");
                        mc.SignalType = TSignalType.MaleVoice;
                        m_remCore.TestSignal.SignalType = SignalType.None;
                        result = IMC2RetParam.InputError;
                        SendErrorOccurred(IMCErrorType.Media, $"No media files for signal {signalType}");
                    }
                }

                Log("Level", mc.SignalLevel);
                // The regulator's target always follows the requested level; for MPO the MPO
                // control gets the same target.
                LevelRegulator.TargetLevel = mc.SignalLevel;
                if (m_testId == TestId.MPO)
                {
                    MpoControl.TargetLevel = mc.SignalLevel;
                }

                // The host's percentages are shared by both ears; a null or empty list sets them
                // to null. The processor exists here because Activate ran above.
                for (int earside = 0; earside < (int)Earside.Both; earside++)
                {
                    if (mc.Percentiles != null && mc.Percentiles.Length > 0)
                    {
                        m_percentileProcessor.Percentages = mc.Percentiles.ToArray();
                    }
                    else
                    {
                        m_percentileProcessor.Percentages = null;
                    }
                }

                Log("SignalDuration", mc.SignalDuration);
                m_remCore.MeasurementTime = mc.SignalDuration;
                m_remCore.OctaveBands = mc.MeasurementResolution.ToOctaveDivider();
                m_remCore.AveragingMode = mc.AveragingType.ToAveragingMode();
                // Milliseconds become seconds, so 1500 gives 1.5; -1 leaves the averaging time
                // null for the core to decide.
                m_remCore.AveragingTime = mc.AveragingTime != -1 ? (double?)(mc.AveragingTime / 1000.0) : null;
                m_remCore.ProbeGainHint = m_testId.ToGainHint();
            }
            // m_status gates StartMeasurement and PerformInSituCalibration: anything but OK makes
            // them answer InputError.
            m_status = softError ? IMC2RetParam.InputError : IMC2RetParam.OK;
            this.Log(LogFmt(result, softError ? " (HardError)" : " (SoftError)"));
            return result;
        }

        public IMC2RetParam SetComment(string comment)
        {
            Log(comment);
            // The comment text goes into the data journal on the dispatcher thread, and the call
            // always answers OK.
            Invoke(() => m_data.Journal.SetText(comment));
            return IMC2RetParam.OK;
        }

        public IMC2RetParam MeasurementMode(TMeasurementCalibrationMode measurementCalibrationMode)
        {
            Log(LogFmt(measurementCalibrationMode));
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.SystemError;
            }
            // Open-fit mode needs a completed open-fit calibration when the stored signal can
            // play. Otherwise the request maps to SuppressInSituCalibration, with 0 for open fit
            // (enabling it) and 1 for any other mode.
            bool openFit = measurementCalibrationMode == TMeasurementCalibrationMode.OpenFit;
            if (openFit)
            {
                if (m_measurementConditions.SignalType.CanPlay() && !OpenFitControl.IsCalibrated)
                {
                    Log(LogFmt("OpenREM requested but not calibrated: OcerCalibrationMissing"));
                    return IMC2RetParam.OpenFitCalibrationMissing;
                }
            }
            return SuppressInSituCalibration(openFit ? 0 : 1);
        }

        public IMC2RetParam SetTargetCurve(TargetCurve targetCurve)
        {
            Log($"Not supported");
            return IMC2RetParam.InputError;
        }

        /// <summary>
        /// Maps host curve codes to data set ids; unknown codes return None, which ClearCurve
        /// skips.
        /// </summary>
        private TestId CurveTypeCodeToTestId(TCurveTypeCode code)
        {
            switch (code)
            {
                case TCurveTypeCode.EarPlug: return TestId.EarPlug.ToDataSetId();
                case TCurveTypeCode.HearingAid: return TestId.HearingAid.ToDataSetId();
                case TCurveTypeCode.EarMoldLike: return TestId.EarMold.ToDataSetId();
                case TCurveTypeCode.OpenFit: return TestId.OpenFit.ToDataSetId();
                case TCurveTypeCode.OmniShield: return TestId.OmniShield.ToDataSetId();
                case TCurveTypeCode.PostframeMPO: return TestId.MPO.ToDataSetId();
                default: return TestId.None;
            }
        }

        /// <summary>
        /// Removes all measurement data from memory if no specific curves is given, or targeted measurement only.
        /// </summary>
        /// <remarks>Once executed, elements cannot be retrieved.</remarks>
        /// <param name="clearCurves">Optional parameter defining whether to clear all or only targeted curve</param>
        /// <returns>IMC2RetParam.OK on success; IMC2RetParam.SystemError when the UI is active</returns>
        public IMC2RetParam ClearCurve(ClearCurves clearCurves)
        {
            Log();
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.SystemError;
            }
            // The lock keeps the clearing from interleaving with host callbacks raised under the
            // same lock.
            lock (this)
            {
                if (clearCurves == null)
                {
                    m_data.Clear(TestId.None, Earside.Both);
                    // Both SII fields are reset so the next MeasurementEnded text carries no
                    // values from cleared curves.
                    m_rearSII = m_reurSII = null;
                }
                else
                {
                    // Each pair clears one curve for both ears, with the pair's first item passed
                    // along to Clear, and resets the SII field that belongs to that test.
                    foreach (var p in clearCurves.Curves)
                    {
                        var id = CurveTypeCodeToTestId(p.Item2);
                        if (id == TestId.None)
                        {
                            continue;
                        }
                        m_data.Clear(id, Earside.Both, p.Item1);
                        switch (id)
                        {
                            case TestId.OpenFit:
                            case TestId.OpenFitUnaided:
                                m_reurSII = null;
                                break;
                            case TestId.EarPlug:
                            case TestId.HearingAid:
                                m_rearSII = null;
                                break;
                        }
                    }
                }
            }

            return IMC2RetParam.OK;
        }

        public IMC2RetParam ShowSide(TSide earSide)
        {
            Log(LogFmt(earSide));
            // Selecting a side to show is not supported and is always answered with InputError.
            return IMC2RetParam.InputError;
        }

        public IMC2RetParam StartTubeCalibration(ProbeCalibration probeCalibration)
        {
            // Checks run in the order UI mode, activation and running core, so each failure maps
            // to its own return code.
            Log(LogFmt(probeCalibration.Side));
            if (IsUiMode)
            {
                Log("Cannot perform, UI is active!");
                return IMC2RetParam.SystemError;
            }
            if (!Activate())
            {
                return IMC2RetParam.SystemBusy;
            }
            if (IsRunning)
            {
                return IMC2RetParam.Busy;
            }

            var earside = probeCalibration.Side.ToEarside();
            Log(LogFmt("Start tube calibration", earside));
            if (m_percentileProcessor != null)
            {
                // Percentiles are disabled for the calibration; SendData turns them on again for
                // the next measurement.
                m_percentileProcessor.IsActive = false;
            }
            // A device that is not ready still answers OK; the failure reaches the host later
            // through TubeCalibrationEnded and a NotReady error scheduled by IsReady.
            if (!IsReady(earside, text => TubeCalibrationEnded?.Invoke(earside.ToTSide(), text)))
            {
                return IMC2RetParam.OK;
            }

            TubeCalibrator.Activate();
            // Removing before adding keeps exactly one subscription, however many calibrations are
            // started.
            TubeCalibrator.PropertyChanged -= OnTubeCalibratorPropertyChanged;
            TubeCalibrator.PropertyChanged += OnTubeCalibratorPropertyChanged;
            // A start failure reports the exception message as HardStop and answers SystemError.
            if (!TubeCalibrator.Start(out var ex, earside))
            {
                SendErrorOccurred(IMCErrorType.HardStop, ex.Message);
                return IMC2RetParam.SystemError;
            }

            return IMC2RetParam.OK;
        }

        public IMC2RetParam PerformInSituCalibration(int enabled)
        {
            Log(LogFmt(enabled));
            if (IsUiMode)
            {
                Log("Cannot perform, UI is active!");
                return IMC2RetParam.SystemError;
            }
            if (!Activate())
            {
                return IMC2RetParam.SystemBusy;
            }
            if (IsRunning)
            {
                return IMC2RetParam.Busy;
            }

            // Requires conditions accepted without a soft error, like StartMeasurement does.
            if (m_status != IMC2RetParam.OK)
            {
                Log($"Cannot perform, status is {m_status}");
                return IMC2RetParam.InputError;
            }

            Log(LogFmt("Start Open Fit calibration", enabled));

            if (!IsReady(m_earside, text => InSituCalibrationEnded?.Invoke(text)))
            {
                return IMC2RetParam.OK;
            }

            // A nonzero value activates open-fit control and starts a calibration run; zero only
            // deactivates open-fit control and answers OK.
            bool start = enabled != 0;
            OpenFitControl.IsActive = start;
            if (start)
            {
                // The old calibration is cleared and the flag is set before the start, so the
                // coming stop of the core does not raise MeasurementEnded.
                OpenFitControl.ClearCalibration();
                m_isCalibratingOpenFit = true;
                m_remCore.ProcessRms = true;
                // The calibration runs with autoStop on the side from the stored conditions.
                if (!StartRemCore(true, m_measurementConditions.Side.ToEarside()))
                {
                    return IMC2RetParam.SystemError;
                }
            }
            return IMC2RetParam.OK;
        }

        private bool StartRemCore(bool autoStop, Earside earside)
        {
            // The test signal is reset before every start made through this helper, for both
            // measurements and open-fit calibration.
            m_remCore.TestSignal.Reset();
            if (!m_remCore.Start(out var ex, autoStop, earside))
            {
                SendErrorOccurred(IMCErrorType.HardStop, ex.Message);
                return false;
            }
            return true;
        }

        public IMC2RetParam SuppressInSituCalibration(int suppress)
        {
            Log(LogFmt(suppress));
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.SystemError;
            }
            if (!Activate())
            {
                return IMC2RetParam.SystemBusy;
            }

            // Zero activates open-fit processing and any other value deactivates it; unlike the
            // start commands, this does not check whether the core is running.
            OpenFitControl.IsActive = suppress == 0;
            return IMC2RetParam.OK;
        }

        /// <summary>
        /// Mirrors the open-fit calibrating state into m_isCalibratingOpenFit and tells the host,
        /// with null text, when calibration ends.
        /// </summary>
        private void OnOpenFitPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsUiMode)
            {
                return;
            }

            if (e.PropertyName == nameof(OpenFitControl.IsCalibrating))
            {
                if (!OpenFitControl.IsCalibrating)
                {
                    m_isCalibratingOpenFit = false;
                    lock (this)
                    {
                        InSituCalibrationEnded?.Invoke(null);
                    }
                    Log("Open Fit calibration ended");
                }
                else
                {
                    m_isCalibratingOpenFit = true;
                }
            }
        }

        /// <summary>
        /// Does nothing when already active. Otherwise it opens the device, creates a new
        /// percentile processor, activates the core, subscribes to the core events, pushes the
        /// initial probe state and opens a telemetry run.
        /// </summary>
        private bool Activate()
        {
            if (m_isActive == true)
            {
                return true;
            }

            Log();

            // A missing or simulated device marks the instance inactive, so every hardware command
            // answers SystemBusy.
            if (m_hardwareDevice == null || m_hardwareDevice.IsSimulated)
            {
                m_isActive = false;
                return false;
            }

            Log("Device: " + m_hardware.Name);

            // Resets the telemetry repeat filter in SendErrorOccurred, so the next error of any
            // type other than Internal is reported to telemetry.
            m_previousErrorType = IMCErrorType.Internal;

            try
            {
                if (!m_hardwareDevice.IsOpen)
                    m_hardwareDevice.Open(false);

                // A failed open returns without touching m_isActive, so the next command tries
                // again.
                if (!m_hardwareDevice.IsOpen)
                    return false;

                // A new processor is created on every activation, which discards percentile data
                // from earlier sessions.
                m_percentileProcessor = new PercentileProcessor();
                m_remCore.Activate();

                m_remCore.PropertyChanged += OnRemCorePropertyChanged;
                m_remCore.OnPeakData += OnPeakData;
                m_remCore.OnStableData += OnStableData;
                m_remCore.MpoControl.Finished += OnMpoFinished;
                m_remCore.MpoControl.DataAvailable += OnMpoData;

                m_remCore.LevelRegulator.PropertyChanged += OnLevelRegulatorPropertyChanged;
                m_remCore.OpenFitControl.PropertyChanged += OnOpenFitPropertyChanged;

                // Any exception after this point still ends in m_isActive being set to false
                // below.
                m_isActive = true;

                m_hardwareDevice.DeviceError += OnHardwareError;

                if (m_remCore.ProbeStateMonitor != null)
                {
                    // The host receives each ear's current probe state at once, before any change
                    // events arrive.
                    for (int side = 0; side < (int)Earside.Both; side++)
                    {
                        OnProbeMonitorStateChanged(IRemProbeStateMonitor.StateChange.Initial, side.ToEarside(), m_remCore.ProbeStateMonitor);
                    }
                    m_remCore.ProbeStateMonitor.StateChanged += OnProbeMonitorStateChanged;
                }

                m_telemetryControl?.EventStart("IMCRun", null, new List<(string, object)>
                {
                    ("Hardware", m_hardware.Id)
                });

                return true;
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                // The failure is reported as a Media error from a one-shot timer about 5 ms later,
                // rather than from inside this call.
                _ = new Timer(_ =>
                {
                    ErrorOccurred(IMCErrorType.Media, ex.ToString());
                }, null, 5, -1);
            }
            m_isActive = false;
            return false;
        }

        /// <summary>
        /// Only an active instance is torn down. The core is stopped and deactivated, the probe
        /// monitor, device error, data, MPO, regulator and open-fit handlers are removed, and
        /// unless keepHardware is set the device is closed and disposed.
        /// </summary>
        private void Deactivate(bool keepHardware = false)
        {
            if (m_isActive != true)
            {
                return;
            }

            Log();
            try
            {
                m_remCore.Stop();
                var monitor = m_remCore.ProbeStateMonitor;
                if (monitor != null)
                {
                    monitor.StateChanged -= OnProbeMonitorStateChanged;
                }
                m_hardwareDevice.DeviceError -= OnHardwareError;

                m_remCore.OnPeakData -= OnPeakData;
                m_remCore.OnStableData -= OnStableData;
                m_remCore.MpoControl.Finished -= OnMpoFinished;
                m_remCore.MpoControl.DataAvailable -= OnMpoData;

                m_remCore.LevelRegulator.PropertyChanged -= OnLevelRegulatorPropertyChanged;
                m_remCore.OpenFitControl.PropertyChanged -= OnOpenFitPropertyChanged;

                m_remCore.Deactivate();
                // The switch to UI mode passes keepHardware so the UI can use the device that is
                // already open.
                if (!keepHardware)
                {
                    (m_hardwareDevice as BaseHardwareDevice)?.Close();
                    (m_hardwareDevice as IDisposable)?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            // The telemetry run is ended even if the teardown threw.
            m_telemetryControl?.EventEnd("IMCRun");

            m_isActive = false;
        }

        public IMC2RetParam PrepareSystem(PrepareSystem prepareSystem)
        {
            Log();
            // Without usable hardware, the host gets a HardStop error in addition to SystemBusy.
            if (!Activate())
            {
                SendErrorOccurred(IMCErrorType.HardStop, "No hardware connected");
                return IMC2RetParam.SystemBusy;
            }

            // All collected data and both SII fields are dropped so a new session starts empty.
            m_data.ClearAll();
            m_rearSII = m_reurSII = null;

            // PrepareSystemEnded and the first heartbeat come from a one-shot timer about 5 ms
            // later, rather than from inside this call.
            _ = new Timer(_ =>
            {
                lock (this)
                {
                    PrepareSystemEnded?.Invoke();
                    Log($"{nameof(PrepareSystemEnded)} invoked");
                }
                StartHeartbeats();
                Log("Hearbeat started");
            }, null, 5, -1);

            return IMC2RetParam.OK;
        }


        /// <summary>
        /// Controls the heartbeat timer used to maintain communication with the RE solution.
        /// </summary>
        /// <param name="start">True to start heartbeat messages, false to stop them.</param>
        private void StartHeartbeats(bool start = true)
        {
            // Creates the timer disarmed on first use, sends one beat at once and arms the timer
            // for four seconds; for example, starting at t = 0 gives beats at 0 s and about 4 s.
            // Passing false disarms the timer and drops it.
            if (start)
            {
                if (m_heartbeaTimer == null)
                {
                    m_heartbeaTimer = new Timer(HeartbeatHandler, null, -1, -1);
                }
                _ = SendHeartbeat();
                m_heartbeaTimer.Change(HEARTBEAT_INTERVAL, -1);
                return;
            }
            m_heartbeaTimer?.Change(-1, -1);
            m_heartbeaTimer = null;
        }

        /// <summary>
        /// Checks whether the device is ready for the specified earside.
        /// </summary>
        /// <param name="earside">Indicates which ear side to check readiness for.</param>
        /// <param name="onEnded">Action to execute when device is not ready and stops.</param>
        /// <returns>True if the device is ready for measurement; otherwise false.</returns>
        private bool IsReady(Earside earside, Action<string> onEnded)
        {
            // Collects the names of the requested ears whose probes are not ready, for example
            // "Left, Right". These names are used only in the message when the core itself reports
            // that it is not ready.
            string detail = string.Empty;
            if (m_remCore.ProbeStateMonitor != null)
            {
                for (var index = 0; index < (int)Earside.Both; index++)
                {
                    if (earside.Includes(index) && !m_remCore.ProbeStateMonitor.IsReady(index.ToEarside()))
                    {
                        if (!string.IsNullOrEmpty(detail))
                        {
                            detail += ", ";
                        }
                        detail += index.ToEarside();
                    }
                }
            }
            if (!m_remCore.IsReady(earside))
            {
                // For both ears with only the right probe missing, the text gets the prefix about
                // the device not being ready and ends in "Right".
                var text = $"Device is not ready.";
                if (!string.IsNullOrEmpty(detail))
                {
                    text += $" Wating for probes to connect: {detail}";
                }
                Log("\t- RemCore cannot start, not ready");
                // The notification and the NotReady error are queued on the dispatcher, and the
                // 250 ms pause blocks that thread for the time it lasts; callers return OK right
                // away.
                _ = Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(250);
                    onEnded?.Invoke(text);
                    SendErrorOccurred(IMCErrorType.NotReady, text);
                }));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the measurement of the curve at index on the side and with the test from the last
        /// measurement conditions; MPO tests run until StopMeasurement, all others stop by themselves.
        /// </summary>
        public IMC2RetParam StartMeasurement(int index)
        {
            Log(LogFmt(index));
            if (IsUiMode)
            {
                Log("Cannot perform, UI is active!");
                return IMC2RetParam.SystemError;
            }
            if (!Activate())
            {
                return IMC2RetParam.SystemBusy;
            }
            if (IsRunning)
            {
                return IMC2RetParam.Busy;
            }
            // m_status comes from the last SetMeasurementConditions call, so a start without
            // accepted conditions answers InputError.
            if (m_status != IMC2RetParam.OK)
            {
                Log($"Cannot perform, status is {m_status}");
                return IMC2RetParam.InputError;
            }

            // The index is kept for storing the result when the core stops, and the side is read
            // again from the stored conditions.
            m_measurementIndex = index;
            m_earside = m_measurementConditions.Side.ToEarside();
            if (!IsReady(m_earside, OnMeasurementEnded))
            {
                return IMC2RetParam.OK;
            }

            // MPO control is switched on only for MPO tests, so its data and finish events drive
            // storage only then.
            MpoControl.IsActive = m_testId == TestId.MPO;
            return StartRemCore(IsAutoStop, m_earside) ? IMC2RetParam.OK : IMC2RetParam.SystemError;
        }

        public IMC2RetParam StopMeasurement(int index)
        {
            Log(LogFmt(index));
            if (IsUiMode)
            {
                Log("UI is active!");
                return IMC2RetParam.SystemError;
            }

            if (!Activate())
            {
                Log("\t- No hardware connected");
                return IMC2RetParam.SystemBusy;
            }

            // Stopping also disables percentiles and MPO control, so the next start begins with
            // both off until they are set up again.
            m_remCore.Stop();
            if (m_percentileProcessor != null)
            {
                m_percentileProcessor.IsActive = false;
            }
            MpoControl.IsActive = false;
            GC.Collect();
            return IMC2RetParam.OK;
        }

        public IMC2RetParam StoreData()
        {
            Log(m_data.HaveData ? "(have data)" : "(no data available)");

            // In UI mode the call answers OK without storing anything.
            if (IsUiMode)
            {
                return IMC2RetParam.OK;
            }

            try
            {
                // No collected data counts as failure; exceptions while storing are logged and
                // also answered with SystemError.
                if (!m_data.HaveData)
                    return IMC2RetParam.SystemError;

                return m_data.Store() ? IMC2RetParam.OK : IMC2RetParam.SystemError;
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            return IMC2RetParam.SystemError;
        }

        /// <summary>
        /// Initiates graceful shutdown of the IMC control system
        /// </summary>
        public void Stop()
        {
            Log();

            // only check for modal dialogs when the UI is shown and a dispatcher exists.
            if (IsUiMode && Dispatcher != null)
            {
                // The modal check runs on the dispatcher thread. While a modal dialog is open the
                // close is refused, the host gets an Internal error, and heartbeats stop.
                if (Dispatcher.Invoke(() => ComponentDispatcher.IsThreadModal))
                {
                    // modal dialog is active, close is prohibited.
                    Log("Attempt to close with modal thread");
                    SendErrorOccurred(IMCErrorType.Internal, "Cannot close, modal dialog is active");
                    StartHeartbeats(false);
                    return;
                }
            }

            Shutdown();
        }

        /// <summary>
        /// Tears down in order: hardware and handlers, heartbeats, the static instance and the log
        /// window, and finally the whole application through the module controller.
        /// </summary>
        private void Shutdown()
        {
            Log();
            Deactivate();
            StartHeartbeats(false);
            Current = null;
            m_logWindow?.SafeClose();
            m_isActive = null;
            m_moduleController.CloseApplication();
        }

        public IMC2RetParam CustomCommand(ref object data)
        {
            Log();
            try
            {
                // Any exception from the extension handler is logged and answered with SystemError
                // instead of reaching the host.
                return ImcExtensions.ProcessExtensionCommand(ref data);
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                return IMC2RetParam.SystemError;
            }
        }

        /// <summary>
        /// Handles completion of MPO (Maximum Power Output) measurements by optionally saving the data.
        /// </summary>
        /// <param name="saveData">Whether to store the measurement data (true) or discard it (false).</param>
        private void OnMpoFinished(bool saveData)
        {
            if (saveData)
            {
                // Invoke runs synchronously, so each lambda sees the current value of the loop
                // variable earside. Each enabled ear gets its own MPO curve, stored with the
                // current test and index.
                for (Earside earside = Earside.Left; earside <= Earside.Right; earside++)
                {
                    if (IsEarsideEnabled(earside))
                    {
                        Invoke(() => m_data.Add(m_testId, earside, m_measurementIndex, m_remCore.MpoControl.MakeMpo(earside)));
                    }
                }
            }
        }

        public void UnhandledByWrapperCommand(int commandId, int info, ref object data, ref int result)
        {
            Log(LogFmt(commandId));
            // Commands the wrapper does not handle are always answered with InputError.
            result = (int)IMC2RetParam.InputError;
        }

        public IMC2RetParam GetSignalTypes(out SignalProperties signalProperties)
        {
            Log();
            // Signal types and signal properties both return the same advertised list.
            return GetSignalProperties(out signalProperties);
        }

        public IMC2RetParam GetSignalProperties(out SignalProperties signalProperties)
        {
            Log();
            signalProperties = new SignalProperties
            {
                Properties = m_signals // supported only.
            };
            return IMC2RetParam.OK;
        }

        public void HandleDataSendError()
        {
            Log();
            // A failed data send ends the whole session, including closing the application.
            Shutdown();
        }

        /// <summary>
        /// Converts an array of ProbePoints to a list of MeasurementPoints.
        /// </summary>
        /// <param name="points">The array of ProbePoints to convert.</param>
        /// <returns>A list of MeasurementPoints representing the given ProbePoints.</returns>
        private List<MeasurementPoint> ToMeasurementPoints(ProbePoint[] points)
        {
            // Each point keeps its frequency, converts levels from double to decimal and is marked
            // as a pressure level.
            return points.Select(
                n => new MeasurementPoint
                {
                    Frequency = n.Frequency,
                    Output = (decimal)n.Output,
                    Input = (decimal)n.Input,
                    Status = TPointStatus.PressureLevel
                }
            ).ToList();
        }

        /// <summary>
        /// Sends external data to host.
        /// </summary>
        /// <param name="text">The text of the data to send</param>
        internal void SendExternalData(string text)
        {
            Log(text);
            // Unlike the other host events, this one is raised without taking the lock.
            ExternalEventOccured?.Invoke(text);
        }

        private string LogFmt(params object[] args)
        {
            return LogFmt(null, args);
        }

        private string LogFmt(string title = null, params object[] args)
        {
            // Returns null when logging is off, so the arguments are never formatted.
            if (m_logWindow == null || !m_logWindow.IsLogging)
            {
                return null;
            }

            return m_logWindow.Format(title, args);
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so a bare Log() writes just the name of
        /// the command that was called.
        /// </summary>
        internal void Log(string text = null, [System.Runtime.CompilerServices.CallerMemberName] string method = null)
        {
            if (m_logWindow != null && m_logWindow.IsLogging)
            {
                m_logWindow.WriteLineEx(text, method);
            }
        }

        private void OnProbeMonitorStateChanged(IRemProbeStateMonitor.StateChange stateChange, Earside earside, IRemProbeStateMonitor monitor)
        {
            // Builds a request object with a new GUID id and the method name ProbeStateChanged,
            // then sends it to the host as JSON through SendExternalData.
            ImcNonCompliantRpcRequest<ImcRpcProbeState> message = new ImcNonCompliantRpcRequest<ImcRpcProbeState>
            {
                id = Guid.NewGuid().ToString(),
                method = "ProbeStateChanged"
            };
            message.@params = new ImcRpcParam<ImcRpcProbeState>
            {
                version = "1.0.0",
                data = new ImcRpcProbeState()
            };
            var p = message.@params.data;

            var mon = monitor;
            p.side = earside.ToString();
            // Ready maps to Connected, connected but not ready to Discovered, and anything else to
            // Disconnected.
            if (mon.IsReady(earside))
            {
                p.state = "Connected";
            }
            else if (mon.IsConnected(earside))
            {
                p.state = "Discovered";
            }
            else
            {
                p.state = "Disconnected";
            }
            // The battery charge is sent with every state report.
            p.battery = mon.GetBatteryCharge(earside);

            var json = JsonTools.SaveText(message);
            SendExternalData(json);
        }

        /// <summary>
        /// Handles hardware device errors by notifying the host application about the issue.
        /// </summary>
        /// <param name="code">Reported error code</param>
        /// <param name="message">Detailed description of the error</param>
        private void OnHardwareError(uint code, string message)
        {
            // The code and the message (empty when null) go into one HardStop error, with the
            // message on a new line.
            SendErrorOccurred(IMCErrorType.HardStop, $"Device failed, code: {code}\n{message ?? string.Empty}");
        }

        /// <summary>
        /// Notifies about an error occurance into log window and host via ErrorOccurred event.
        /// </summary>
        /// <param name="errorType">Type of error</param>
        /// <param name="message">Description of the error condition</param>
        private void SendErrorOccurred(IMCErrorType errorType, string message = null)
        {
            Log($"{errorType} {message ?? string.Empty}");
            // The host receives every error, while telemetry receives only a change of error type.
            // For example, Regulation, Regulation, Media sends telemetry for Regulation and then
            // Media.
            ErrorOccurred?.Invoke(errorType, message);
            if (errorType != m_previousErrorType)
            {
                m_previousErrorType = errorType;
                m_telemetryControl?.Exception(new Exception(message), args: new List<(string, object)>
                {
                    ("Source", "IMCError"),
                    ("ErrorType", errorType )
                });
            }
        }

        public RemProbeGuide ProbeGuide
        {
            get { return m_probeGuide; }
        }

        internal void PrepareProbeGuide()
        {
            Log();
            // The core is stopped before the guide takes over, and a guide that already exists is
            // reused instead of being created again.
            m_remCore.Stop();

            if (m_probeGuide == null)
            {
                m_probeGuide = new RemProbeGuide(m_remCore);
                m_probeGuide.Activate();
                m_probeGuide.PropertyChanged += OnProbeGuidePropertyChanged;
            }
        }

        internal void CloseProbeGuide()
        {
            Log();
            // Stops the core and drops the guide; CanSendData allows stable curves again once the
            // field is null.
            m_remCore.Stop();

            if (m_probeGuide != null)
            {
                m_probeGuide.PropertyChanged -= OnProbeGuidePropertyChanged;
                m_probeGuide.Deactivate();
                m_probeGuide = null;
            }
        }

        private void OnProbeGuidePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(RemProbeGuide.Distance):
                    // A null distance sends nothing; otherwise the distance is sent to the host
                    // together with its in-range flag.
                    if (m_probeGuide.Distance.HasValue)
                    {
                        m_probeGuide.Distance.Value.SendProbeGuideValue(m_probeGuide.WithinRange);
                    }
                    break;
            }
        }

        public event Action<string> InSituCalibrationEnded;

        public event Action Heartbeat;

        public event Action<IEnumerable<MeasurementPoint>, MeasurementConditions, string> NewCurveReady;

        public event Action<string> MeasurementEnded;

        public event Action<TSide, string> TubeCalibrationEnded;

        public event Action<IMCErrorType, string> ErrorOccurred;

        public event Action<string> ExternalEventOccured;

        public event Action PrepareSystemEnded;

        internal Dispatcher Dispatcher
        {
            // Null when there is no module controller; every Invoke helper below depends on this
            // dispatcher.
            get { return m_moduleController?.Dispatcher; }
        }

        private object Invoke(Delegate method, params object[] parameters)
        {
            // Dispatcher.Invoke is synchronous, so the calling thread waits until the work has run
            // on the controller's thread.
            return Dispatcher.Invoke(method, parameters);
        }

        private void Invoke(Action a)
        {
            Dispatcher.Invoke(a);
        }

        private void Invoke<T>(Action<T> a)
        {
            _ = Dispatcher.Invoke(a);
        }

        private TResult Invoke<T, TResult>(Func<T, TResult> a)
        {
            return (TResult)Dispatcher.Invoke(a);
        }

        internal static void SaveSii(Span<double?> siis, ref double?[] remSiis)
        {
            // Creates the field on first use and overwrites only the ears that have a value. For
            // example, {0.3, 0.5} with new values {null, 0.6} becomes {0.3, 0.6}.
            remSiis ??= new double?[2];
            for (int side = 0; side < 2; side++)
            {
                if (siis[side].HasValue)
                {
                    remSiis[side] = siis[side];
                }
            }
        }

        /// <summary>
        /// Passed to IsReady by StartMeasurement so that a start failing the readiness check still
        /// ends with MeasurementEnded carrying the not-ready text.
        /// </summary>
        private void OnMeasurementEnded(string text)
        {
            MeasurementEnded?.Invoke(text);
        }
    }
}
