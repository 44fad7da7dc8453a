/*
 * Provides the shared base for speech audiometry tests. It drives an audiometer's signal and
 * masking channels from a speech source, which can be the file player, the CD player, the word
 * list player or a microphone. It also tracks input gains and VU meter levels, and keeps a current
 * curve and data point for scoring. Activate wires the hardware channels, players and settings
 * handlers, and Deactivate removes them; in between, change handlers on the channels, players and
 * settings feed hardware and UI changes back into this state. Presentation flows IsTesting →
 * IsSignalPresented → SignalChannel and the players, so ending a test also stops playback.
 * ActivateWordList switches between media mode and word list mode, and word list mode saves and
 * restores overridden settings through a WordlistSaveState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Modules.BaseModule.ViewModels.Common;
using Common.Config.Suite;
using Common.Config.Suite.Aud;
using Common.Config.TestSettings.Aud.Audiometry;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Config.TestSettings.Aud.SpeechRecognition;
using Common.Config.TestSettings.Aud.WordRecognition;
using Common.Data.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Helpers;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.ViewModels;
using Common.Icons;
using Common.SuiteTools;

namespace Modules.AudBaseModule.ViewModels
{
    internal abstract partial class BaseSpeechTestViewModel : BaseAudiometryTestViewModel, ISpeechTest
    {
        #region Variables

        /// <summary>
        /// Backing field for IsTesting. Activate and IsSignalPresented also read it directly to
        /// decide what the channels present.
        /// </summary>
        protected bool m_isTesting;

        /// <summary>
        /// Backing field for IsSignalPresented.
        /// </summary>
        protected bool m_isSignalPresented;

        #region Speech Sources

        /// <summary>
        /// Backing field for CurrentDataPoint. Its setter also copies the value into
        /// CurrentCurveData.
        /// </summary>
        private SpeechDataPoint m_currentDataPoint;

        /// <summary>
        /// Backing field for CurrentCurveData. Every change goes through OnCurrentCurveDataChanged
        /// with the old and new values.
        /// </summary>
        private SpeechCurveData m_currentCurveData;

        /// <summary>
        /// Filtered view over the word recognition curves. The predicate keeps only curves whose
        /// data match the current AudioMode, and OnAudioModeChanged calls Update to apply it again.
        /// The base collection starts as null, so WordRecognitionCurveViewModels returns null until
        /// one is assigned.
        /// </summary>
        protected FilteredObservableCollection<WordRecognitionCurveViewModel> m_filteredWrCurveViewModels;

        /// <summary>
        /// Same filter as the word recognition view, applied to speech recognition threshold
        /// curves. SpeechRecognitionCurveViewModels returns null while no base collection is set.
        /// </summary>
        protected FilteredObservableCollection<SpeechRecognitionCurveViewModel> m_filteredSrtCurveViewModels;

        /// <summary>
        /// Read once in the constructor from the suite settings. GetDefaultWordListType takes its
        /// default word list types from here.
        /// </summary>
        protected readonly LocalizationSettings m_localizationSettings;

        /// <summary>
        /// Backing field for CurrentSpeechPointViewModel. UpdateCurrentSpeechPointViewModel
        /// rebuilds it from the current curve.
        /// </summary>
        protected SpeechPointViewModel m_currentSpeechPointViewModel;

        /// <summary>
        /// True while the side panel at index 1 is active. ListName, MediaPlayer, Playlist and
        /// EffectiveSignalChannelSide then use the word player and selected speech material instead
        /// of the media players.
        /// </summary>
        protected bool m_isWordList;

        /// <summary>
        /// Built once with the configured PTA frequencies. GetPTAValue reassigns its CurveData on
        /// every call, so it keeps the last audiogram queried.
        /// </summary>
        protected readonly PTACalculator m_ptaCalculator;

        /// <summary>
        /// Backing field for IsCalibrating.
        /// </summary>
        protected bool m_isCalibrating;

        #endregion Speech Sources

        #region VU Meter

        /// <summary>
        /// Current VU meter level
        /// </summary>
        protected double[] m_vuMeterLevel = { -120, -120 };

        /// <summary>
        /// Current Input gains
        /// </summary>
        protected double[] m_inputGain = new double[AudConstants.SIDE_COUNT];

        /// <summary>
        /// One updater per side. Setting its Value leads to InputGainUpdateAction for that side,
        /// which writes the gain to the hardware.
        /// </summary>
        protected readonly IntervalUpdater<double>[] m_inputGainUpdater = new IntervalUpdater<double>[AudConstants.SIDE_COUNT];

        /// <summary>
        /// Snapshot of the settings that word list defaults override. ActivateWordList creates it
        /// for word list mode, and restores and clears it when panel 0 becomes active.
        /// </summary>
        private WordlistSaveState m_wordlistSaveState;


        #endregion VU Meter
        #endregion Variables

        /// <summary>
        /// Supplied by derived tests. OnAudioModeChanged pushes the current audio mode into it.
        /// </summary>
        public abstract SpeechGraphViewModel SpeechGraphViewModel { get; }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="moduleController"></param>
        /// <param name="audViewModel"></param>
        public BaseSpeechTestViewModel(TestId testId, IModuleController moduleController, AudViewModel audViewModel)
            : base(testId, moduleController, audViewModel)
        {
            // The initial signal type and level come from the SpeechSettings that the derived test
            // supplies.
            m_signalType = SpeechSettings.DefaultSignal;
            m_level = SpeechSettings.DefaultLevel;

            // Masking starts as a noise signal. UpdateSpeechMaterialState and the
            // MaskingSignalType setter may change it later.
            m_maskingSignalType = SignalType.Noise;

            // The predicates read AudioMode each time they run, so a later Update filters against
            // the current mode, not the mode at construction.
            m_filteredWrCurveViewModels = new FilteredObservableCollection<WordRecognitionCurveViewModel>(null,c => c.SpeechCurveData.MatchAudioMode(AudioMode));
            m_filteredSrtCurveViewModels = new FilteredObservableCollection<SpeechRecognitionCurveViewModel>(null, c => c.SpeechCurveData.MatchAudioMode(AudioMode));
            
            // Each updater captures its own side constant, so the left updater always calls
            // InputGainUpdateAction with LEFT and the right one with RIGHT.
            m_inputGainUpdater[AudConstants.LEFT] = new IntervalUpdater<double>(null, 0, 40) { UpdateAction = v => InputGainUpdateAction(AudConstants.LEFT, v) };
            m_inputGainUpdater[AudConstants.RIGHT] = new IntervalUpdater<double>(null, 0, 40) { UpdateAction = v => InputGainUpdateAction(AudConstants.RIGHT, v) };

            // Adds a data editor entry to the test's action list, which opens ShowDataEditor.
            m_actions.Add(new BaseAction(Resources.DataEditor, new ManualCommand(() => ShowDataEditor(), null), new EditIconLight(), null, null));

            // The calculator starts without curve data. GetPTAValue assigns an audiogram before
            // each read.
            m_ptaCalculator = new PTACalculator(AudiometryGeneralSettings.PTAFrequencies, null);
            // Creates the masking signals view model with no custom signal. The MaskingSignalType
            // setter and the SignalType branch of OnMainChannelPropertyChanged keep it updated
            // afterwards.
            CreateMaskingSignalsViewModel(CustomSignalType.None);

            m_localizationSettings = moduleController.SettingsManager.GetSetting<SuiteSettings>().LocalizationSettings;
            // The command parameter goes through ConvertToDouble with the invariant culture, so
            // "0.5" parses as 0.5 whatever the UI culture is.
            StoreScoreCommand = new GenericManualCommand<double>(w => StoreScore(w), null, ConvertToDouble, null);
            StorePointStatusCommand = new GenericCommand<AudStatus>(StorePointStatus);
            StorePointCommand = new GenericManualCommand<Point>(StorePoint, null);

            // The calibrate command only switches calibration on. ActivateWordList turns it off
            // when it switches to panel 0.
            CalibrateCommand = new ManualCommand(() => IsCalibrating = true);
        }


        #endregion Constructor

        #region Protected properties


        protected SpeechMaterialViewModel SpeechMaterialViewModel => AudViewModel.SpeechMaterialViewModel;

        protected ISpeechMaterial SelectedSpeechMaterial => SpeechMaterialViewModel.SelectedSpeechMaterial;

        public AudViewModel AudViewModel => m_audViewModel as AudViewModel;

        /// <summary>
        /// Builds a "playlist/list" label for the current source. In word list mode it comes from
        /// the active word player, otherwise from the media track that is playing, and it is null
        /// when neither applies.
        /// </summary>
        protected string ListName
        {
            get
            {
                if (m_isWordList)
                {
                    if (WordPlayerViewModel != null && WordPlayerViewModel.IsActive)
                        return WordPlayerViewModel.PlayListName + @"/" + WordPlayerViewModel.WordListName;
                    return null;
                }

                // In media mode a label exists only while the player is playing.
                if (MediaPlayer.IsPlaying)
                {
                    if (MediaPlayerViewModel?.SelectedTrack == null)
                        return null;
                    var trackName = MediaPlayerViewModel.SelectedTrack.Name;

                    if (string.IsNullOrEmpty(trackName))
                        return null;
                    // Drops a short leading track number. If the name starts with a digit and a
                    // space or dash appears before position 3, the text up to and including that
                    // character is cut. Example: "1-Sentences" has the dash at index 1 and becomes
                    // "Sentences", "12 Words" becomes "Words", while "123 Words" stays as it is
                    // because its space is at index 3.
                    if (char.IsDigit(trackName[0]))
                    {
                        int index = trackName.IndexOfAny(new[] { ' ', '-' });
                        if (index != -1 && index < 3)
                            trackName = trackName.Substring(index + 1);
                    }
                    // The playlist name is added as a prefix only when it is not empty.
                    if (!string.IsNullOrEmpty(MediaPlayerViewModel.Playlist?.Name))
                        return MediaPlayerViewModel.Playlist.Name + @"/" + trackName;
                    return trackName;
                }

                return null;
            }
        }

        protected MediaPlayerViewModel MediaPlayerViewModel
        {
            // The CD player is used only for a Cd signal. Every other signal type, including the
            // microphone, maps to the file player.
            get { return SignalType == SignalType.Cd ? CdPlayerViewModel : FilePlayerViewModel; }
        }

        protected IMediaPlayer MediaPlayer
        {
            get
            {
                // Word list mode uses the word player's media player, and media mode uses the
                // selected media player.
                return !m_isWordList
                    ? MediaPlayerViewModel?.MediaPlayer
                    : WordPlayerViewModel?.MediaPlayer;
            }
        }

        /// <summary>
        /// In word list mode the playlist comes from the selected speech material, not the media
        /// player.
        /// </summary>
        protected IPlaylist Playlist => !m_isWordList ? MediaPlayerViewModel.Playlist : SelectedSpeechMaterial?.Playlist;

        /// <summary>
        /// Follows the test's settings and falls back to false when the test has no SpeechSettings.
        /// </summary>
        protected override bool AutoLockMaskingLevel => SpeechSettings?.AutoLockMaskingLevel ?? false;

        public SpeechRecognitionSettings SpeechRecognitionSettings => m_audSettings.SpeechRecognitionSettings;

        public WordRecognitionSettings WordRecognitionSettings => m_audSettings.WordRecognitionSettings;

        public GeneralSpeechSettings GeneralSpeechSettings => m_audSettings.GeneralSpeechSettings;

        public SpeechNormCurveSettings SpeechNormCurveSettings => GeneralSpeechSettings.NormCurveSettings;

        protected InputCalibrationSettings InputCalibrationSettings => AudViewModel.InputCalibrationSettings;

        /// <summary>
        /// Returns null in this base. The constructor, GetDefaultLevel, Activate and
        /// SetOutputsViewModel all read members from it, so derived tests must supply it.
        /// </summary>
        public virtual BaseSpeechSettings SpeechSettings => null;

        protected WordPlayerViewModel WordPlayerViewModel => AudViewModel.WordPlayerViewModel;

        protected MediaPlayerViewModel FilePlayerViewModel => AudViewModel.FilePlayerViewModel;

        protected MediaPlayerViewModel CdPlayerViewModel => AudViewModel.CdPlayerViewModel;

        /// <summary>
        /// Tells the base audiometry view model that this test is a speech test.
        /// </summary>
        protected override bool IsSpeechAudiometry => true;

        #endregion Protected properties

        #region Protected methods

        /// <summary>
        /// Starts or stops the audiometer's hardware player that matches the signal type: the wave
        /// player for file signals and the CD player for CD signals. Other signal types do nothing.
        /// A start is refused while IsTestActionEnabled is false, but a stop always goes through.
        /// </summary>
        protected void StartPlayer(bool start)
        {
            if (start && !IsTestActionEnabled)
                return;

            if (m_signalType.IsFile())
            {
                if (start)
                    m_audiometer.WavePlayer?.Play();
                else
                    m_audiometer.WavePlayer?.Stop();
            }
            else if (m_signalType.IsCd())
            {
                if (start)
                    m_audiometer.CdPlayer?.Play();
                else
                    m_audiometer.CdPlayer?.Stop();
            }
        }

        #endregion Protected methods

        #region public properties

        /// <summary>
        /// False by default. EffectiveSignalChannelSide and UpdateSpeechMaterialState switch to
        /// both ears for binaural word lists only when a derived test returns true.
        /// </summary>
        public virtual bool IsBinauralTestSupported => false;

        /// <summary>
        /// Turning the signal on also turns IsTesting on. The IsTesting setter then sets this
        /// property to the same value, and the equality guard ends that round trip.
        /// </summary>
        protected virtual bool IsSignalPresented
        {
            get => m_isSignalPresented;
            set
            {
                if (value == m_isSignalPresented)
                    return;

                m_isSignalPresented = value;

                if (m_isSignalPresented)
                    IsTesting = true;
                SignalChannel.IsSignalPresented = m_isSignalPresented;
                // In binaural level mode the masking channel follows m_isTesting, not the signal
                // flag. Turning only the signal off, as a trial change does, therefore leaves that
                // channel presenting while testing goes on.
                if (IsLevelBinaural)
                    MaskingChannel.IsSignalPresented = m_isTesting;


                // Drives the hardware player only while the file player is active. Word player
                // playback is not started or stopped here.
                if (FilePlayerViewModel.IsActive)
                    StartPlayer(m_isSignalPresented);
            }
        }

        /// <summary>
        /// Turns off the signal, then the masking, then testing, which also stops the players. The
        /// word player is stopped again at the end because the IsTesting setter returns early when
        /// testing was already off.
        /// </summary>
        protected override void Stop()
        {
            IsSignalPresented = false;
            IsMaskingPresented = false;
            IsTesting = false;

            WordPlayerViewModel?.Stop();

        }

        /// <summary>
        /// When testing ends, the word player and the hardware player stop before the signal is
        /// switched off. The new state is then mirrored into IsSignalPresented.
        /// </summary>
        public virtual bool IsTesting
        {
            get => m_isTesting;
            set
            {
                if (m_isTesting == value)
                    return;
                m_isTesting = value;
                if (!m_isTesting)
                {
                    WordPlayerViewModel?.Stop();
                    StartPlayer(false);
                }
                IsSignalPresented = m_isTesting;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Maps the base class's test toggle onto IsTesting.
        /// </summary>
        protected override void Test(bool test)
        {
            IsTesting = test;
        }

        /// <summary>
        /// Raises a change for ShowDualVuMeters after a real earside change, so the view reads it
        /// again.
        /// </summary>
        public override Earside MaskingEarside
        {
            get { return base.MaskingEarside; }
            set
            {
                if (value == m_maskingEarside)
                    return;
                base.MaskingEarside = value;
                OnPropertyChanged("ShowDualVuMeters");
            }
        }

        /// <summary>
        /// Also copies the new masking type into the masking signals view model, so its selection
        /// stays in step.
        /// </summary>
        public override SignalType MaskingSignalType
        {
            set
            {
                if (value == m_maskingSignalType)
                    return;
                base.MaskingSignalType = value;
                OnPropertyChanged("ShowDualVuMeters");
                if (m_maskingSignalsViewModel != null)
                    m_maskingSignalsViewModel.SignalType = m_maskingSignalType;
            }
        }

        /// <summary>
        /// Raises ShowDualVuMeters because presenting File or Cd masking changes whether two meters
        /// are shown.
        /// </summary>
        public override bool IsMaskingPresented
        {
            get { return base.IsMaskingPresented; }
            set
            {
                base.IsMaskingPresented = value;
                OnPropertyChanged("ShowDualVuMeters");
            }
        }

        /// <summary>
        /// Computed again from the audiometry session on every read. OnMainChannelPropertyChanged
        /// raises its change when the output channel changes.
        /// </summary>
        public int? PTAValue => GetPTAValue(Earside);

        /// <summary>
        /// Only this class and derived classes may set it. A change also updates the curve's
        /// current point, the point view model and whether DeletePointCommand can run.
        /// </summary>
        public SpeechDataPoint CurrentDataPoint
        {
            get => m_currentDataPoint;
            protected set
            {
                if (m_currentDataPoint == value)
                    return;

                m_currentDataPoint = value;
                if (CurrentCurveData != null)
                    CurrentCurveData.CurrentDataPoint = value;

                UpdateCurrentSpeechPointViewModel();
                DeletePointCommand.Update();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passes both the new and the old curve to OnCurrentCurveDataChanged. The hook is empty in
        /// this class.
        /// </summary>
        public SpeechCurveData CurrentCurveData
        {
            get { return m_currentCurveData; }
            set
            {
                if (m_currentCurveData == value)
                    return;

                var oldCurveData = m_currentCurveData;
                m_currentCurveData = value;
                OnCurrentCurveDataChanged(m_currentCurveData, oldCurveData);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="currentCurveData"></param>
        /// <param name="oldCurveData"></param>
        protected virtual void OnCurrentCurveDataChanged(SpeechCurveData currentCurveData, SpeechCurveData oldCurveData)
        {
        }

        /// <summary>
        /// Writes the current curve as text through ExportText and opens the returned path with
        /// NotepadHelper. Nothing happens when there is no curve or ExportText returns null.
        /// </summary>
        protected virtual void ExportSpeechData(string label = null)
        {
            if (CurrentCurveData != null)
            {
                string path =  CurrentCurveData.ExportText(label);
                if (path != null)
                    NotepadHelper.Show(path);
            }
        }

        /// <summary>
        /// Returns null until a base collection is set, otherwise the filtered view. The setter
        /// replaces the collection under the existing filter.
        /// </summary>
        public IObservableCollection<SpeechRecognitionCurveViewModel> SpeechRecognitionCurveViewModels
        {
            get => m_filteredSrtCurveViewModels.BaseObservableCollection == null ? null : m_filteredSrtCurveViewModels;
            set
            {
                if (value == m_filteredSrtCurveViewModels.BaseObservableCollection)
                    return;
                m_filteredSrtCurveViewModels.BaseObservableCollection = value;
                OnPropertyChanged("SpeechRecognitionCurveViewModels");
            }
        }

        /// <summary>
        /// Same pattern as the speech recognition collection, with a null-conditional read of the
        /// filter.
        /// </summary>
        public IObservableCollection<WordRecognitionCurveViewModel> WordRecognitionCurveViewModels
        {
            get
            {
                if (m_filteredWrCurveViewModels?.BaseObservableCollection == null)
                    return null;
                return m_filteredWrCurveViewModels;
            }
            set
            {
                if (value == m_filteredWrCurveViewModels.BaseObservableCollection)
                    return;
                m_filteredWrCurveViewModels.BaseObservableCollection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Turning calibration on plays the word player's calibration signal, but only in word list
        /// mode. Turning it off stops that signal and resets the masking channel's signal type and
        /// presentation. Masking is presented when the level is binaural and the signal is on, or
        /// when masking is on. The input routing is then applied again.
        /// </summary>
        public bool IsCalibrating
        {
            get { return m_isCalibrating; }
            set
            {
                if (value == m_isCalibrating)
                    return;
                m_isCalibrating = value;
                if (m_isCalibrating)
                {
                    if (m_isWordList)
                    {
                        WordPlayerViewModel.PlayCalibrationSignal();
                    }
                }
                else
                {
                    if (m_isWordList)
                        WordPlayerViewModel.StopCalibrationSignal();
                    MaskingChannel.SignalType = EffectiveMaskingSignalType;
                    MaskingChannel.IsSignalPresented = (IsLevelBinaural && IsSignalPresented) || IsMaskingPresented;
                    UpdateInputChannelSide();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes a throttled gain for one side to the hardware. With signal side Both, the side
        /// index goes straight to that audiometer channel. With Reverse, XOR with 1 flips the
        /// index, so index 0 writes channel 1 and index 1 writes channel 0. Any other side stores
        /// the gain in the signal channel's per-input slot.
        /// </summary>
        private void InputGainUpdateAction(int channel, double gain)
        {
            if (m_audiometer == null)
                return;

            if (EffectiveSignalChannelSide == Earside.Both)
                m_audiometer.Channels[channel].InputGain = gain;
            else if (EffectiveSignalChannelSide == Earside.Reverse)
                m_audiometer.Channels[channel ^ 1].InputGain = gain;
            else
            {
                SignalChannel.InputGains[channel] = gain;
            }
        }

        /// <summary>
        /// Key for stored input calibration: the playlist id for media signals, the hardware id for
        /// the microphone, and null otherwise.
        /// </summary>
        string SignalId
        {
            get
            {
                if (SignalType.IsMedia())
                    return Playlist?.Id;
                if (SignalType.IsMicrophone())
                    return Hardware.Id;
                return null;
            }
        }

        /// <summary>
        /// Gain of the effective signal side, reported as 0 for dual-side routing. The setter
        /// ignores sides whose index falls outside the gain array. It stores the gain keyed by side
        /// only for stereo signal types and under Both for mono ones. It then updates the cache,
        /// feeds the throttled updater and raises the matching Left or Right property.
        /// </summary>
        public double InputGainSingle
        {
            get => EffectiveSignalChannelSide.IsLikeDualSide() ? 0 : m_inputGain[EffectiveSignalChannelSide.Index()];
            set
            {
                var index = EffectiveSignalChannelSide.Index();
                if (index >= AudConstants.SIDE_COUNT)
                    return;
                if (value == m_inputGain[index])
                    return;
                InputCalibrationSettings.SetInputGain(SignalChannel.SignalType, SignalChannel.SignalType.IsStereo() ? SignalChannelSide : Earside.Both, SignalId, value);

                m_inputGain[index] = value;
                m_inputGainUpdater[index].Value = value;
                OnPropertyChanged();
                OnPropertyChanged(index == AudConstants.LEFT ? "InputGainLeft" : "InputGainRight");
            }
        }

        /// <summary>
        /// For a dual-side signal channel, "left" means the LEFT slot. For a single side it means
        /// the signal side itself, and InputGainRight means the opposite side. Example: with signal
        /// side Right, this property edits the right side's gain.
        /// </summary>
        public double InputGainLeft
        {
            get => m_inputGain[SignalChannelSide.IsLikeDualSide() ? AudConstants.LEFT : SignalChannelSide.Index()];
            set
            {
                var earside = SignalChannelSide.IsLikeDualSide() ? Earside.Left : SignalChannelSide;
                var index = earside.Index();
                if (value == m_inputGain[index])
                    return;

                InputCalibrationSettings.SetInputGain(SignalChannel.SignalType, earside, SignalId, value);
                m_inputGain[index] = value;
                m_inputGainUpdater[index].Value = value;
                OnPropertyChanged();
                // InputGainSingle shares the LEFT slot here, so it is raised only when the edited
                // index is LEFT.
                if (index == AudConstants.LEFT)
                    OnPropertyChanged("InputGainSingle");

                // Holding Ctrl copies the value to the other slider. The equality guard in that
                // setter stops it from copying straight back.
                if (KeyboardHelper.IsCtrlDown)
                    InputGainRight = InputGainLeft;
            }
        }

        public double InputGainRight
        {
            // Mirrors InputGainLeft: a dual side reads the RIGHT slot, and a single side reads the
            // slot opposite the signal side.
            get => m_inputGain[SignalChannelSide.IsLikeDualSide() ? AudConstants.RIGHT : SignalChannelSide.Opposite().Index()];
            set
            {
                var earside = SignalChannelSide.IsLikeDualSide() ? Earside.Right : SignalChannelSide.Opposite();
                var index = earside.Index();
                if (value == m_inputGain[index])
                    return;

                InputCalibrationSettings.SetInputGain(SignalChannel.SignalType, earside, SignalId, value);
                m_inputGain[index] = value;
                m_inputGainUpdater[index].Value = value;
                OnPropertyChanged();
                if (index == AudConstants.RIGHT)
                    OnPropertyChanged("InputGainSingle");

                if (KeyboardHelper.IsCtrlDown)
                    InputGainLeft = InputGainRight;
            }
        }

        /// <summary>
        /// The slider bounds are the two items of the signal channel's input gain range.
        /// </summary>
        public double VuMeterSliderMin => SignalChannel.InputGainRange.Item1;
        public double VuMeterSliderMax => SignalChannel.InputGainRange.Item2;


        /// <summary>
        /// The single meter always shows the left slot and reads -120 while no audiometer is
        /// present.
        /// </summary>
        public double VuMeterLevelSingle => m_audiometer == null ? -120 : m_vuMeterLevel[AudConstants.LEFT];

        /// <summary>
        /// Written only by OnVuLevelChanged. Each change also refreshes the single meter, which
        /// shows the same slot.
        /// </summary>
        public double VuMeterLevelLeft
        {
            get { return m_audiometer == null ? -120 : m_vuMeterLevel[AudConstants.LEFT]; }
            private set
            {
                if (value == m_vuMeterLevel[AudConstants.LEFT])
                    return;

                m_vuMeterLevel[AudConstants.LEFT] = value;
                OnPropertyChanged();
                OnPropertyChanged("VuMeterLevelSingle");
            }
        }

        /// <summary>
        /// Written only by OnVuLevelChanged and shown in the second meter.
        /// </summary>
        public double VuMeterLevelRight
        {
            get { return m_audiometer == null ? -120 : m_vuMeterLevel[AudConstants.RIGHT]; }
            private set
            {
                if (value == m_vuMeterLevel[AudConstants.RIGHT])
                    return;

                m_vuMeterLevel[AudConstants.RIGHT] = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inputType"></param>
        /// <param name="level"></param>
        private void OnVuLevelChanged(InputType inputType, double level)
        {
            const double vuOffset = 12.5;

            if (m_signalType == SignalType.MicIn)
            {
                if (m_signalType.ToInputType(MicrophoneIndex) == inputType)
                    VuMeterLevelLeft = level + vuOffset;
            }
            else
            {
                if (m_signalType.ToInputType(AudConstants.LEFT) == inputType)
                    VuMeterLevelLeft = level + vuOffset;
                else if (m_signalType.ToInputType(AudConstants.RIGHT) == inputType)
                    VuMeterLevelRight = level + vuOffset;
            }
        }

        /// <summary>
        /// A side change routes the inputs again, refreshes every gain binding and pushes the side
        /// to both media players. When a player raises its own ChannelSide, the equality guard here
        /// ends the loop back from the player.
        /// </summary>
        public override Earside SignalChannelSide
        {
            set
            {
                if (value == m_signalChannelSide)
                    return;
                base.SignalChannelSide = value;
                UpdateInputChannelSide();
                OnPropertyChanged("ShowDualVuMeters");
                OnPropertyChanged("InputGainSingle");
                OnPropertyChanged("InputGainLeft");
                OnPropertyChanged("InputGainRight");
                FilePlayerViewModel.ChannelSide = CdPlayerViewModel.ChannelSide = m_signalChannelSide;
            }
        }

        /// <summary>
        /// The private setter goes through SetProperty, and UpdateCurrentSpeechPointViewModel is
        /// its only writer in this class.
        /// </summary>
        public SpeechPointViewModel CurrentSpeechPointViewModel
        {
            get => m_currentSpeechPointViewModel;
            private set => SetProperty(value, ref m_currentSpeechPointViewModel);
        }

        /// <summary>
        /// Changing the panel while the test is active switches between media mode and word list
        /// mode.
        /// </summary>
        public override ISidePanel ActiveSidePanel
        {
            get => base.ActiveSidePanel;
            set
            {
                if (value == m_activeSidePanel)
                    return;
                base.ActiveSidePanel = value;
                if (IsActive)
                    ActivateWordList();
            }
        }

        /// <summary>
        /// Two meters are shown when the signal side is Both or Reverse, or when File or Cd masking
        /// is presented. The property reads the fields directly, so the setters that change them
        /// raise its change.
        /// </summary>
        public virtual bool ShowDualVuMeters
        {
            get
            {
                return m_signalChannelSide == Earside.Both ||
                       m_signalChannelSide == Earside.Reverse ||

                       (m_maskingSignalType == SignalType.File && m_isMaskingPresented) ||
                       (m_maskingSignalType == SignalType.Cd && m_isMaskingPresented);
            }
        }
        #endregion public properties

        #region event handlers

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnSpeechMaterialViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!WordPlayerViewModel.IsActive)
                return;

            switch (args.PropertyName)
            {
                case nameof(SpeechMaterialViewModel.SelectedWordList):
                    UpdateSpeechMaterialState();
                    break;
                case nameof(SpeechMaterialViewModel.WordViewModels):
                    if (CurrentDataPoint != null)
                        SpeechMaterialViewModel.WordViewModels?.ToList().ForEach(x =>
                                x.IsPlayed = CurrentDataPoint.Any(y => y.Text == x.Text));
                    break;
                case nameof(SpeechMaterialViewModel.SelectedSpeechMaterial):
                    break;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMediaPlayerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The sender is one of the two media player view models subscribed in Activate, and an
            // inactive player is ignored. A new playlist reloads the stored gains, a side change
            // is copied into SignalChannelSide, and a start of playback turns the signal on.
            // Stopping playback does not turn it off.
            var mediaPlayer = sender as MediaPlayerViewModel;
            if (!mediaPlayer.IsActive)
                return;

            switch (args.PropertyName)
            {
                case nameof(MediaPlayerViewModel.Playlist):
                    {
                        SetInputGains(Playlist);
                    }
                    break;
                case nameof(MediaPlayerViewModel.ChannelSide):
                    {
                        SignalChannelSide = mediaPlayer.ChannelSide;
                        break;
                    }
                case nameof(MediaPlayerViewModel.IsPlaying):
                    {
                        if (mediaPlayer.IsPlaying)
                        IsSignalPresented = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnWordPlayerViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Word player playback turns the signal on. Stopping playback leaves it on.
            if (args.PropertyName == nameof(WordPlayerViewModel.IsPlaying) && WordPlayerViewModel.IsPlaying)
                IsSignalPresented = true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnGeneralSpeechPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A speech EQ change stops presentation before the hardware EQ is switched, but only
            // while the test is active and a device exists. A microphone index change goes to the
            // device and is raised as MicrophoneIndex. A test audio mode change recomputes
            // AudioMode for the current output type.
            switch (args.PropertyName)
            {
                case nameof(GeneralSpeechSettings.SpeechEqType):
                    if (m_audiometer != null && IsActive)
                    {
                        Stop();
                        m_audiometer.SpeechEqType = GeneralSpeechSettings.SpeechEqType;
                    }

                    break;

                case nameof(GeneralSpeechSettings.MicrophoneIndex):
                    if (m_audiometer != null)
                        m_audiometer.MicrophoneIndex = MicrophoneIndex;
                    OnPropertyChanged("MicrophoneIndex");
                    break;
                case nameof(GeneralSpeechSettings.TestAudioMode):
                    AudioMode = GeneralSpeechSettings.TestAudioMode.ToAudioMode(OutputType);
                    break;
            }
        }

        /// <summary>
        /// Uses the speech EQ type only while broadband EQ is enabled in the general settings,
        /// otherwise None.
        /// </summary>
        protected override SpeechEqType BroadbandEqType => m_audSettings.GeneralAudSettings.BroadbandEqEnabled
            ? GeneralSpeechSettings.SpeechEqType
            : SpeechEqType.None;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="earside"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        protected int? GetDefaultLevelByPta(Earside earside, DefaultSpeechLevelMethod method = DefaultSpeechLevelMethod.PtaModerate)
        {
            var pta = GetPTAValue(earside);
            if (pta != null)
                switch (method)
                {
                    case DefaultSpeechLevelMethod.PtaModerate:
                        return Math.Min(pta.Value, 90);
                    case DefaultSpeechLevelMethod.PlusTwenty:
                        return Math.Min(pta.Value + 20, 90);
                    case DefaultSpeechLevelMethod.PlusTwentyFive:
                        return Math.Min(pta.Value + 25, 90);
                    case DefaultSpeechLevelMethod.PlusThirty:
                        return Math.Min(pta.Value + 30, 90);
                    case DefaultSpeechLevelMethod.PlusForty:
                        return Math.Min(pta.Value + 40, 90);
                    case DefaultSpeechLevelMethod.PlusFifty:
                        return Math.Min(pta.Value + 50, 90);
                    case DefaultSpeechLevelMethod.PtaOffsetFifty:
                        return Math.Min(pta.Value / 2 + 50, 90);
                }

            return null;
        }

        /// <summary>
        /// Finds the audiometry session, its pure tone data set and the measured audiogram for the
        /// given earside, transducer type and audio mode. The shared calculator then computes the
        /// PTA. The result is truncated to an int, so 32.7 becomes 32. It is null when there is no
        /// audiogram or no PTA. First throws if no audiometry session exists.
        /// </summary>
        protected int? GetPTAValue(Earside earside)
        {

            var pta = (AudiometryCurveData)(m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Audiometry).FirstOrDefault(n => n.TestId == TestId.PureTone) as
                AudiometryDataSet)?.GetAudiogram(earside, OutputsViewModel.Transducer.Type, AudioMode, ThresholdType.Measured);
            if (pta == null)
                return null;
            m_ptaCalculator.CurveData = pta;
            if (m_ptaCalculator.PTAValue == null)
                return null;

            return (int)m_ptaCalculator.PTAValue.Value;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="earside"></param>
        /// <param name="method"></param>
        /// <param name="srtMethod"></param>
        /// <returns></returns>
        protected int? GetDefaultLevelBySrt(Earside earside, DefaultSpeechLevelMethod method = DefaultSpeechLevelMethod.SrtModerate,
            SrtCalcualtionMethod srtMethod = SrtCalcualtionMethod.Default)
        {
            if (srtMethod == SrtCalcualtionMethod.Default)
                srtMethod = SpeechRecognitionSettings.SrtCalcualtionMethod;

            var srtData = (SpeechRecognitionDataSet)m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Audiometry).FirstOrDefault(n => n.TestId == TestId.SpeechRecognitionThreshold);

            double? srtLevel = null;
            // Uses the first SRT curve whose earside, transducer type and audio mode match the
            // current test. The SRT is computed with the selected norm curves and used only when
            // its status counts as valid.
            if (srtData != null)
            {
                var curveData = srtData.FirstOrDefault(n =>
                {
                    if (n.Earside == earside &&
                        OutputsViewModel.SelectedOutputViewModel.Transducer.Type.Match(n.TransducerData?.Transducer?.Type))
                        return n.AudioMode == AudioMode;
                    return false;
                });

                if (curveData != null)
                {
                    var srt = new SrtCalculator(srtMethod, curveData, SpeechNormCurveSettings.SelectedCurve?.Curves);
                    if (srt?.Srt != null && srt.Srt.Status.IsLikeValid())
                        srtLevel = srt.Srt.Level;
                }
            }

            if (srtLevel != null)
            {
                // The SRT is truncated before the offset is added. Example: 37.5 becomes 37, so
                // SrtPlusTwenty gives 57 and SrtOffsetFifty gives 18 + 50 = 68. Every result is
                // capped at 90, and PTA-based methods give null.
                int level = (int)srtLevel.Value;
                switch (method)
                {
                    case DefaultSpeechLevelMethod.SrtModerate:
                        return Math.Min(level, 90);
                    case DefaultSpeechLevelMethod.SrtPlusTwenty:
                        return Math.Min(level + 20, 90);
                    case DefaultSpeechLevelMethod.SrtPlusTwentyFive:
                        return Math.Min(level + 25, 90);
                    case DefaultSpeechLevelMethod.SrtPlusThirty:
                        return Math.Min(level + 30, 90);
                    case DefaultSpeechLevelMethod.SrtPlusForty:
                        return Math.Min(level + 40, 90);
                    case DefaultSpeechLevelMethod.SrtPlusFifty:
                        return Math.Min(level + 50, 90);
                    case DefaultSpeechLevelMethod.SrtOffsetFifty:
                        return Math.Min(level / 2 + 50, 90);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 0 before an outputs view model exists, otherwise the configured default level.
        /// The earside argument is not used in this class.
        /// </summary>
        protected virtual int GetDefaultLevel(Earside earside)
        {
            if (OutputsViewModel == null)
                return 0;

            return SpeechSettings.DefaultLevel;
        }

        /// <summary>
        /// For both ears, Level gets the left default and Level2 the right one. For one ear, Level
        /// gets that ear's default and the masking level resets to 0.
        /// </summary>
        protected override void SetDefaultLevels()
        {
            if (Earside == Earside.Both)
            {
                Level = GetDefaultLevel(Earside.Left);
                Level2 = GetDefaultLevel(Earside.Right);
            }
            else
            {
                Level = GetDefaultLevel(Earside);
                Level2 = 0;
            }
        }

        /// <summary>
        /// Applies both curve filters again for the new audio mode and passes the mode to the
        /// graph.
        /// </summary>
        protected override void OnAudioModeChanged()
        {
            m_filteredSrtCurveViewModels.Update();
            m_filteredWrCurveViewModels.Update();

            SpeechGraphViewModel.AudioMode = AudioMode;
        }

        /// <summary>
        /// A change of the general audiometry Standard is handled like an audio mode change, so the
        /// filters and the graph are refreshed.
        /// </summary>
        private void OnGeneralAudSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(GeneralAudSettings.Standard))
                OnAudioModeChanged();
        }

        /// <summary>
        /// Stops presentation before the earside change. The base change and the new masking output
        /// routing run together inside one SuspendUpdate scope on the audiometer.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            Stop();
            using (new SuspendUpdate(m_audiometer))
            {
                base.OnEarsideChanged();
                UpdateMaskingChannelEarside();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="outputType"></param>
        protected override void UpdateOutputType(OutputType outputType)
        {
            // The audio mode depends on the output type, so it is recomputed before the default
            // levels are set again, all inside one SuspendUpdate scope.
            using (new SuspendUpdate(m_audiometer))
            {
                base.UpdateOutputType(outputType);
                AudioMode = GeneralSpeechSettings.TestAudioMode.ToAudioMode(outputType);
                SetDefaultLevels();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Carries hardware signal channel changes back into the view model. When the channel
            // reports the signal on, testing is switched on. A level change caches the integer
            // level and refreshes the level commands and the point view model.
            switch (args.PropertyName)
            {
                case nameof(ILevelChannel.IsSignalPresented):
                    if (SignalChannel.IsSignalPresented)
                        IsTesting = true;
                    break;
                case nameof(IBaseChannel.Level):
                    m_level = ToIntLevel(SignalChannel.Level);
                    LevelUpCommand.Update();
                    LevelDownCommand.Update();
                    DeletePointCommand.Update();
                    UpdateCurrentSpeechPointViewModel();
                    OnPropertyChanged("Level");
                    break;
                case nameof(IBaseChannel.SignalType):
                    {
                        // A signal type change first stops presentation. File and Cd signals then
                        // get an input-based masking option, and other types clear it.
                        Stop();
                        m_signalType = SignalChannel.SignalType;
                        OnPropertyChanged("SignalType");

                        if (SignalType == SignalType.Cd || SignalType == SignalType.File)
                            m_maskingSignalsViewModel.InputBasedMaskingSignal = new MaskingSignalViewModel(SignalType);
                        else
                            m_maskingSignalsViewModel.InputBasedMaskingSignal = null;

                        OnPropertyChanged(nameof(VuMeterSliderMin));
                        OnPropertyChanged(nameof(VuMeterSliderMax));

                        // Loads the stored gain for the new source through InputGainSingle, whose
                        // setter may return early. The cached gains are then written to the
                        // channel in any case: both slots for stereo types, the LEFT slot for
                        // mono.
                        InputGainSingle = InputCalibrationSettings.GetInputGain(SignalChannel.SignalType, SignalChannelSide, SignalId);
                        if (SignalChannel.SignalType.IsStereo())
                        {
                            SignalChannel.InputGains[AudConstants.LEFT] = m_inputGain[AudConstants.LEFT];
                            SignalChannel.InputGains[AudConstants.RIGHT] = m_inputGain[AudConstants.RIGHT];
                        }
                        else
                        {
                            SignalChannel.InputGain = m_inputGain[AudConstants.LEFT];
                        }
                        break;
                    }
                case nameof(IBaseChannel.OutputChannel):
                    // A new output channel may belong to another ear, so the current data point
                    // and the PTA are refreshed.
                    CurrentDataPoint = GetCurrentSpeechPoint(false);
                    OnPropertyChanged("PTAValue");
                    break;

                case nameof(SignalChannel.MaxLevel):
                    OnPropertyChanged("MaxLevel");
                    break;

                case nameof(SignalChannel.MinLevel):
                    OnPropertyChanged("MinLevel");
                    break;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnMaskingChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Carries masking channel changes back into the view model. In binaural level mode
            // this channel carries the second-ear signal, so its presentation does not count as
            // masking and its signal type is not copied into MaskingSignalType. Level and range
            // changes refresh Level2 and its commands.
            switch (args.PropertyName)
            {
                case nameof(ILevelChannel.IsSignalPresented):
                    m_isMaskingPresented = !IsLevelBinaural && MaskingChannel.IsSignalPresented;
                    OnPropertyChanged(nameof(IsMaskingPresented));
                    break;
                case nameof(IBaseChannel.Level):
                    m_level2 = ToIntLevel(MaskingChannel.Level);
                    UpdateCurrentSpeechPointViewModel();
                    OnPropertyChanged("Level2");
                    Level2DownCommand.Update();
                    Level2UpCommand.Update();
                    break;
                case nameof(IBaseChannel.SignalType):
                    if (!IsLevelBinaural && m_maskingSignalType != MaskingChannel.SignalType)
                    {
                        m_maskingSignalType = MaskingChannel.SignalType;
                        OnPropertyChanged("MaskingSignalType");
                    }
                    break;
                case nameof(SignalChannel.MaxLevel):
                    OnPropertyChanged("MaxLevel2");
                    Level2UpCommand.Update();
                    break;

                case nameof(SignalChannel.MinLevel):
                    OnPropertyChanged("MinLevel2");
                    Level2DownCommand.Update();
                    break;
            }
        }

        /// <summary>
        /// Does nothing if the test is already active. Order: outputs first, get the audiometer,
        /// set the binaural flag, then apply all channel settings in one SuspendUpdate scope. VU
        /// callbacks, routing, player start gates and channel handlers follow, and these hardware
        /// steps are skipped without an audiometer. Base activation, panel mode selection, CD
        /// player activation and the handler subscriptions that Deactivate removes come last.
        /// </summary>
        public override void Activate(bool loadDefault = true)
        {
            if (IsActive)
                return;

            // A default load resets the test to a single earside.
            if (loadDefault)
                EarsideController.MakeSingleEarside();

            SetOutputsViewModel();
            // A bone conduction output is replaced by the configured default output type, or by
            // the first available output, unless the settings allow it.
            if (OutputsViewModel.OutputType.IsBC() && !SpeechSettings.AllowDefaultBcOutput)
            {
                OutputsViewModel.SelectedOutputViewModel =
                    OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == SpeechSettings.DefaultOutputType) ??
                    OutputsViewModel.AvailableOutputs.FirstOrDefault();
            }

            if (m_audiometer == null)
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();

            // The level is binaural exactly when the earside is Both, and the media players then
            // show both channels.
            IsLevelBinaural = (Earside == Earside.Both);
            FilePlayerViewModel.ShowBothChannels = CdPlayerViewModel.ShowBothChannels = IsLevelBinaural;

            if (m_maskingOutputsViewModel == null)
                SetMaskingOutputsViewModel();

            if (m_audiometer != null)
            {
                using (new SuspendUpdate(m_audiometer))
                {
                    AudioMode = GeneralSpeechSettings.TestAudioMode.ToAudioMode(OutputType);
                    m_audiometer.AudioMode = AudioMode;
                    AudSettings.GeneralAudSettings.PropertyChanged += OnGeneralAudSettingsPropertyChanged;

                    SignalChannel.Level = m_level;
                    SignalChannel.PulseType = PulseType.Continuous;
                    // The signal output is built for the effective earside. Frequency 0 and a
                    // continuous pulse type are set alongside it.
                    SignalChannel.OutputChannel = OutputsViewModel.CreateOutputChannel(EffectiveSignalEarside);
                    SignalChannel.SignalType = m_signalType;
                    SignalChannel.Frequency = 0;
                    // The inputs start as the signal side and its opposite. UpdateInputChannelSide
                    // later applies the routing for the current mode.
                    SignalChannel.InputChannel = m_signalChannelSide.Index();
                    SignalChannel.IsSignalPresented = m_isTesting;

                    MaskingChannel.SignalType = EffectiveMaskingSignalType;
                    MaskingChannel.Frequency = 0;
                    MaskingChannel.Level = m_level2;
                    MaskingChannel.PulseType = PulseType.Continuous;
                    // In binaural level mode the masking channel is presented with testing,
                    // otherwise with the masking flag.
                    MaskingChannel.IsSignalPresented = IsLevelBinaural ? IsTesting : IsMaskingPresented;
                    MaskingChannel.InputChannel = m_signalChannelSide.Opposite().Index(); ;

                    m_audiometer.SpeechEqType = GeneralSpeechSettings.SpeechEqType;
                    m_audiometer.MicrophoneIndex = MicrophoneIndex;

                    UpdateMaskingChannelEarside();

                    SetInputGains(Playlist);
                }

                // Registers OnVuLevelChanged for the left and right inputs of the wave player and
                // the CD player.
                if (m_audiometer.VuMeter != null)
                {
                    m_audiometer.VuMeter.RegisterCallback(InputType.WavPlayerRight, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.CdPlayerRight, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.WavPlayerLeft, OnVuLevelChanged);
                    m_audiometer.VuMeter.RegisterCallback(InputType.CdPlayerLeft, OnVuLevelChanged);
                }

                UpdateInputChannelSide();

                FilePlayerViewModel.ChannelSide = CdPlayerViewModel.ChannelSide = SignalChannelSide;

                // Player starts use the same IsTestActionEnabled gate as StartPlayer.
                FilePlayerViewModel.CanPlayDelegate = () => IsTestActionEnabled;
                CdPlayerViewModel.CanPlayDelegate = () => IsTestActionEnabled;
                WordPlayerViewModel.CanPlayDelegate = () => IsTestActionEnabled;
                OnPropertyChanged(nameof(IsTestActionEnabled));

                SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
                MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
            }

            OnPropertyChanged(nameof(Earside));
            base.Activate(loadDefault);

            SpeechMaterialViewModel.AutoAdvanceGroup = true;

            // Chooses media mode or word list mode from the current side panel. A default load
            // resets the selected player.
            ActivateWordList(loadDefault);

            CdPlayerViewModel.Activate(loadDefault);

            FilePlayerViewModel.PropertyChanged += OnMediaPlayerViewModelPropertyChanged;
            CdPlayerViewModel.PropertyChanged += OnMediaPlayerViewModelPropertyChanged;
            GeneralSpeechSettings.PropertyChanged += OnGeneralSpeechPropertyChanged;
            WordPlayerViewModel.PropertyChanged += OnWordPlayerViewModelPropertyChanged;
            SpeechMaterialViewModel.PropertyChanged += OnSpeechMaterialViewModelPropertyChanged;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="resetTest"></param>
        public override void Deactivate(bool resetTest)
        {
            // Stops presentation first, so channels and players are off before the base
            // deactivates. The unsubscriptions match those made in Activate.
            Stop();
            base.Deactivate(resetTest);
            AudSettings.GeneralAudSettings.PropertyChanged -= OnGeneralAudSettingsPropertyChanged;

            FilePlayerViewModel.PropertyChanged -= OnMediaPlayerViewModelPropertyChanged;
            CdPlayerViewModel.PropertyChanged -= OnMediaPlayerViewModelPropertyChanged;
            GeneralSpeechSettings.PropertyChanged -= OnGeneralSpeechPropertyChanged;
            SpeechMaterialViewModel.PropertyChanged -= OnSpeechMaterialViewModelPropertyChanged;
            WordPlayerViewModel.PropertyChanged -= OnWordPlayerViewModelPropertyChanged;

            WordPlayerViewModel.IsActive = false;
            FilePlayerViewModel.Deactivate();
            CdPlayerViewModel.Deactivate();

            // Meter callbacks are removed when a meter exists; the channel handlers are detached
            // whenever a device is present.
            if (m_audiometer?.VuMeter != null)
                m_audiometer.VuMeter.UnRegisterCallbacks();
            if (m_audiometer != null)
            {
                SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
                MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
            }
        }

        /// <summary>
        /// Keeps an existing outputs view model. The Auto output type leaves the choice to the base
        /// class. Otherwise the configured default output type is selected, or the first available
        /// output when that type is absent.
        /// </summary>
        protected override void SetOutputsViewModel()
        {
            if (OutputsViewModel != null)
                return;

            if (SpeechSettings.DefaultOutputType == OutputType.Auto)
            {
                base.SetOutputsViewModel();
                return;
            }

            OutputsViewModel = new OutputsViewModel(m_audSettings.GeneralAudSettings.TransducerSettings, m_audViewModel);
            OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == SpeechSettings.DefaultOutputType) ??
                                                       OutputsViewModel.AvailableOutputs.FirstOrDefault();
        }

        /// <summary>
        /// Also false when the device's feature control denies WordListTest. A missing device or
        /// interface does not deny the feature.
        /// </summary>
        public override bool IsFeatureAllowed => base.IsFeatureAllowed &&
                                                 Hardware?.Device?.GetInterface<IFeatureControl>()?.IsDenied(AudFeature.WordListTest) != true;

        /// <summary>
        /// The microphone choice is shown only when the device reports more than one microphone.
        /// </summary>
        public bool ShowMicrophoneSelection => m_audiometer.MicrophoneNumber > 1;

        /// <summary>
        /// Stored in the general speech settings. Their change event, handled in
        /// OnGeneralSpeechPropertyChanged, forwards the index to the device and raises this
        /// property.
        /// </summary>
        public int MicrophoneIndex
        {
            get => GeneralSpeechSettings.MicrophoneIndex;
            set
            {
                if (MicrophoneIndex == value)
                    return;
                GeneralSpeechSettings.MicrophoneIndex = value;
            }
        }
        #endregion event handlers

        #region Commands

        /// <summary>
        /// Holding Shift deletes without asking. Otherwise a question box names the curve's earside
        /// and transducer type. A null curve is never deleted.
        /// </summary>
        protected override bool CanDeleteCurve(IBaseAudiometryCurveData curve)
        {
            if (curve != null)
                return KeyboardHelper.IsShiftDown ||
                       SuiteProps.QuestionMessageBox(Resources.DeleteCurve + @": " +
                                                     curve.Earside.ToString() + @" " +
                                                     curve.TransducerData?.Transducer?.Type + "\n\n" +
                                                     Resources.Continue_Question);

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected double ConvertToDouble(object arg)
        {
            return Convert.ToDouble(arg, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// For measured thresholds, the SRT test takes the SRT default list type and every other
        /// test the WR one. UCL and MCL have their own defaults, and any other threshold type
        /// throws.
        /// </summary>
        protected virtual WordListType GetDefaultWordListType(ThresholdType thresholdType = ThresholdType.Measured)
        {
            switch (thresholdType)
            {
                case ThresholdType.Measured:
                    return TestId == TestId.SpeechRecognitionThreshold ? m_localizationSettings.DefaultSrtWordListType : m_localizationSettings.DefaultWrWordListType;
                case ThresholdType.Ucl:
                    return m_localizationSettings.DefaultUclWordListType;
                case ThresholdType.Mcl:
                    return m_localizationSettings.DefaultMclWordListType;
                default:
                    throw new ArgumentOutOfRangeException(nameof(thresholdType), thresholdType, null);
            }
        }

        /// <summary>
        /// Always true in this class, and the setter ignores its value.
        /// </summary>
        public virtual bool IsScoringEnabled
        {
            get => true;
            set { }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="status"></param>
        protected virtual void StorePointStatus(AudStatus status)
        {
            if (WordPlayerViewModel.IsPlaying)
                return;
            CurrentDataPoint = GetCurrentSpeechPoint();
            CurrentDataPoint.FixedScore = 0.0;
            CurrentDataPoint.Status = status;
        }

        #endregion Commands

        protected void UpdateCurrentSpeechPointViewModel()
        {
            // For dual-side earsides a point must match both the level and the masking level. For
            // one side the level alone decides. A new view model wraps the match each time, or
            // null when none matches.
            if (Earside.IsLikeDualSide())
                CurrentSpeechPointViewModel = CurrentCurveData?.FirstOrDefault(n => n.Level == m_level && n.MaskingLevel == m_level2) is { } speechPoint ? new SpeechPointViewModel(speechPoint) : null;
            else
                CurrentSpeechPointViewModel = CurrentCurveData?.FirstOrDefault(n => n.Level == m_level) is { } speechPoint ? new SpeechPointViewModel(speechPoint) : null;
            OnPropertyChanged(nameof(CurrentSpeechPointViewModel));
        }

        /// <summary>
        /// Media mode uses the signal channel side. In word list mode, a binaural list gives Both
        /// when binaural tests are supported and the earside is dual-like, otherwise the earside. A
        /// single-ear list gives its own earside. With no list selected, the signal channel side is
        /// used.
        /// </summary>
        protected Earside EffectiveSignalChannelSide => !m_isWordList
            ? m_signalChannelSide
            : SpeechMaterialViewModel.SelectedWordList is { } wordList
                ? wordList.IsBinaural
                    ? IsBinauralTestSupported && Earside.IsLikeDualSide() ? Earside.Both : Earside
                    : SpeechMaterialViewModel.SelectedWordList.Earside
                : m_signalChannelSide;

        /// <summary>
        /// In binaural level mode masking uses the same side as the signal, otherwise the opposite
        /// side.
        /// </summary>
        protected Earside EffectiveMaskingChannelSide => IsLevelBinaural ? EffectiveSignalChannelSide : EffectiveSignalChannelSide.Opposite();

        /// <summary>
        /// Keeps the media players' two-channel display in step with binaural level mode.
        /// </summary>
        public override bool IsLevelBinaural
        {
            get => base.IsLevelBinaural;
            set
            {
                if (IsLevelBinaural == value)
                    return;

                base.IsLevelBinaural = value;
                FilePlayerViewModel.ShowBothChannels = CdPlayerViewModel.ShowBothChannels = IsLevelBinaural;
            }
        }

        /// <summary>
        /// For a single side, the signal reads that input and masking reads the input chosen by
        /// EffectiveMaskingChannelSide. Masking gets the signal's gain only when both channels use
        /// the same mono signal type, otherwise 0. Both routes signal to LEFT and masking to RIGHT,
        /// Reverse swaps them, and other sides change nothing.
        /// </summary>
        protected void UpdateInputChannelSide()
        {
            if (m_audiometer == null)
                return;
            using (new SuspendUpdate(m_audiometer))
            {
                switch (EffectiveSignalChannelSide)
                {
                    case Earside.Left:
                    case Earside.Right:
                        SignalChannel.InputChannel = EffectiveSignalChannelSide.Index();
                        MaskingChannel.InputChannel = EffectiveMaskingChannelSide.Index();
                        SignalChannel.InputGain = InputGainSingle;
                        if (SignalChannel.SignalType == MaskingChannel.SignalType && MaskingChannel.SignalType.IsMono())
                            MaskingChannel.InputGain = SignalChannel.InputGain;
                        else
                            MaskingChannel.InputGain = 0;
                        break;

                    case Earside.Both:
                        SignalChannel.InputChannel = AudConstants.LEFT;
                        MaskingChannel.InputChannel = AudConstants.RIGHT;
                        SignalChannel.InputGain = m_inputGain[AudConstants.LEFT];
                        MaskingChannel.InputGain = m_inputGain[AudConstants.RIGHT];
                        break;

                    case Earside.Reverse:
                        SignalChannel.InputChannel = AudConstants.RIGHT;
                        MaskingChannel.InputChannel = AudConstants.LEFT;
                        SignalChannel.InputGain = m_inputGain[AudConstants.RIGHT];
                        MaskingChannel.InputGain = m_inputGain[AudConstants.LEFT];
                        break;
                }
            }
        }

        /// <summary>
        /// In binaural level mode masking goes to both ears for binaural masking, otherwise to the
        /// right ear. Otherwise Left, Right and Both masking earsides are used as they are.
        /// </summary>
        protected void UpdateMaskingChannelEarside()
        {
            if (m_audiometer == null)
                return;

            using (new SuspendUpdate(m_audiometer))
            {
                if (IsLevelBinaural)
                    MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(IsBinauralMasking ? Earside.Both : Earside.Right);
                else
                {
                    switch (MaskingEarside)
                    {
                        case Earside.Left:
                        case Earside.Right:
                        case Earside.Both:
                            MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(MaskingEarside);
                            break;

                        case Earside.Opposite:
                            if (Earside.IsSingleSide())
                                MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(Earside.Opposite());
                            break;

                        case Earside.Opposite:
                            MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(Earside);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the word player's defaults for the selected list. The first time a setting is
        /// overridden, its earlier value goes into the save state, and later lists do not replace
        /// that saved value. Lists without the default get the saved value back. Example: with
        /// earside Left, a binaural list saves Left and sets Both, and a later single-ear list sets
        /// Left again.
        /// </summary>
        protected void UpdateSpeechMaterialState()
        {
            if (m_audiometer == null)
                return;

            using (new SuspendUpdate(m_audiometer))
            {
                UpdateInputChannelSide();
                // Creates the save state here if this runs before ActivateWordList made one.
                m_wordlistSaveState ??= new WordlistSaveState(this);

                if (WordPlayerViewModel.IsBinaural && IsBinauralTestSupported)
                {
                    if (!Earside.IsLikeDualSide())
                    {
                        if (m_wordlistSaveState.Earside == null)
                            m_wordlistSaveState.Earside = Earside;
                        Earside = Earside.Both;
                    }
                }
                else
                {
                    if (m_wordlistSaveState.Earside != null)
                        Earside = m_wordlistSaveState.Earside.Value;
                }

                if (WordPlayerViewModel.DefaultMaskingSignalType != SignalType.None)
                {
                    if (m_wordlistSaveState.MaskingSignalType == null)
                        m_wordlistSaveState.MaskingSignalType = MaskingSignalType;
                    MaskingSignalType = WordPlayerViewModel.DefaultMaskingSignalType;
                }
                else if (m_wordlistSaveState.MaskingSignalType != null)
                    MaskingSignalType = m_wordlistSaveState.MaskingSignalType.Value;

                // Forced masking is only switched on here and is not restored when a later list
                // has no such default.
                if (WordPlayerViewModel.DefaultMaskingForced)
                    IsMaskingPresented = true;

                if (WordPlayerViewModel.DefaultLevelsLocked)
                {
                    if (m_wordlistSaveState.IsLevelLocked == null)
                        m_wordlistSaveState.IsLevelLocked = IsLevelLocked;
                    IsLevelLocked = true;
                }
                else if (m_wordlistSaveState.IsLevelLocked != null)
                    IsLevelLocked = m_wordlistSaveState.IsLevelLocked.Value;

                if (WordPlayerViewModel.DefaultIsMaskingLevelOffset)
                {
                    if (m_wordlistSaveState.MaskingLevel == null)
                        m_wordlistSaveState.MaskingLevel = Level2;
                    // The masking level offset default sets Level2 equal to Level, after the
                    // previous masking level has been saved.
                    Level2 = Level;
                }
                else if (m_wordlistSaveState.MaskingLevel != null)
                    Level2 = m_wordlistSaveState.MaskingLevel.Value;
            }
        }

        /// <summary>
        /// Panel index 0 selects media mode: masking off, word player off, file player on, gains
        /// reloaded, signal type restored, routing applied, saved word list settings restored and
        /// discarded, calibration off. Index 1 selects word list mode with a fresh snapshot, a File
        /// signal and the list's defaults. Any other index changes nothing. m_isWordList is set
        /// first because Playlist and the routing read it.
        /// </summary>
        protected void ActivateWordList(bool reset = true)
        {
            switch (SidePanels.IndexOf(m_activeSidePanel))
            {
                case 0:
                    m_isWordList = false;
                    IsMaskingPresented = false;
                    WordPlayerViewModel.IsActive = false;
                    FilePlayerViewModel.Activate(reset);
                    SetInputGains(Playlist);
                    SignalChannel.SignalType = m_signalType;
                    UpdateInputChannelSide();
                    m_wordlistSaveState?.Restore();
                    m_wordlistSaveState = null;
                    OnPropertyChanged("ShowDualVuMeters");
                    IsCalibrating = false;
                    break;
                case 1:
                    m_isWordList = true;
                    FilePlayerViewModel.Deactivate();
                    WordPlayerViewModel.IsActive = true;
                    SetInputGains(Playlist);
                    m_wordlistSaveState = new WordlistSaveState(this);
                    SignalChannel.SignalType = SignalType.File;
                    UpdateSpeechMaterialState();
                    OnPropertyChanged(nameof(ShowDualVuMeters));
                    break;
            }
        }

        /// <summary>
        /// For each side, the gain is the stored calibration value for the signal type, side and
        /// playlist id, then the playlist's own gain, then 0. The gain setters store the values
        /// back into the calibration settings and queue them for the hardware.
        /// </summary>
        private void SetInputGains(IPlaylist playlist)
        {
            InputGainLeft = InputCalibrationSettings.TryGetInputGain(SignalChannel.SignalType, SignalChannelSide, playlist?.Id) ?? playlist?.LeftAudGain ?? 0;
            InputGainRight = InputCalibrationSettings.TryGetInputGain(SignalChannel.SignalType, SignalChannelSide.Opposite(), playlist?.Id) ?? playlist?.RightAudGain ?? 0;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        protected override void ToggleSession(int index)
        {
        }

        /// <summary>
        /// Looks for a point at the current level only, so the masking level is not compared.
        /// </summary>
        protected override bool CanDeletePoint()
        {
            return CurrentCurveData != null && CurrentCurveData.Any(n => n.Level == m_level);
        }

        /// <summary>
        /// Removes the first point at the current level and refreshes the point view model and the
        /// delete command. It returns false when there is nothing to delete.
        /// </summary>
        protected override bool DeletePoint()
        {
            if (!CanDeletePoint())
                return false;

            var ret = CurrentCurveData.Remove(CurrentCurveData.FirstOrDefault(n => n.Level == m_level));

            UpdateCurrentSpeechPointViewModel();
            DeletePointCommand.Update();

            return ret;
        }

        /// <summary>
        /// Handled commands return true, except the trial commands, which turn the signal off and
        /// then pass to the base class. The scores are 0 for incorrect, 1 for correct, and .33 and
        /// .66 for partly correct. Toggling the signal has no effect in word list mode but is still
        /// consumed, and advancing the word list is ignored while a word plays.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.ToggleSignalPresented:
                    if (!m_isWordList)
                        IsSignalPresented = !IsSignalPresented;
                    return true;

                case Commands.NextSessionTrial:
                case Commands.PreviousSessionTrial:
                    IsSignalPresented = false;
                    break;

                case Commands.Incorrect:
                    StoreScore(0);
                    return true;

                case Commands.Correct:
                    StoreScore(1);
                    return true;

                case Commands.PartialCorrectBeginning:
                    StoreScore(.33);
                    return true;

                case Commands.PartialCorrectEnding:
                    StoreScore(.66);
                    return true;

                case Commands.MicrophoneSignal:
                    SignalType = SignalType.MicIn;
                    return true;

                case Commands.SpeechMaterialSignal:
                    SignalType = SignalType.File;
                    return true;

                case Commands.CdSignal:
                    SignalType = SignalType.Cd;
                    return true;

                case Commands.PlayWord:
                    if (m_isWordList)
                        WordPlayerViewModel?.PlayWord();
                    return true;

                case Commands.AdvanceWordList:
                    if (!WordPlayerViewModel.IsPlaying && m_isWordList)
                        WordPlayerViewModel?.Advance(1);
                    return true;

                case Commands.StorePointUull:
                    StorePointStatusCommand?.Execute(AudStatus.UuLL);
                    return true;

                case Commands.StorePointUunlU:
                    StorePointStatusCommand?.Execute(AudStatus.UUnU);
                    return true;

                case Commands.StorePointLu:
                    StorePointStatusCommand?.Execute(AudStatus.Lu);
                    return true;
            }
            return base.CommandExecuter(command);
        }

        /// <summary>
        /// Created in the constructor and calls StorePoint with a Point parameter.
        /// </summary>
        public GenericManualCommand<Point> StorePointCommand { get; }

        /// <summary>
        /// Used by StorePointStatus and the three status commands in CommandExecuter.
        /// </summary>
        public GenericCommand<AudStatus> StorePointStatusCommand { get; }

        public GenericManualCommand<double> StoreScoreCommand { get; }

        public ManualCommand SwitchSignalEarsideCommand { get; }

        public ManualCommand CalibrateCommand { get; }
    }
}
