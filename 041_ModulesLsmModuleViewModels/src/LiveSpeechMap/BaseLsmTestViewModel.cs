/*
 * Adapts the REM target test lifecycle to a live speech map, wiring an LsmViewModel and the REM
 * signal view models into it. The constructor subscribes to the parent view model so that opening
 * setup stops the test. Activate and Deactivate attach and detach a listener on the signal view
 * model. Signal type, file playlist and playback changes flow through that listener or through
 * UpdateSignal into TestSignal, then refresh level status and visibility. The optional percentile
 * processor is reset on start and on reset, and dropped on deactivate.
 */
using System.ComponentModel;
using System.Windows.Input;
using Cores.Core.Rem;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Extensions;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.RemCommon;
using Common.SelviTixUiElements.Module.ViewModels.Rem;

namespace Modules.LsmModule.ViewModels.LiveSpeechMap;

internal class BaseLsmTestViewModel : BaseRemTargetTestViewModel, IRemDataViewModel
{
    protected readonly LsmViewModel m_lsmViewModel;
    protected int m_selectedAudioFileIndex;
    protected LsmSettings m_lsmSettings;
    /// <summary>
    /// May be null; every use here goes through ?. and Deactivate sets it back to null.
    /// </summary>
    protected PercentileProcessor m_percentileProcessor;
    /// <summary>
    /// Initial status, replaced only through the LevelStatus setter or by code outside this class.
    /// </summary>
    protected LevelStatus m_levelStatus = LevelStatus.LevelWithNoTarget;

    public BaseLsmTestViewModel(LsmViewModel lsmViewModel, TestId testId) : base(lsmViewModel, testId)
    {
        m_lsmViewModel = lsmViewModel;
        // This handler is never detached in this class, unlike the signal listener that Activate
        // and Deactivate manage.
        m_lsmViewModel.PropertyChanged += OnLsmViewModelPropertyChanged;
        // Reset can only execute while a test is running; UpdateCommands re-evaluates that
        // condition.
        ResetCommand = new ManualCommand(() => Reset(), () => IsRunning);
        // Every overlay settings slot is given the same LiveSpeechMapSettings value, and the curve
        // type is fixed to SPL.
        TestSettings = new RemTestSettings
        {
            CurveType = RemCurveType.Spl,
            ThresholdOverlaySettings = LsmSettings.LiveSpeechMapSettings,
            TargetOverlaySettings = LsmSettings.LiveSpeechMapSettings,
            ShowPeaksAndValleysSettings = LsmSettings.LiveSpeechMapSettings,
            SpeechOGramOverlaySettings = LsmSettings.LiveSpeechMapSettings,
            HLOverlaySettings = LsmSettings.LiveSpeechMapSettings,
            MpoOverlaySettings = LsmSettings.LiveSpeechMapSettings,
        };
    }

    public LsmSettings LsmSettings
    {
        // Read from the settings manager on first access and cached; assigning null makes the next
        // read load it again.
        get => m_lsmSettings ??= m_moduleController.SettingsManager.GetSetting<RemSettings>().LsmSettings;
        set => m_lsmSettings = value;
    }

    public override RemSignalsViewModel RemSignalsViewModel => m_lsmViewModel.RemSignalsViewModel;

    protected MediaPlayerViewModel FilePlayerViewModel => RemSignalsViewModel.FilePlayerViewModel;
    protected MediaPlayerViewModel CdPlayerViewModel => RemSignalsViewModel.CdPlayerViewModel;
    protected MediaPlayerViewModel ActiveMediaPlayerViewModel => RemSignalsViewModel.ActiveMediaPlayerViewModel;


    protected override void OnStarted(bool autoStop)
    {
        // Averaging time and RMS weighting are pushed to the core before the base start, so the
        // run uses current settings. Only the left-ear percentile state is reset, whichever ear is
        // measured.
        RemCore.AveragingTime = MeasurementSettings.LtasWindow;
        RemCore.RmsWeightingType = GeneralRemSettings.RmsWeighting;
        m_percentileProcessor?.Reset(Earside.Left);
        base.OnStarted(autoStop);
    }

    protected bool StartLsm(Earside earside, bool autoStop) => base.Start(earside, autoStop);

    /// <summary>
    /// The caller's autoStop is discarded and false is always passed on to the base start.
    /// </summary>
    public override bool Start(Earside earside, bool autoStop = false) => StartLsm(earside, false);

    /// <summary>
    /// Reacts while active: choosing Wave rebinds the test signal to the file playlist, a new file
    /// playlist is rebound and level status recomputed, and playback stopping stops the test.
    /// </summary>
    private void OnSignalsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case "SignalType":
                if (RemSignalsViewModel.SignalType == SignalType.Wave)
                    TestSignal.Playlist = FilePlayerViewModel.Playlist;
                UpdateLevelVisibility();
                break;
            case "FilePlaylist":
                TestSignal.Playlist = FilePlayerViewModel.Playlist;
                UpdateLevelStatus();
                break;
            case "IsPlaying":
                if (!RemSignalsViewModel.IsPlaying)
                    Stop();
                break;
        }
    }

    private void OnLsmViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Only a switch to showing setup stops the test; hiding setup does nothing.
        if (args.PropertyName == nameof(LsmViewModel.IsShowingSetup) && m_lsmViewModel.IsShowingSetup)
        {
            Stop();
        }
    }

    /// <summary>
    /// For microphone signals the level is enabled only when the target overlay shows a target for
    /// the current level; a null overlay or a false flag gives false.
    /// </summary>
    public override bool IsLevelEnabled => base.IsLevelEnabled &&
                                  (!SignalType.IsMicrophone() || TestSettings?.TargetOverlaySettings?.ShowTargetForCurrentLevel == true);

    /// <summary>
    /// Level info stays hidden for microphone signals even when the level itself is enabled.
    /// </summary>
    public bool IsLevelInfoEnabled => IsLevelEnabled && !SignalType.IsMicrophone();

    private void UpdateLevelVisibility()
    {
        OnPropertyChanged(nameof(IsLevelEnabled));
        OnPropertyChanged(nameof(IsLevelInfoEnabled));
    }

    protected override void UpdateCurrentLevelTargets()
    {
        base.UpdateCurrentLevelTargets();
        UpdateLevelVisibility();
    }

    public override void Activate(bool loadDefaults = true)
    {
        // The guard makes a repeated Activate a no-op, so the base activation and UpdateSignal run
        // once.
        if (IsActive) return;
        base.Activate(loadDefaults);
        
        UpdateSignal();
        // Removing before adding keeps a single subscription even if the handler was still
        // attached.
        SignalsViewModel.PropertyChanged -= OnSignalsViewModelPropertyChanged;
        SignalsViewModel.PropertyChanged += OnSignalsViewModelPropertyChanged;
    }

    public override void Deactivate(bool resetTest)
    {
        if (!IsActive) return;
        // Stop runs before unsubscribing and before the base deactivation, while the test still
        // counts as active.
        Stop();

        SignalsViewModel.PropertyChanged -= OnSignalsViewModelPropertyChanged;
        m_percentileProcessor = null;
        base.Deactivate(resetTest);
    }

    /// <summary>
    /// Microphone input never auto-stops, whatever m_autoStop holds.
    /// </summary>
    protected override bool IsAutoStop => m_autoStop && !SignalType.IsMicrophone();

    public override void Stop(bool saveData = false) => base.Stop(true); //save data is overwritten as always saving

    /// <summary>
    /// A bypass overrides everything. Otherwise a file signal counts as calibrated when its
    /// playlist has a calibration track index, even if the base check fails; a null playlist fails
    /// the pattern.
    /// </summary>
    protected override bool IsSignalCalibrated =>
        !IsSignalCalibrationBypassed && (
            base.IsSignalCalibrated || (
                SignalType.IsFile() &&
                FilePlayerViewModel.Playlist is { CalibrationTrackIndex: not null }
            )
        );

    protected void UpdateSignal()
    {
        switch (SignalType)
        {
            case SignalType.Wave:
                // Falls back to the selected playlist when none is set, so the test signal gets a
                // playlist whenever one is selected.
                FilePlayerViewModel.Playlist ??= FilePlayerViewModel.SelectedPlaylist;
                TestSignal.Playlist = FilePlayerViewModel.Playlist;
                TestSignal.SubSignalIndex = m_selectedAudioFileIndex;
                FilePlayerViewModel.Playlist ??= FilePlayerViewModel.SelectedPlaylist;

                // Calibrated playlists leave TestSignal.Level unchanged; only uncalibrated wave
                // playback takes m_level.
                if (!IsSignalCalibrated) TestSignal.Level = m_level;
                break;

            case SignalType.PinkNoise:
                TestSignal.SubSignalIndex = 4;
                break;

            case SignalType.Cd:
                // An existing CD media player is kept; the test signal's player is used only when
                // none is set.
                CdPlayerViewModel.MediaPlayer ??= TestSignal.CdPlayer;
                CdPlayerViewModel.Activate();
                TestSignal.Level = m_level;
                break;
        }
        // Level status is refreshed for every signal type, including ones not matched above.
        UpdateLevelStatus();
    }

    public override SignalType SignalType
    {
        get => base.SignalType;
        set
        {
            // Assigning the current type skips both the base setter and UpdateSignal.
            if (value == SignalType) return;
            base.SignalType = value;
            UpdateSignal();
        }
    }

    protected virtual void OnCurveTypeChanged()
    {

    }

    public int SelectedAudioFileIndex
    {
        get => m_selectedAudioFileIndex;
        set
        {
            if (value == m_selectedAudioFileIndex) return;
            m_selectedAudioFileIndex = value;
            // Other signal types only store the index; UpdateSignal applies it when the type
            // switches to Wave.
            if (SignalType == SignalType.Wave)
                RemCore.TestSignal.SubSignalIndex = m_selectedAudioFileIndex;
            OnPropertyChanged(nameof(SelectedAudioFileIndex));
        }
    }

    public LsmViewModel LsmViewModel => m_lsmViewModel;

    public override void Reset(bool softReset = false)
    {
        // A soft reset keeps core data and progress, and only clears the left-ear percentile
        // state.
        if (!softReset)
        {
            RemCore.Reset(false);
            UpdateProgress();
        }
        m_percentileProcessor?.Reset(Earside.Left);
    }

    public override bool CanBypassSignalCalibration => true;

    public override LevelStatus LevelStatus
    {
        get => m_levelStatus;
        set
        {
            // The level and its bounds are re-announced only when the status actually changes.
            if (SetProperty(value, ref m_levelStatus))
            {
                OnPropertyChanged(nameof(Level));
                OnPropertyChanged(nameof(MinLevel));
                OnPropertyChanged(nameof(MaxLevel));
            }
        }
    }

    protected override void UpdateCommands()
    {
        base.UpdateCommands();
        ResetCommand.Update();
    }

    /// <summary>
    /// Returning null leaves this test with no curve-type toggle command.
    /// </summary>
    public override ICommand ToggleCurveTypeCommand => null;

    public ManualCommand ResetCommand { get; }
}
