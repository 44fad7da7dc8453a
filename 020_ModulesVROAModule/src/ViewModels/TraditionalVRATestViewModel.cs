/*
 * Runs a traditional visual reinforcement audiometry test in which the operator presents tones or
 * no-sound trials, rewards responses and, when logging is on, records each trial as a logged
 * result. SignalTimer is a one-shot DispatcherTimer wrapper: starting a tone arms it for the
 * configured signal length, and its StopSignal event ends the tone through the base Test(false).
 * When a signal starts or ends, depending on StartTimerWithSignal, a 100 ms polling timer measures
 * a reward response window. A reward inside that window logs Present, and expiry logs Absent. A
 * change of ear, frequency, level or output cancels the window. Logged points go into VRALogData
 * attached to the current audiogram curve and, when scorable, into the audiogram itself, and the
 * last point can be replaced once the window has closed.
 */
using Common.Data.Aud.Audiometry;
using Common.Data.VROA;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROAModule.Views;
using Modules.VROAModule.Views.SidePanels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using Common.Data.Aud.Common;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// One-shot timer that limits how long a stimulus stays on. It raises StopSignal once per
    /// Start, then stops itself. Setting IsActive and a non-zero Time only creates and configures
    /// the DispatcherTimer; Start is what runs it.
    /// </summary>
    public class SignalTimer : IDisposable
    {
        /// <summary>
        /// Exists only while the timer is active with a non-zero Time. It is null otherwise, and
        /// the null-conditional calls below rely on that.
        /// </summary>
        private DispatcherTimer m_timer;
        private TimeSpan m_time;
        /// <summary>
        /// The requested active state. IsActive reports it only when a timer object also exists.
        /// </summary>
        private bool m_isActive;

        public SignalTimer()
        {
            
        }

        public event Action<SignalTimer> StopSignal;
        
        /// <summary>
        /// Changing Time stops any running countdown, so a new value never continues an old one. A
        /// zero Time destroys the timer, and IsActive then reads false.
        /// </summary>
        public TimeSpan Time
        {
            get => m_time;
            set
            {
                if (m_time == value)
                    return;

                m_time = value;
                m_timer?.Stop();

                // Example: with IsActive true, setting 2 s updates the existing timer's interval
                // to 2 s without starting it. Setting zero tears the timer down.
                if (m_isActive && m_time != TimeSpan.Zero)
                    CreateTimer();
                else
                    DestroyTimer();
            }
        }
        
        public bool IsActive
        {
            // Reads false whenever Time is zero, even after IsActive was set to true, because no
            // timer object exists then.
            get => m_isActive && m_timer != null;
            
            set
            {
                if (value == m_isActive)
                    return;

                m_isActive = value;

                if (m_isActive && m_time != TimeSpan.Zero)
                    CreateTimer();
                else
                    DestroyTimer();
            }
        }

        /// <summary>
        /// Lazily builds the DispatcherTimer and applies the current Time as its interval. It does
        /// not start it.
        /// </summary>
        private void CreateTimer()
        {
            if (!m_isActive)
                return;

            if (m_timer == null)
            {
                m_timer = new DispatcherTimer();
                m_timer.Tick += OnSignalTimerTick;
            }

            m_timer.Interval = m_time;
        }

        /// <summary>
        /// Unhooks the Tick handler before dropping the reference, so a discarded timer cannot
        /// raise StopSignal.
        /// </summary>
        private void DestroyTimer()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Tick -= OnSignalTimerTick;
                m_timer = null;
            }
        }
        
        /// <summary>
        /// Applies an optional new duration first, which restarts the countdown from zero. Example:
        /// Start(4 s) after a 3 s setup updates the interval to 4 s, then runs it. If the duration
        /// is zero, nothing runs.
        /// </summary>
        public void Start(TimeSpan? time = null)
        {
            if (time.HasValue)
                Time = time.Value;
            
            if (m_time != TimeSpan.Zero)
                m_timer?.Start();
        }
        
        public void Stop()
        {
            m_timer?.Stop();
        }
        
        /// <summary>
        /// Stops before raising the event, so each Start yields exactly one StopSignal.
        /// </summary>
        private void OnSignalTimerTick(object sender, EventArgs e)
        {
            m_timer?.Stop();
            StopSignal?.Invoke(this);
        }

        public void Dispose()
        {
            DestroyTimer();
        }
    }
    
    /// <summary>
    /// View model for the traditional VRA test with optional trial logging. It owns the reward
    /// response window timer, the signal-length timer, the NST sequencer and the lazily created
    /// logging window view model.
    /// </summary>
    public class TraditionalVRATestViewModel : BaseVRARewardTestViewModel, IAudiometryStoreViewModel, IVuMeterHelper
    {
        /// <summary>
        /// Poll interval in milliseconds for the reward response timer, so TestProgress refreshes
        /// ten times per second.
        /// </summary>
        private const int ProgressTimeInterval = 100;

        private DispatcherTimer m_rewardResponseTimer;
        /// <summary>
        /// Moment the current reward response window started. It is compared on every tick against
        /// the RewardResponseTimer setting.
        /// </summary>
        private DateTime m_rewardResponseTime;

        private VRALoggingViewModel m_loggingViewModel;

        /// <summary>
        /// Last logged VRA result.
        /// </summary>
        private VRAResult m_logResult = VRAResult.Undefined;

        /// <summary>
        /// Last logged point.
        /// </summary>
        private LoggingPointViewModel? m_lastLogPoint;

        /// <summary>
        /// NST sequencer, responsible for measuring the NST percentage over the duration of the test
        /// </summary>
        private readonly NSTSequencer m_nstSequencer;

        /// <summary>
        /// Limits tone and NST presentation to VROASettings.SignalLength. It is armed in Activate
        /// and disabled in Deactivate.
        /// </summary>
        private readonly SignalTimer m_signalTimer;

        public TraditionalVRATestViewModel(Common.Interfaces.ModuleInterface.IModuleController moduleController, VROAViewModel vroaViewModel)
            : base(TestId.TraditionalVRA, moduleController, vroaViewModel)
        {
            // Each ear index gets its own audiogram graph, with this instance passed as its data
            // and helper sources.
            m_name = TestId.TraditionalVRA.Convert();

            for (int i = 0; i < m_audiogramGraph.Length; i++)
            {
                m_audiogramGraph[i] = new AudiogramGraphViewModel(i.ToEarside(), this, this, this);
            }

            // Lets the UI log a chosen VRAResult directly through LogPoint.
            LogPointCommand = new GenericManualCommand<VRAResult>(r => LogPoint(r));

            m_nstSequencer = new NSTSequencer(VROASettings);

            m_signalTimer = new SignalTimer();
            // The tick handler ends the tone through the base Test(false), bypassing this class's
            // guard that swallows stop requests.
            m_signalTimer.StopSignal += OnStopSignalTimer;
        }

        
        /// <summary>
        /// Logging requires the EnableLogging setting and is off in rewards-only mode. Side panels,
        /// LogPoint and the logging window all check it.
        /// </summary>
        public bool IsLoggingEnabled => VROASettings.EnableLogging && !TraditionalRewardsOnlyVRA;

        #region Overrides from BaseVRARewardTestViewModel, BaseAudiometryTestViewModel

        // Overrides from BaseTestViewModel

        protected override void CreateSidePanels()
        {
            // First build: with logging, the VRA controls and log panels; without logging, the
            // traditional controls; the overlays panel in both cases. The else branch rebuilds
            // after a logging toggle: it always replaces the panel at index 0, then adds or
            // removes the "VraLog" panel so the set matches IsLoggingEnabled.
            if (m_sidePanels.Count == 0)
            {
                if (IsLoggingEnabled)
                {
                    m_sidePanels.Add(new BaseSidePanel(new Common.Icons.ControlsIcon(), new VROAControls(this)) { Tag = "Vra" });
                    m_sidePanels.Add(new BaseSidePanel(new Common.Icons.ComputerIcon(), new VRALoggingControls(this)) { Tag = "VraLog" });
                }
                else
                {
                    m_sidePanels.Add(new BaseSidePanel(new Common.Icons.ControlsIcon(), new VRATraditionalControls(this)) { Tag = "VraTrad" });
                }
                m_sidePanels.Add(new BaseSidePanel(new Common.Icons.Eye(), new VRAOverlays(m_vraSessionOverlayController)));
                ActiveSidePanel = m_sidePanels[0];
            }
            else
            {
                // Panels are found by their Tag strings, so these tags must match the ones
                // assigned above.
                var vraLoggingPanel = m_sidePanels.FirstOrDefault(p => (p as BaseSidePanel)?.Tag == "VraLog");
                if (IsLoggingEnabled)
                {
                    m_sidePanels.Remove(m_sidePanels[0]);
                    m_sidePanels.Insert(0, new BaseSidePanel(new Common.Icons.ControlsIcon(), new VROAControls(this)) { Tag = "Vra" });
                    // The log panel is inserted at index 1 only when missing, so toggling logging
                    // on twice does not duplicate it.
                    if(vraLoggingPanel == null)
                        m_sidePanels.Insert(1, new BaseSidePanel(new Common.Icons.ComputerIcon(), new VRALoggingControls(this)) { Tag = "VraLog" });
                }
                else
                {
                    m_sidePanels.Remove(m_sidePanels[0]);
                    m_sidePanels.Insert(0, new BaseSidePanel(new Common.Icons.ControlsIcon(), new VRATraditionalControls(this)) { Tag = "VraTrad" });
                    m_sidePanels.Remove(vraLoggingPanel);
                }
                ActiveSidePanel = m_sidePanels.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns early if already active. When loadDefaults is true it discards any logging view
        /// model and reloads the playlist.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive)
                return;

            base.Activate(loadDefaults);

            if (loadDefaults)
            {
                m_loggingViewModel?.Dispose();
                m_loggingViewModel = null;

                VRAPlaylistManager.Load();
            }

            // Ensures the reward response timer exists before any signal can start a response
            // window.
            SetRewardResponseTimer();

            // Arms the signal timer with a 3 s default. Each Test(true) replaces this with
            // SignalLength.
            m_signalTimer.Time = TimeSpan.FromSeconds(3);
            m_signalTimer.IsActive = true;

            // Cleared so LogPoint cannot replace a point logged in an earlier session.
            m_lastLogPoint = null;
        }

        /// <summary>
        /// Deactivates the test
        /// </summary>
        /// <param name="resetTest">Determines whether to reset the test</param>
        public override void Deactivate(bool resetTest)
        {
            if (!IsActive)
                return;

            // Disabling the signal timer first destroys it. A pending tick then cannot call
            // base.Test(false) after deactivation, and a later Test(false) here is no longer
            // swallowed.
            m_signalTimer.IsActive = false;
            
            base.Deactivate(resetTest);

            if (!resetTest)
                return;

            // Only a full reset closes and disposes the logging window. A plain deactivation keeps
            // it and its points.
            if (m_loggingViewModel != null)
            {
                SuiteProps.Dialog.CloseWindow(m_loggingViewModel);
                m_loggingViewModel?.Dispose();
                m_loggingViewModel = null;
            }

            m_logResult = VRAResult.Undefined;
        }


        // Overrides from BaseVRARewardTestViewModel

        public override bool TraditionalVRA => true;

        /// <summary>
        /// Returns whether certain device is connected. Should always be false on this class as there's no device.
        /// </summary>
        public bool IsDeviceConnected => false;


        // Overrides from BaseAudiometryTestViewModel

        /// <summary>
        /// Starts the VRA
        /// </summary>
        protected override void StartVRA()
        {
            // Change left panel to VRA controls panel
            if (IsLoggingEnabled)
            {
                // With logging on, the log panel is brought forward when the VRA starts, if it
                // exists.
                var vraPanel = m_sidePanels.FirstOrDefault(p => (p as BaseSidePanel)?.Tag == "VraLog");
                if (vraPanel != null)
                    ActiveSidePanel = vraPanel;
            }

            base.StartVRA();

            // Reset (initialize) NST sequencer
            m_nstSequencer.Reset();
        }

        /// <summary>
        /// Opens a reward response window only when the test is active, logging is enabled and
        /// AutoRecord is set.
        /// </summary>
        private void StartLogging(bool start = true)
        {
            if (!IsActive)
                return;

            if (start && IsLoggingEnabled && VROASettings.AutoRecord)
                StartRewardResponseTimer();
        }

        private void OnStopSignalTimer(SignalTimer timer)
        {
            // Stop the signal now!
            base.Test(false);
        }

        /// <summary>
        /// Test (stimulation)
        /// </summary>
        /// <param name="test"></param>
        protected override void Test(bool test)
        {
            // Only tone without NST
            if(!IsTestActionEnabled)
                return;

            if (test)
            {
                m_signalTimer.Start(TimeSpan.FromSeconds(VROASettings.SignalLength));
            }
            else if (m_signalTimer.IsActive)
            {
                return;
            }
            
            base.Test(test);
        }

        /// <summary>
        /// NST (No Sound Trial) test (stimulation).
        /// </summary>
        /// <param name="test">This parameter is true when NST stimulation starts otherwise this parameter is false.</param>
        private void TestNST(bool test)
        {
            // Only NST without tone
            if(!IsTestActionEnabled)
                return;

            if (test)
            {
                m_signalTimer.Start(TimeSpan.FromSeconds(VROASettings.SignalLength));
            }
            else if (m_signalTimer.IsActive)
            {
                return;
            }
            
            IsSignalPresented = false;
            IsNoSoundSignalPresented = test;
        }
        
        /// <summary>
        /// Adapts TestNST to the two-argument action signature. The second argument is not used.
        /// </summary>
        public Action<bool, object> NoSoundTrialTestAction => (t, o) => TestNST(t);

        /// <summary>
        /// Checks whether is the NST test
        /// </summary>
        protected override bool CheckNST()
        {
            // Returns false when the test is inactive, NST is disabled or its percentage is 0.
            // Only then does the sequencer decide whether the next trial is silent.
            if (!IsActive)
                return false;

            if (!VROASettings.EnableNST)
                return false;

            if (VROASettings.NoSoundTrialsPercent == 0)
                return false;
            
            return m_nstSequencer.Next();
        }

        /// <summary>
        /// Indicates whether is the NST signal presented or not (no sound trial).
        /// </summary>
        public override bool IsNoSoundSignalPresented
        {
            get => base.IsNoSoundSignalPresented;

            set
            {
                // Only a change reported by SetProperty starts logging. With StartTimerWithSignal
                // the response window opens when the NST begins; otherwise it opens when the NST
                // ends.
                if (SetProperty(value, IsNoSoundSignalPresented, () => base.IsNoSoundSignalPresented = value))
                {
                    if (value)
                    {
                        if (VROASettings.StartTimerWithSignal)
                            StartLogging(true);
                    }
                    else if (!VROASettings.StartTimerWithSignal)
                        StartLogging(true);
                }
            }
        }

        /// <summary>
        /// Indicates whether is the signal presented or not.
        /// </summary>
        public override bool IsSignalPresented
        {
            get => base.IsSignalPresented;

            set
            {
                // Ignored while test actions are disabled or when the value is unchanged, so
                // repeated sets do not restart the response window.
                if (!IsTestActionEnabled)
                    return;

                if (value == IsSignalPresented)
                    return;

                base.IsSignalPresented = value;

                if (value)
                {
                    // On signal start the window opens only if IsActualSignalPresented also holds.
                    // On signal end it opens only when StartTimerWithSignal is off.
                    if(IsActualSignalPresented && VROASettings.StartTimerWithSignal)
                        StartLogging(true);
                }
                else if (!VROASettings.StartTimerWithSignal)
                    StartLogging(true);
            }
        }

        /// <summary>
        /// Indicates whether should be auto record enabled.
        /// Overrides base on conditions...
        /// </summary>
        public override bool IsAutoRecordEnabled => VROASettings.AutoRecord && !VROASettings.EnableLogging;


        protected override void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only the poll interval is reset here. The window length itself is read from the
                // setting on every tick, so a new value takes effect on the next tick.
                case nameof(VROASettings.RewardResponseTimer):
                    SetRewardResponseTimer();
                    break;

                case nameof(VROASettings.EnableLogging):
                    // Do not allow log setting change while testing...!
                    StopVRA();

                    // StopVRA runs first so the logging mode never changes in the middle of a run.
                    OnPropertyChanged(nameof(IsAutoRecordEnabled));

                    // Ensure that the logging windows is hidden if logging is completly disabled
                    if (!IsLoggingEnabled && m_loggingViewModel != null)
                    {
                        SuiteProps.Dialog.CloseWindow(m_loggingViewModel);
                        m_loggingViewModel?.Dispose();
                        m_loggingViewModel = null;
                    }

                    // Re-create side panels
                    CreateSidePanels();
                    OnPropertyChanged(nameof(IsLoggingEnabled));
                    break;
            }

            // The base handler still runs for every property, including the two handled here.
            base.OnVROASettingsPropertyChanged(sender, e);
        }

        protected override void PlayReward(ScreenSide screenSide)
        {
            // Rewards outside a running VRA are ignored.
            if (!IsVRAStarted)
                return;

            // Rewards may arrive off the UI thread. The call is re-entered synchronously on the
            // dispatcher, and the off-thread call then returns.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    PlayReward(screenSide);
                }));
                return;
            }

            base.PlayReward(screenSide);


            // A reward given while the response window is still open counts as a response and logs
            // Present. LogPoint stops the window, so the expiry path cannot also log Absent.
            if (IsRewardTimerActive)
                LogPoint(VRAResult.Present);
        }

        protected override TimeSpan RewardTime => TimeSpan.FromSeconds(VROASettings.RewardLength);

        #endregion

        /// <summary>
        /// True only while the reward response timer exists and is running. Being "in the response
        /// window" means exactly this.
        /// </summary>
        private bool IsRewardTimerActive => m_rewardResponseTimer?.IsEnabled ?? false;

        /// <summary>
        /// Creates the timer once and keeps the same Tick handler. Later calls only reapply the 100
        /// ms interval.
        /// </summary>
        private void SetRewardResponseTimer()
        {
            if (m_rewardResponseTimer == null)
            {
                m_rewardResponseTimer = new DispatcherTimer();
                m_rewardResponseTimer.Tick += OnRewardResponseTimerTick;
            }
            m_rewardResponseTimer.Interval = TimeSpan.FromMilliseconds(ProgressTimeInterval);
        }

        private void OnRewardResponseTimerTick(object sender, EventArgs e)
        {
            // Skipped when m_isActive is false or the timer has been stopped, so a tick queued
            // before a stop does nothing.
            if (!m_isActive || m_rewardResponseTimer?.IsEnabled != true)
                return;

            // Example: with RewardResponseTimer = 5 and the window started at 10:00:00.0, the tick
            // at 10:00:05.0 or later closes the window. Earlier ticks only refresh TestProgress.
            if (DateTime.Now >= m_rewardResponseTime + TimeSpan.FromSeconds(VROASettings.RewardResponseTimer))
            {
                // Log absent if nothing has been logged yet.
                StopRewardResponseTimer(m_logResult != VRAResult.Undefined ? (VRAResult?)null : VRAResult.Absent);
            }
            else
            {
                OnPropertyChanged(nameof(TestProgress));
            }
        }

        /// <summary>
        /// Starting resets the last result and the last log point, and stamps the start time.
        /// Clearing m_lastLogPoint here means LogPoint can only replace a point logged after this
        /// window began.
        /// </summary>
        protected override void StartRewardResponseTimer(bool start = true)
        {
            if (start)
            {
                // Do not start testing if alt key is pressed.
                if (KeyboardHelper.IsAltDown)
                    return;

                m_logResult = VRAResult.Undefined;
                m_lastLogPoint = null;
                m_rewardResponseTime = DateTime.Now;
                m_rewardResponseTimer?.Start();
            }
            else
            {
                m_rewardResponseTimer?.Stop();
                // Notifies TestProgress so the UI drops back to 0 as soon as the window closes.
                OnPropertyChanged(nameof(TestProgress));
            }
        }

        /// <summary>
        /// No-op when no window is running. Otherwise it closes the window and logs vraResult if
        /// one is given. The parameterless calls below cancel the window without logging anything.
        /// </summary>
        private void StopRewardResponseTimer(VRAResult? vraResult = null)
        {
            if (m_rewardResponseTimer?.IsEnabled != true)
                return;

            StartRewardResponseTimer(false);

            if (vraResult.HasValue)
                LogPoint(vraResult.Value);
        }

        
        /// <summary>
        /// A patient response closes the window without logging; scoring happens through the
        /// logging or reward paths.
        /// </summary>
        protected override void OnPatientResponse(bool isPushed)
        {
            StopRewardResponseTimer();
        }

        /// <summary>
        /// Changing ear, frequency, level or output mid-window cancels it, so no Absent is logged
        /// against settings that changed.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            StopRewardResponseTimer();
            base.OnEarsideChanged();
        }

        protected override void OnFrequencyChanged()
        {
            StopRewardResponseTimer();
            base.OnFrequencyChanged();
        }

        protected override void OnLevelChanged()
        {
            StopRewardResponseTimer();
            base.OnLevelChanged();
        }

        protected override void OnOutputTypeChanged(OutputType type)
        {
            StopRewardResponseTimer();
            base.OnOutputTypeChanged(type);
        }

        /// <summary>
        /// Fraction of the window elapsed: 0 when no window runs. Example: RewardResponseTimer = 4
        /// and 1 s elapsed gives 0.25.
        /// </summary>
        public double TestProgress => m_rewardResponseTimer?.IsEnabled != true ? 0 : ((DateTime.Now - m_rewardResponseTime).TotalSeconds / VROASettings.RewardResponseTimer);


        /// <summary>
        /// Clears all data.
        /// </summary>
        public override void ClearData()
        {
            StopRewardResponseTimer();
            m_dataSet?.Clear();
            m_loggingViewModel?.Clear();
        }

        protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            StopRewardResponseTimer();
            // The logging view is refreshed only when the base actually deleted the curve.
            var res = base.DeleteCurve(curveData);
            if (res)
                m_loggingViewModel?.Update();
            return res;
        }

        /// <summary>
        /// Removes one frequency/level point from the current curve for an ear. The third argument
        /// passes the negated ShowUnmaskedPoints setting through to Remove.
        /// </summary>
        private void DeletePoint(Earside earside, int frequency, int level)
        {
            var curve = GetCurrentAudiogram(earside, false);
            if (curve == null)
                return;

            curve.Remove(frequency, level, !AudiometryViewSettings.ShowUnmaskedPoints);

            // Remove the whole curve data if there are no points and no log data
            if (curve.Count <= 0 && curve.ExtraData == null)
                DataSet.Remove(curve);
        }

        /// <summary>
        /// Removes the audiogram point matching a log point, but only for the currently selected
        /// ear and the same transducer type. The result tells LogPoint whether the replacement can
        /// proceed.
        /// </summary>
        private bool DeletePoint(LoggingPointViewModel point)
        {
            if (point.Earside != Earside)
                return false;

            var data = GetCurrentAudiogram(point.Earside, false);
            if (data == null || data.TransducerType != point.TransducerType)
                return false;

            var audPoint = data?.FirstOrDefault(p => point.VRAPoint.Equals(p.Frequency, p.Level));
            return audPoint != null && data.Remove(audPoint);
        }

        /// <summary>
        /// Scores a log point into the audiogram. NST trials and results that are not responses are
        /// skipped.
        /// </summary>
        public void StorePoint(Earside earside, LoggingPointViewModel vraPoint)
        {
            // Do not store points that cannot be scored
            if (vraPoint.IsNst || !vraPoint.Result.IsResponse())
                return;

            // Free-field output with ScoreAlwaysAsBinaural stores under Both, matching the ear
            // LogPoint logs under.
            if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
                earside = Earside.Both;

            StorePoint(earside, vraPoint.Frequency, ToIntLevel(vraPoint.Level), vraPoint.Result.ToAudStatus());
            // The frequency jump strategy runs after each stored point.
            ExecuteFrequencyJumpStrategy();
        }

        /// <summary>
        /// Store point and logs VRA command.
        /// </summary>
        /// <param name="status"></param>
        public override void StorePoint(AudStatus status)
        {
            // The base stores the point first; LogPoint then gets alreadyScored true so it does
            // not store the same result a second time.
            base.StorePoint(status);
            LogPoint(status.ToVRAResult(), true);
        }
        
        /// <summary>
        /// Returns the current curve for an ear, creating it if create is true. An existing curve
        /// is given a VRALogData and a point list if it lacks them, and is marked modified even
        /// when create is false.
        /// </summary>
        private AudiometryCurveData GetAudiometryCurveData(Earside earside, bool create = true)
        {
            var curveData = GetCurrentAudiogram(earside, create);
            if (curveData != null)
            {
                if (curveData.ExtraData == null)
                    curveData.ExtraData = new VRALogData(earside, curveData.TransducerType);
                curveData.IsModified = true;

                var logData = (VRALogData)curveData.ExtraData;
                if (logData.Points == null)
                    logData.Points = new List<VRAPoint>();
            } 
            return curveData;
        }

        /// <summary>
        /// Log data defaults to no creation, so lookups do not add curves for ears that were never
        /// tested.
        /// </summary>
        private VRALogData GetLogData(Earside earside, bool create = false)
        {
            return GetAudiometryCurveData(earside, create)?.ExtraData as VRALogData;
        }

        /// <summary>
        /// Records a result for the current ear, frequency and level, scores it when possible and
        /// updates the logging view. It does nothing unless the VRA is running and logging is
        /// enabled.
        /// </summary>
        public void LogPoint(VRAResult result, bool alreadyScored = false)
        {
            if(!IsVRAStarted || !IsLoggingEnabled)
                return;

			// Replacement is decided before StopRewardResponseTimer runs, because stopping changes
			// IsRewardTimerActive. Only a correction made after the window closed, with AutoRecord
			// on and a replaceable previous result, can replace the last point.
			bool replaceLast = !IsRewardTimerActive && VROASettings.AutoRecord && m_lastLogPoint.HasValue && result.CanReplace(m_lastLogPoint.Value.Result);

            // Called without a result, so closing the window here cannot log again recursively.
            StopRewardResponseTimer();

			// Possibility to override actual earside selection... In case of frequency to softband + binaural option is choosed
			Earside earside = Earside;
			// Free-field output with ScoreAlwaysAsBinaural logs under Both, whatever ear is
			// selected. StorePoint applies the same rule, so both land on the same curve.
			if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
				earside = Earside.Both;

			// When there is no transducer, AC is recorded as the transducer type. IsNSTPlayed
			// is read as false when unknown.
			var newLogPoint = new LoggingPointViewModel(
				earside, 
				Transducer?.Type ?? TransducerType.AC, 
				SignalChannel.Frequency,
				Level,
				result,
				IsNSTPlayed ?? false);

            // Created on demand, so the Points list exists for the append below.
            var logData = GetLogData(earside, true);
            if (replaceLast && m_lastLogPoint.HasValue)
            {
				// Replacement also needs the same frequency and level. Example: the last point was
				// at 1000 Hz/40 dB and the level is now 50 dB, so the new result is appended
				// instead.
				if (m_lastLogPoint.Value.Equals(SignalChannel.Frequency, Level))
				{
                    // The scored audiogram point and the last log entry are removed together. If
                    // the audiogram point cannot be removed, for example because the point was
                    // logged under Both while one ear is selected, the new result is appended
                    // instead.
                    if (DeletePoint(m_lastLogPoint.Value))
                        logData.Points.RemoveAt(logData.Points.Count - 1);
                    else
                        replaceLast = false;
                }
                else
                    replaceLast = false;
            }
      


			logData.Points.Add(newLogPoint.VRAPoint);
            // Scoring is skipped when the caller already stored the point or when the result
            // cannot be scored.
            if (!alreadyScored && result.CanScore())
                StorePoint(earside, newLogPoint);

            // This point becomes the replacement candidate for the next correction.
            m_lastLogPoint = newLogPoint;
            m_logResult = VRAResult.Undefined;

            // The logging view mirrors the change, replacing its last row or adding a row.
            if (replaceLast)
                m_loggingViewModel?.ReplaceLastLogPoint(newLogPoint);
            else
                m_loggingViewModel?.AddLogPoint(newLogPoint);
        }

        /// <summary>
        /// With the logging window open, the window's view model performs the deletion. Without it,
        /// only the log list entry is removed, and only if it is still the last one and equals the
        /// last logged point.
        /// </summary>
        private void DeleteLastLogPoint()
        {
            if (m_lastLogPoint is LoggingPointViewModel lastLogPoint)
            {
                if (m_loggingViewModel != null)
                {
                    m_loggingViewModel.DeleteLastLogPoint(lastLogPoint);
                    m_lastLogPoint = null;
                }
                else
                {
                    var curve = GetLogData(lastLogPoint.Earside);
                    if (curve?.Points != null)
                    {
                        var vraPoint = curve.Points.LastOrDefault();
                        if (vraPoint == null || !vraPoint.Equals(lastLogPoint.VRAPoint))
                            return;
                        curve.Points.Remove(vraPoint);
                        m_lastLogPoint = null;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the logging view model on first use and shows its window. The window position is
        /// restored on open and saved back to settings on close. Errors are shown to the user in a
        /// message box rather than rethrown.
        /// </summary>
        internal void ShowLoggingView()
        {
            try
            {
                if (!IsLoggingEnabled)
                    return;

                if (m_loggingViewModel == null)
                    m_loggingViewModel = new VRALoggingViewModel(this);

                ModuleController.DialogHelper.ShowWindow(m_loggingViewModel, (window, isOpen) =>
                {
                    if (isOpen)
                    {
                        WindowsPositionHelper.RecallPosition(VROASettings.LogWindowPosition, window);
                    }
                    else
                    {
                        VROASettings.LogWindowPosition = WindowsPositionHelper.GetStorePosition(window);
                    }
                });
                ModuleController.DialogHelper.BringToFront(m_loggingViewModel);
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// The four modify-last-log commands route through LogPoint, which replaces the last point
        /// when the replacement conditions hold. DeleteCurrentCurve removes only the last log point
        /// here. Unhandled commands fall through to the base.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.VROA_ModifyLastLog_Passed:
                    LogPoint(VRAResult.Present);
                    return true;

                case Commands.VROA_ModifyLastLog_Failed:
                    LogPoint(VRAResult.Absent);
                    return true;

                case Commands.VROA_ModifyLastLog_Pruned:
                    LogPoint(VRAResult.Prune);
                    return true;

                case Commands.VROA_ModifyLastLog_Inconclusive:
                    LogPoint(VRAResult.Uncertain);
                    return true;

                case Commands.DeleteCurrentCurve:
                    DeleteLastLogPoint();
                    return true;

                case Commands.VROA_NST_Visibility:
                    // Toggles whether NST trials are revealed.
                    IsNSTRevealed = !IsNSTRevealed;
                    return true;
            }
            return base.CommandExecuter(command);
        }

        public string InformationText => string.Empty;

        public string TestStatusText => string.Empty;

        public ICommand LogPointCommand { get; protected set; }

        /// <summary>
        /// Setup is built from the VROA settings under the traditional VRA test id.
        /// </summary>
        protected override ISetup GenerateSetup()
        {
            return new BaseSetupViewModel(VROASettings, TestId.TraditionalVRA.Convert(), TestId.TraditionalVRA);
        }

        /// <summary>
        /// Builds the traditional VRA view bound to this view model.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return new VRATraditionalTestView(this);
        }
    }
}
