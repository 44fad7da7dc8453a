/*
 * Runs a visual reinforcement test that an external VROA application drives through VROAWrapper.
 * The wrapper raises events, and this view model turns them into audiometer signals, reward
 * videos, stored thresholds and a text log. Activate, or closing setup, calls NALVROASetup, which
 * opens the wrapper on the configured port, attaches the handlers and sends transducer type,
 * maximum levels, frequencies and reward titles. Deactivate, opening setup and ResetWrapper detach
 * the handlers and close it again. A stimulus event sets ear, frequency and level, then Test
 * starts the signal, and the SignalTimer's StopSignal event ends it.
 */
namespace Modules.VROAModule.ViewModels
{
    using Common.Data.Aud.Audiometry;
    using Common.Data.Aud.Common;
    using Common.Data.Common;
    using Common.Data.Helpers;
    using Common.Data.VROA;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Data;
    using Common.Interfaces.Enums;
    using Common.Interfaces.ModuleInterface;
    using Common.Localization.Properties;
    using Common.SuiteTools;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Collections.Interfaces;
    using Seldavex.MvvmTools.Commands;
    using Modules.BaseModule.ViewModels.Common;
    using Modules.AudBaseModule.ViewModels;
    using Modules.BaseModule;
    using Modules.VROA.VROAWrapper;
    using Modules.VROAModule.Base.Remote;
    using Modules.VROAModule.Views;
    using Modules.VROAModule.Views.SidePanels;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Owns one VROAWrapper connection and reacts to it only while SubscribeVRAEvents has attached
    /// the handlers.
    /// </summary>
    internal class IVROATestViewModel : BaseVRATestViewModel
    {
        /// <summary>
        /// Threshold value the code treats as no level: StorePoint skips it, and an ear whose array
        /// holds only this value is not stored at all.
        /// </summary>
        private const int NAL_NO_LEVEL = 999;

        // VROA
        private readonly VROAWrapper m_vroaWrapper;
        /// <summary>
        /// Times each stimulus: started by StartSignal, and its StopSignal event, wired in the
        /// constructor, clears the signal.
        /// </summary>
        private readonly SignalTimer m_signalTimer;
        /// <summary>
        /// Started with each signal for ResponseWindow plus IVRASignalTime seconds; the Tick
        /// handler that StopSignal attaches stops it.
        /// </summary>
        private readonly DispatcherTimer m_responseWindow = new DispatcherTimer();
        /// <summary>
        /// Eight test frequencies in Hz. Index i here lines up with index i of the threshold arrays
        /// from the wrapper and of the max-level array sent to it, so those arrays need at least
        /// eight entries.
        /// </summary>
        private readonly int[] m_frequencies = { 250, 500, 1000, 1500, 2000, 3000, 4000, 8000 };

        // VROA Driven Signal
        private bool m_isDeviceConnected;
        private bool m_isSignalStarted;
        /// <summary>
        /// Last mode reported by TEST_MODE_STATUS_CHANGED; Conditioning keeps the device's ear
        /// instead of forcing binaural free field.
        /// </summary>
        private TestModeEntry m_testMode;

        // Paramters
        private ushort m_portNumber;
        // I-Test
        private bool? m_wasDeviceConnected = null;

        public IVROATestViewModel(IModuleController moduleController, VROAViewModel vroaViewModel)
            : base(TestId.VROA, moduleController, vroaViewModel)
        {
            // The wrapper is created closed; NALVROASetup opens it on activation.
            m_vroaWrapper = new VROAWrapper();
            ClearLogCommand = new Command(() => TestLog?.Clear());
            m_portNumber = VRACommonSettings.PortNumber;
            m_signalTimer = new SignalTimer();
            // Ending the stimulus is left to the timer, so a signal lasts as long as the duration
            // passed to m_signalTimer.Start.
            m_signalTimer.StopSignal += (SignalTimer t) => 
            { 
                StopSignal();
            };
        }

        protected override void CreateSidePanels()
        {
            // Panels are built once; later calls keep the existing list and the active panel.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new Common.Icons.ControlsIcon(), new VROAControls(this), false));
                m_sidePanels.Add(new BaseSidePanel(new Common.Icons.Eye(), new VRAOverlays(m_vraSessionOverlayController), false));
                m_sidePanels.Add(new BaseSidePanel(new Common.Icons.LogIcon(), new VRATestLog(this), false));
                ActiveSidePanel = m_sidePanels[0];
            }
        }

        // VRA settings changes
        public override void OnSetup(bool setupShown)
        {
            base.OnSetup(setupShown);

            // setupShown false means setup has closed: reconnect if the port changed, then reload
            // playlists and rerun setup. True means setup is opening, and the active connection is
            // torn down.
            if (!setupShown)
            {
                if (m_portNumber != VRACommonSettings.PortNumber)
                {
                    m_portNumber = VRACommonSettings.PortNumber;

                    // Only an active test holds an open connection, so an inactive one just
                    // records the new port for the next activation.
                    if (IsActive)
                    {
                        m_vroaWrapper.Close();
                        if (!m_vroaWrapper.Open(Configuration.MainWindowHandle, m_portNumber))
                        {
                            SuiteProps.MessageBox(VRAResources.VRACannotConnectToApp, Resources.Error, MessageBoxButton.OK, null);
                        }
                    }
                }

                VRAPlaylistManager.Load();
                // Returns at once unless active; if the reopened wrapper reports IsOpen, it only
                // reattaches the handlers.
                NALVROASetup();
            }
            else if (IsActive)
            {
                // Handlers are detached before Close so no device event reaches the view model
                // while setup is open.
                IsDeviceConnected = false;
                SubscribeVRAEvents(false);
                m_vroaWrapper.Close();
                VRAPlaylistManager.Reset();
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            // Repeated calls are ignored, so defaults and subscriptions are applied once per
            // activation.
            if (IsActive)
            {
                return;
            }

            // The audiometer and outputs view model are fetched lazily and kept across
            // activations.
            if (m_audiometer == null)
            {
                m_audiometer = VROAViewModel.Hardware.Device.GetInterface<IAudiometer>();
            }

            if (m_outputsViewModel == null)
            {
                SetOutputsViewModel();
            }

            base.Activate(loadDefaults);

            // Every audiometer change in this block shares one SuspendUpdate scope.
            using (new SuspendUpdate(m_audiometer))
            {
                if (loadDefaults)
                {
                    SignalType = VRACommonSettings.DefaultSignalType;
                    Level = AudiometryGeneralSettings.DefaultLevel;
                    PulseType = VRACommonSettings.DefaultPulseType;
                }

                m_audiometer.AudioMode = Common.Interfaces.Enums.AudioMode.Tone;

                // The configured test audio mode is resolved against the current output type.
                AudioMode = VRACommonSettings.TestAudioMode.ToAudioMode(OutputType);

                SignalChannel.IsSignalPresented = m_isSignalPresented;
                SignalChannel.PulseType = m_pulseType;
                // The output channel is built for the current ear side of the audiometry view
                // model.
                SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
                SignalChannel.SignalType = SignalType;
                SignalChannel.Frequency = m_frequency;
                SignalChannel.Level = m_level;

                SetPulseTiming();
                m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;
            }

            if (loadDefaults)
            {
                VRAPlaylistManager.Load();
            }

            // Removing before adding leaves exactly one playlist handler however often Activate
            // runs.
            VRAPlaylistManager.PropertyChanged -= OnVRAPlaylistManagerPropertyChanged;
            VRAPlaylistManager.PropertyChanged += OnVRAPlaylistManagerPropertyChanged;
            // Runs last because it returns unless IsActive holds.
            NALVROASetup();
        }

        public override void Deactivate(bool resetTest)
        {
            if (!IsActive)
            {
                return;
            }

            // Because IsDeviceConnected is cleared first, the StopVRA call here skips SaveResults
            // and QuitTest on the wrapper.
            if (resetTest)
            {
                IsDeviceConnected = false;
                StopVRA();
            }

            VRAPlaylistManager.PropertyChanged -= OnVRAPlaylistManagerPropertyChanged;
            SubscribeVRAEvents(false);

            base.Deactivate(resetTest);

            // Without a reset, the wrapper stays open and only its handlers are detached, so
            // reactivation just resubscribes.
            if (resetTest)
            {
                m_vroaWrapper.Close();
                VRAPlaylistManager.Reset();
            }

            // The signal, masking and timer are always cleared, whether or not the test is reset.
            IsSignalPresented = false;
            IsMaskingPresented = false;
            m_signalTimer.IsActive = false;
        }

        /// <summary>
        /// Set from device events and cleared on reset; StopVRA asks the wrapper to save and quit
        /// only while it is true.
        /// </summary>
        public bool IsDeviceConnected
        {
            get
            {
                return m_isDeviceConnected;
            }

            set
            {
                SetProperty(value, ref m_isDeviceConnected);
            }
        }

        public override VROADataSet DataSet
        {
            get
            {
                return base.DataSet;
            }

            // Equal values return early; otherwise TestLog is announced too, because it reads the
            // new DataSet's TestLogData.
            set
            {
                if (DataSet == value)
                {
                    return;
                }

                base.DataSet = value;
                OnPropertyChanged("TestLog");
            }
        }

        private void AddTestLog(string s)
        {
            // Null or empty messages are dropped.
            if (string.IsNullOrEmpty(s))
            {
                return;
            }

            // The first message creates the collection, and the TestLog setter stores it in the
            // current DataSet.
            if (TestLog == null)
            {
                IObservableCollection<string> temp = new AsyncObservableCollection<string>();
                TestLog = temp;
            }

            TestLog.Add(s);
        }

        public IObservableCollection<string> TestLog
        {
            get
            {
                // No collection of its own: it is whatever the current DataSet holds, or null
                // without a DataSet.
                return DataSet?.TestLogData;
            }

            private set
            {
                // The callback writes the new collection into DataSet.TestLogData and does nothing
                // when there is no DataSet.
                SetProperty(value, TestLog, () =>
                {
                    VROADataSet dataSet = DataSet;
                    if (dataSet == null)
                    {
                        return;
                    }

                    dataSet.TestLogData = value;
                });
            }
        }

        public TestModeEntry TestMode
        {
            get
            {
                return m_testMode;
            }

            set
            {
                SetProperty(value, ref m_testMode);
            }
        }

        public override bool ShowLevel2 => false;
        public override bool IsMaskingSupported => false;
        /// <summary>
        /// Builds one rounded maximum tone level per entry of m_frequencies, in the same order, and
        /// hands the whole array to the wrapper. The Tone signal type is used whatever SignalType
        /// is set.
        /// </summary>
        private void UpdateVROAMaxLevels()
        {
            // VROA Max Levels
            int[] maxLevels = new int[m_frequencies.Length];

            for (int index = 0; index < m_frequencies.Length; index++)
            {
                maxLevels[index] = RoundLevel((int)SignalChannel.GetMaxLevel(m_frequencies[index], Common.Interfaces.Enums.SignalType.Tone), SignalChannel);
            }

            m_vroaWrapper.MaxTestLevels = maxLevels;
        }

        private void UpdateVROATransducerType()
        {
            // Without a transducer the type is not sent, but the binaural convention and max
            // levels still are.
            if (SignalChannel.OutputChannel?.Transducer != null)
            {
                // VROA
                m_vroaWrapper.TransducerType = ConvertAUDTransducerTypeToVROATransducerType(SignalChannel.OutputChannel?.Transducer);

                // Free field with FFBinaural forces both ears, except in Conditioning, where the
                // ear stays as is.
                if (SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.FFBinaural
                    && TestMode != TestModeEntry.Conditioning)
                {
                    Earside = Earside.Both;
                }
            }

            m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;

            UpdateVROAMaxLevels();
        }

        /// <summary>
        /// Handler for device status events. It returns 1 only for DEVICE_PRESS_GO, after StartVRA;
        /// every other event falls through to return 0.
        /// </summary>
        private int OnVROAEvent(VROAEventType vroaEventType, int param)
        {
            switch (vroaEventType)
            {
                case VROAEventType.DEVICE_CONNECTED:
                    IsDeviceConnected = true;
                    m_wasDeviceConnected = true;
                    break;
                case VROAEventType.DEVICE_DISCONNECTED:
                    IsDeviceConnected = false;
                    break;
                case VROAEventType.DEVICE_PRESS_STOP:
                    StopVRA();
                    break;
                case VROAEventType.DEVICE_PRESS_GO:
                    StartVRA();
                    return 1;
                case VROAEventType.DEVICE_TIMEOUT:
                    IsDeviceConnected = false;
                    StopVRA();
                    // Keeps true if a connect was seen earlier; otherwise records false.
                    m_wasDeviceConnected = m_wasDeviceConnected ?? false;
                    break;
                case VROAEventType.TEST_MODE_STATUS_CHANGED:
                    // The numeric param is mapped to TestModeEntry by its underlying value.
                    TestMode = (TestModeEntry)System.Enum.Parse(typeof(TestModeEntry), param.ToString());
                    AddTestLog($"{VRAResources.VRATestModeMessage}: {TestMode}");
                    break;
                case VROAEventType.UNKNOWN:
                    SuiteProps.WarningMessageBox(Resources.Unknown, null);
                    break;
            }

            return 0;
        }

        private void OnVROAStimulusPresentEvent(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration)
        {
            // A stimulus arriving while the test is not running makes the wrapper save and quit,
            // and no signal is played.
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
                return;
            }

            using(new SuspendUpdate(m_audiometer))
            {
                // Conditioning and non-free-field outputs both take the device's ear index as an
                // Earside value; only free field with FFBinaural outside Conditioning becomes
                // Both.
                if (TestMode == TestModeEntry.Conditioning)
                {
                    Earside = (Earside)ear;
                }
                else if ((SignalChannel.OutputChannel?.Transducer.Type == TransducerType.FF) && VRACommonSettings.FFBinaural)
                {
                    Earside = Earside.Both;
                }
                else
                {
                    Earside = (Earside)ear;
                }

                Frequency = frequency;
                Level = level;
            }

            // Milliseconds become whole seconds by integer division, so 2500 ms gives 2 and 800 ms
            // gives 0.
            VROASettings.IVRASignalTime = msDuration / 1000;
            // Starts the signal through Test, which also stops the test when no real audiometer is
            // present.
            Test(true);
        }

        private void OnVROARewardPresentEvent(int rewardId, int msDuration)
        {
            // The wrapper is told to save and quit when the test is not running, and the reward is
            // still selected and played.
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }

            // The reward id picks the video from the playlist before playback.
            VRAPlaylistManager.Select(rewardId);

            PlayVideo(TimeSpan.FromMilliseconds(msDuration));
        }

        private void OnVROARewardPresent2MonitorsEvent(int rewardId, int msDuration, int screenSide)
        {
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }            

            VRAPlaylistManager.Select(rewardId);

            // Same as the single-monitor reward, but the integer screen side selects where the
            // video plays.
            PlayVideo(screenSide.ToScreenSide(), TimeSpan.FromMilliseconds(msDuration));
        }

        /// <summary>
        /// Stores the thresholds the wrapper reports, index-aligned with m_frequencies. Nothing is
        /// stored when the output channel has no transducer, but the log is still appended.
        /// </summary>
        private void OnVROASaveResultsEvent(int[] leftThresholds, int[] rightThresholds, string log)
        {
            if (SignalChannel.OutputChannel?.Transducer != null)
            {
                // Free field with ScoreAlwaysAsBinaural scores both ears as one curve, taking the
                // better (lower) ear per frequency. Left 40 and right 35 store 35; left 999 and
                // right 30 store 30; both 999 stores nothing.
                if (SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
                {
                    AddTestLog($"{SettingsResources.FreeFieldBinauralScoring}: {VRACommonSettings.ScoreAlwaysAsBinaural.ToString()}");
                    Earside = Earside.Both;
                    for (int index = 0; index < m_frequencies.Length; index++)
                    {
                        var level = Math.Min(leftThresholds[index], rightThresholds[index]);
                        StorePoint(Earside.Both, m_frequencies[index], level);
                    }
                }
                else if (Earside == Earside.Both)
                {
                    for (int index = 0; index < m_frequencies.Length; index++)
                    {
                        StorePoint(Earside.Both, m_frequencies[index], leftThresholds[index]);
                    }
                }
                else
                {
                    // Each ear is written only if at least one of its values differs from
                    // NAL_NO_LEVEL; single entries at that value are skipped again in StorePoint.
                    if (leftThresholds.Any(level => level != NAL_NO_LEVEL))
                    {
                        for (int index = 0; index < m_frequencies.Length; index++)
                        {
                            StorePoint(Earside.Left, m_frequencies[index], leftThresholds[index]);
                        }
                    }

                    if (rightThresholds.Any(level => level != NAL_NO_LEVEL))
                    {
                        for (int index = 0; index < m_frequencies.Length; index++)
                        {
                            StorePoint(Earside.Right, m_frequencies[index], rightThresholds[index]);
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(log))
            {
                AddTestLog(FormatTestLog(log));
            }
        }

        /// <summary>
        /// Looks up the threshold curve matching ear, selected transducer, audio mode and aided
        /// state. It returns null when none exists and create is false; with create true, it builds
        /// a curve from the current signal settings, subscribes to its changes and adds it to the
        /// DataSet.
        /// </summary>
        public AudiometryCurveData GetCurrentAudiogram(Earside earside, bool create = false)
        {
            AudiometryCurveData audiometryCurveData = DataSet.GetAudiogram(earside, OutputsViewModel.SelectedOutputViewModel.Transducer, AudioMode, ThresholdType.Threshold, m_isAided);
            if (audiometryCurveData == null && create)
            {
                audiometryCurveData = DataSet.CreateCurve();
                audiometryCurveData.AudioMode = m_audioMode;
                audiometryCurveData.Signal = SignalChannel.SignalType;
                audiometryCurveData.IsPulsed = SignalChannel.PulseType.IsPulsed();
                audiometryCurveData.ThresholdType = ThresholdType.Threshold;
                audiometryCurveData.TransducerData = new TransducerData(OutputsViewModel.SelectedOutputViewModel.Transducer, earside);
                audiometryCurveData.Earside = earside;
                audiometryCurveData.IsAided = m_isAided;
                audiometryCurveData.CollectionChanged += OnAudiometryCurveDataCollectionChanged;
                DataSet.Add(audiometryCurveData);
            }

            return audiometryCurveData;
        }

        /// <summary>
        /// Writes one threshold onto the matching curve, creating the curve if needed.
        /// </summary>
        private void StorePoint(Common.Interfaces.Enums.Earside earside, int frequency, int level, AudStatus status = AudStatus.Heard)
        {
            if (level == NAL_NO_LEVEL)
            {
                return;
            }

            // Both is replaced by the current Earside, so binaural scoring lands on the curve for
            // whatever ear side is set.
            AudiometryCurveData curve = GetCurrentAudiogram(earside == Common.Interfaces.Enums.Earside.Both ? Earside : earside, create: true);
            // Read-only curves are left unchanged.
            if (curve.IsReadOnly)
            {
                return;
            }

            // Re-stamps the curve with the current output transducer when it differs or is
            // missing.
            if (curve.TransducerData?.Transducer?.Equals(OutputsViewModel.Transducer) != true)
            {
                curve.TransducerData = new TransducerData(OutputsViewModel.Transducer, earside);
            }

            bool isMaskingPresented = MaskingChannel.IsSignalPresented;
            // At most one point per frequency is kept: an existing point is updated instead of
            // adding another.
            AudiometryDataPoint point = curve.FirstOrDefault(n => n.Frequency == frequency);
            if (point == null)
            {
                point = new AudiometryDataPoint
                {
                    Frequency = frequency,
                    Level = (double)level,
                    MaskingLevel = isMaskingPresented ? Level2 : (int?)null,
                    Status = status
                };

                curve.Add(point);

            }
            else if (isMaskingPresented || AudiometryViewSettings.ShowUnmaskedPoints)
            {
                point.SetThreshold(level, status, isMaskingPresented ? Level2 : (int?)null);
            }
            else
            {
                point.SetUnmaskedThreshold(level, status);
            }

            // Refreshes the delete command's state, since the curve contents have changed.
            DeletePointCommand.Update();
        }

        protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            // Short-circuits: null or undeletable curves return false without touching the
            // DataSet.
            return curveData != null && CanDeleteCurve(curveData) && DataSet.Remove((AudiometryCurveData)curveData);
        }

        public override void ClearData()
        {
            // Clears the curves and the log; both calls do nothing without a DataSet.
            DataSet?.Clear();
            DataSet?.TestLogData?.Clear();
        }

        #region Driven Signal
        protected override bool AllowTestWithoutScreens => false;

        /// <summary>
        /// The signal timer is enabled even if the base does not start; the start entries are
        /// logged only when IsVRAStarted is true afterwards.
        /// </summary>
        protected override void StartVRA()
        {
            base.StartVRA();
            m_signalTimer.IsActive = true;

            if(IsVRAStarted)
            {
                AddTestLog($"{VRAResources.VRATestStartedLogMessage} {DateTime.Now}");                
                AddTestLog($"{Resources.Transducer}: {SignalChannel.OutputChannel.Transducer}");
            }
        }

        protected override void StopVRA()
        {            
            // Guarding on IsVRAStarted makes repeated stops, from device events and commands, do
            // nothing.
            if (!IsVRAStarted)
            {
                return;
            }

            m_signalTimer.IsActive = false;
            base.StopVRA();
            // Cleared here as well, so later stimulus and reward events see the test as stopped.
            IsVRAStarted = false;

            // The wrapper is asked to save results and quit only while the device is connected.
            if (IsDeviceConnected)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }

            AddTestLog($"{VRAResources.VRATestStoppedLogMessage} {DateTime.Now}");
        }

        /// <summary>
        /// Guards StartSignal and StopSignal so each runs once per stimulus.
        /// </summary>
        public bool IsSignalStarted
        {
            get
            {
                return m_isSignalStarted;
            }

            set
            {
                SetProperty(value, ref m_isSignalStarted);
            }
        }

        protected override void Test(bool test)
        {
            // Only a true request starts anything; false is ignored.
            if (!test)
            {
                return;
            }

            // Stop IVA when iAudio Device is disconnected
            if (m_audiometer == null || m_audViewModel.Hardware.Device.IsSimulated)
            {
                StopVRA();
                return;
            }

            if (!IsSignalStarted)
            {
                StartSignal();
            }
        }

        /// <summary>
        /// Presents the signal and starts both timers. With IVRASignalTime 3 and ResponseWindow 2,
        /// the signal lasts 3 s and the response window 5 s.
        /// </summary>
        private void StartSignal()
        {
            if (IsSignalStarted)
            {
                return;
            }

            IsSignalStarted = true;

            SignalChannel.IsSignalPresented = true;            

            m_signalTimer.Start(TimeSpan.FromSeconds(VROASettings.IVRASignalTime));
            m_responseWindow.Interval = TimeSpan.FromSeconds(VROASettings.ResponseWindow + VROASettings.IVRASignalTime);
            m_responseWindow.Start();
        }

        /// <summary>
        /// Stops any running signal before the base stop runs.
        /// </summary>
        protected override void Stop()
        {
            StopSignal();
            base.Stop();
        }

        /// <summary>
        /// Clears the signal. The response window keeps running until its next tick, when the
        /// handler added here stops it.
        /// </summary>
        protected void StopSignal()
        {
            if (!IsSignalStarted)
            {
                return;
            }

            IsSignalStarted = false;

            m_responseWindow.Tick += (object o, EventArgs args) => 
            {
                m_responseWindow.Stop(); 
            };

            SignalChannel.IsSignalPresented = false;
        }
#endregion

        #region VROA

        /// <summary>
        /// Subscribing first detaches every handler, so repeated calls do not stack duplicate
        /// handlers on the wrapper.
        /// </summary>
        void SubscribeVRAEvents(bool subscribe)
        {
            if (subscribe)
            {
                SubscribeVRAEvents(false);
                m_vroaWrapper.VROAEvent += OnVROAEvent;
                m_vroaWrapper.VROAPresentStimulus += OnVROAStimulusPresentEvent;
                m_vroaWrapper.VROAPresentReward += OnVROARewardPresentEvent;
                m_vroaWrapper.VROASaveResults += OnVROASaveResultsEvent;
                m_vroaWrapper.VROAPresentReward2Monitors += OnVROARewardPresent2MonitorsEvent;
            }
            else
            {
                m_vroaWrapper.VROAEvent -= OnVROAEvent;
                m_vroaWrapper.VROAPresentStimulus -= OnVROAStimulusPresentEvent;
                m_vroaWrapper.VROAPresentReward -= OnVROARewardPresentEvent;
                m_vroaWrapper.VROASaveResults -= OnVROASaveResultsEvent;
                m_vroaWrapper.VROAPresentReward2Monitors -= OnVROARewardPresent2MonitorsEvent;
            }
        }

        private void NALVROASetup()
        {
            // Setup runs only while active and with the wrapper closed, so an open connection is
            // not reinitialised; its handlers are only reattached.
            if (!IsActive)
            {
                return;
            }

            if (m_vroaWrapper.IsOpen)
            {
                SubscribeVRAEvents(true);
                return;
            }

            // On a failed open the handlers are detached and an error is shown; the remaining
            // setup values are still sent to the wrapper.
            SubscribeVRAEvents(true);
            if (!m_vroaWrapper.Open(this.Configuration.MainWindowHandle, m_portNumber))
            {
                SubscribeVRAEvents(false);
                SuiteProps.MessageBox(VRAResources.VRACannotConnectToApp, Resources.Error, MessageBoxButton.OK, null);
            }

            UpdateVROATransducerType();

            // VROA Frequencies
            bool[] frequencies = new bool[16];
            // All 16 entries of the frequency availability array are set true.
            for (int index = 0; index < 16; index++)
            {
                frequencies[index] = true;
            }
            m_vroaWrapper.AvailableTestFrequencies = frequencies;

            // Reward titles are the selected playlist's video names joined by comma and space,
            // such as "A, B"; with no playlist selected, nothing is sent.
            if (VRAPlaylistManager.SelectedPlaylist != null)
            {
                // VROA Rewards
                m_vroaWrapper.RewardsTitles = string.Join(", ", VRAPlaylistManager.SelectedPlaylist.RewardVideos.Select((item) =>
                {
                    return item.RewardVideoName;
                }));
            }

            m_vroaWrapper.PatientStatus = true;
            m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;
        }

        /// <summary>
        /// Changing the playlist rebuilds the connection, so NALVROASetup sends the new reward
        /// titles.
        /// </summary>
        private void OnVRAPlaylistManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedPlaylist")
            {
                ResetWrapper();
            }
        }
        #endregion

        #region helpers
        /// <summary>
        /// Callers check that the output channel has a transducer before calling.
        /// </summary>
        private VROATransducerType ConvertAUDTransducerTypeToVROATransducerType(ITransducer transducer)
        {
            // The checks run in order; Undefined throws, and an air-conduction phone that is not
            // supra-aural counts as inserts.
            if (transducer.Type == TransducerType.Bone) return VROATransducerType.BC;
            if (transducer.Type == TransducerType.FF) return VROATransducerType.FF;
            if (transducer.Type == TransducerType.Undefined) throw new Exception("Unable to convert to VROATransducerType");
            if (transducer.SubType == TransducerSubType.SupraAural) return VROATransducerType.Headphone;
            return VROATransducerType.Inserts;
        }
        /// <summary>
        /// Turns the wrapper's coded log into readable text by plain substring replacement, in
        /// order. For example, "E1F2" becomes "RIGHT 1 kHz @ ".
        /// </summary>
        private string FormatTestLog(string log)
        {
            log = log.Replace("E0", "LEFT ");
            log = log.Replace("E1", "RIGHT ");
            log = log.Replace("E2", "BINAURAL ");

            log = log.Replace("Z0", "🔕 ");  // Setup
            log = log.Replace("Z1", "❌ ");  // No Response
            log = log.Replace("Z2", "⚠ ");  // Unsure
            log = log.Replace("Z3", "✔ "); // Response

            log = log.Replace("F0", "250 Hz @  ");
            log = log.Replace("F1", "500 Hz @ ");
            log = log.Replace("F2", "1 kHz @ ");
            log = log.Replace("F3", "1.5 kHz @ ");
            log = log.Replace("F4", "2 kHz @ ");
            log = log.Replace("F5", "3 kHz @ ");
            log = log.Replace("F6", "4 kHz @ ");
            log = log.Replace("F7", "8 kHz @ ");

            // Every "dB" gets the current audio mode appended, and "NL" markers are removed.
            log = log.Replace("dB", $" dB {AudioMode}: ");
            log = log.Replace("NL", string.Empty);

            return log;
        }

        /// <summary>
        /// Shows the VROA log of a stored session in a topmost, non-modal window. Sessions without
        /// VROA data or with an empty log show nothing.
        /// </summary>
        protected override void ViewLog(ISession session)
        {
            if (session == null)
            {
                return;
            }

            VROADataSet vroaData = session.FirstOrDefault(n => n.TestId == TestId.VROA) as VROADataSet;
            if (vroaData == null)
            {
                return;
            }

            if (vroaData.TestLogData != null &&
                vroaData.TestLogData.Count != 0)
            {
                StringBuilder sb = new StringBuilder();

                // Entries are appended with no separator between them, then loaded into the
                // document as plain text.
                foreach (string item in vroaData.TestLogData)
                {
                    sb.Append(item);
                }
                FlowDocument document = new FlowDocument();
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString()));
                TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
                range.Load(stream, DataFormats.Text);
                Window window = new Window
                {
                    Topmost = true,
                    Title = $"{Resources.LogFileLabel} {session.ToString()}",
                    Content = document
                };

                window.Show();
            }
        }

        /// <summary>
        /// Full teardown then setup: with the wrapper closed, NALVROASetup takes its open path and
        /// resends every setting.
        /// </summary>
        protected override void ResetWrapper()
        {
            IsDeviceConnected = false;
            SubscribeVRAEvents(false);
            m_vroaWrapper.Close();
            NALVROASetup();
        }
        #endregion

        #region event implementations
        protected override void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            // A new signal type resends the max levels; a new output channel resends the
            // transducer type, which also resends the max levels.
            switch (agrs.PropertyName)
            {
                case "SignalType":
                    UpdateVROAMaxLevels();
                    break;
                case "OutputChannel":
                    UpdateVROATransducerType();
                    break;
                default:
                    break;
            }

            // The base handler runs after the wrapper is updated.
            base.OnMainChannelPropertyChanged(sender, agrs);
        }

        protected override void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Switching FFBinaural on with a free-field output moves to both ears at once; the
                // wrapper gets the new convention either way.
                case "FFBinaural":
                    if (SignalChannel.OutputChannel?.Transducer != null &&
                        SignalChannel.OutputChannel.Transducer.Type.IsFF() &&
                        VRACommonSettings.FFBinaural)
                    {
                        Earside = Earside.Both;
                    }
                    m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;
                    break;
                default:
                    break;
            }

            base.OnVROASettingsPropertyChanged(sender, e);
        }
        #endregion
        /// <summary>
        /// Reports whether the device ever connected, as Success or Error; without any connect or
        /// timeout event no metric is sent.
        /// </summary>
        protected override IList<(string, object)> TelemetryMetrics 
        {
            get
            {
                if (m_wasDeviceConnected.HasValue)
                {
                    var result = new List<(string, object)>();
                    result.Add(("iDeviceUsed", m_wasDeviceConnected.Value ? "Success" : "Error"));
                    return result;
                }
                return null;
            }        
        }
        public override bool CommandExecuter(Commands command)
        {
            // Test toggling and stopping are handled here and return true; playing a video falls
            // through to the base command handler afterwards.
            switch (command)
            {
                case Commands.TestToggle:
                    Test(true);
                    return true;
                case Commands.VRAStopTest:
                    StopVRA();
                    return true;
                case Commands.VRAPlayVideo:
                    PlayVideo(); break;
            }

            return base.CommandExecuter(command);
        }

        #region bindable properties
        /// <summary>
        /// Clears the current log collection; it does nothing when there is none.
        /// </summary>
        public ICommand ClearLogCommand { get; }
        #endregion

        /// <summary>
        /// The view binds to this view model.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return new VRATestView(this);
        }
    }
}
