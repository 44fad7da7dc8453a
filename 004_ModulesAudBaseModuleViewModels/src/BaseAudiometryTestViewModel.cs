/*
 * Drives a two-channel audiometer for a hearing test screen and keeps the screen's bindable state
 * in step with the hardware. Channel 0 carries the test signal and channel 1 carries either
 * masking or, in binaural mode, a second copy of the signal. Level, signal type, pulse and
 * presentation requests go from the properties to the channels inside SuspendUpdate blocks, and
 * the channels' change events feed the results back into the cached fields. Activate must run
 * after the audiometer is assigned: it wires the handlers, and Deactivate removes them again.
 * Output, earside and session changes re-route the channels, and a dispatcher timer can present
 * the signal after a delay.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels;

#endregion

namespace Modules.AudBaseModule.ViewModels {

    /// <summary>
    ///   Base view model class for Audiometry Tests.
    /// </summary>
    public abstract class BaseAudiometryTestViewModel : BaseTestViewModel {
      #region data

      /// <summary>
      /// The owning module view model; it supplies hardware, earside, outputs, calibration checks
      /// and the transducer list, and its property changes are watched from the constructor on.
      /// </summary>
      protected readonly BaseAudViewModel m_audViewModel;

      /// <summary>
      /// Outputs view model for the signal channel, normally taken from the module view model in
      /// SetOutputsViewModel; its SelectedOutputViewModel decides OutputType and Transducer.
      /// </summary>
      protected OutputsViewModel m_outputsViewModel;

      /// <summary>
      /// Separate outputs list for channel 2, created only when masking is supported, so code
      /// reading it must allow null.
      /// </summary>
      protected OutputsViewModel m_maskingOutputsViewModel;

      /// <summary>
      /// Masking signal picker built by CreateMaskingSignalsViewModel; its SignalType flows into
      /// MaskingSignalType through OnMaskingSignalsViewModelPropertyChanged.
      /// </summary>
      protected MaskingSignalsViewModel m_maskingSignalsViewModel;

      /// <summary>
      /// Client whose session collection is watched; OnDatabasePropertyChanged moves the
      /// subscription when the database selects another client.
      /// </summary>
      protected IClient m_selectedClient;
      protected readonly GeneralSettings m_generalSettings;
      protected readonly AudSettings m_audSettings;
      /// <summary>
      /// The audiometer is dereferenced without a null check in Activate, Deactivate and most
      /// setters, so it has to be assigned before the model is activated.
      /// </summary>
      protected IAudiometer m_audiometer;
      protected IPatientResponse m_patientResponse;
      /// <summary>
      /// Cached presentation state for channel 0, set ahead of the hardware by the
      /// IsSignalPresented setter and confirmed from the channel's own change event.
      /// </summary>
      protected bool m_isSignalPresented;

      /// <summary>
      /// Masking presentation as seen by the user; when channel 2 carries the binaural signal this
      /// stays false even while channel 2 plays.
      /// </summary>
      protected bool m_isMaskingPresented;
      protected bool m_isRunning;
      protected bool m_isLevelDisabled;
      protected const double AllowedExtraLevel = 1.0;
      /// <summary>
      /// Cached levels of channel 0 and channel 2 in whole dB, already snapped to the LevelUnits
      /// grid by RoundLevel.
      /// </summary>
      protected int m_level;
      protected int m_level2;
      /// <summary>
      /// While locked, a change of Level moves Level2 by the same amount so that m_levelDifference
      /// (Level minus Level2) is kept.
      /// </summary>
      protected bool m_isLevelLocked;
      /// <summary>
      /// Armed auto lock: while set and not binaural, presenting masking locks the levels and
      /// stopping it unlocks them through AutoLockLevels.
      /// </summary>
      protected bool m_autoLockLevel;
      /// <summary>
      /// When true, channel 2 plays the test signal on the right ear while channel 0 plays it on
      /// the left.
      /// </summary>
      protected bool m_isLevelBinaural;
      protected bool m_isBinauralMasking;
      /// <summary>
      /// Level minus Level2, captured when locking and recomputed on every Level2 change.
      /// </summary>
      protected int m_levelDifference;
      protected Earside m_signalChannelSide;

      /// <summary>
      /// Masking side relative to the test ear; Opposite and Same are turned into a real side by
      /// EffectiveMaskingEarside.
      /// </summary>
      protected Earside m_maskingEarside = Earside.Opposite;

      /// <summary>
      /// Masking side remembered separately for dual-side and single-side test earsides, so
      /// switching between them restores the side used last in that mode.
      /// </summary>
      protected Earside m_lastMaskingEarsideBoth = Earside.Both;

      protected Earside m_lastMaskingEarsideSingle = Earside.Opposite;

      /// <summary>
      /// Signal types offered for channel 0; Activate passes this list to the audiometer's
      /// NegotiateSignals and announces it as changed when that call reports true.
      /// </summary>
      protected readonly List<SignalType> m_availableSignalTypes = new List<SignalType>() {
                                                                                            SignalType.Tone ,
                                                                                            SignalType.NarrowBand ,
                                                                                            SignalType.Warble
                                                                                          } ;

      protected SignalType m_signalType = SignalType.Tone;

      protected SignalType m_maskingSignalType = SignalType.H2017Noise;

      protected PulseType m_pulseType = PulseType.Continuous;

      protected AudioMode m_audioMode = AudioMode.HL;

      protected bool m_isAided;

      protected bool m_isAidedAllowed;

      /// <summary>
      /// Captured from Ctrl+Alt being held at activation; it lets the test run on an uncalibrated
      /// transducer, though a simulated device still blocks it.
      /// </summary>
      private bool m_isTestActionEnabledOverride;

      /// <summary>
      /// Created only by CreateDelayedTestTimer, so the auto-present path does nothing for a test
      /// that never calls it; Deactivate stops and drops it.
      /// </summary>
      private DispatcherTimer m_delayedTestTimer;

      #endregion

      #region constructor

      /// <summary>
      ///   Initializes a new instance of the <see cref="BaseAudiometryTestViewModel" /> class.
      /// </summary>
      /// <param name="testId"> The test id. </param>
      /// <param name="moduleController"> The module controller. </param>
      /// <param name="audViewModel"> Audiometry core module view model. </param>
      public BaseAudiometryTestViewModel(
        TestId testId , IModuleController moduleController , BaseAudViewModel audViewModel )
        : base( moduleController ,
                testId ) {
        // Subscriptions made here live for the whole object, unlike the ones made in Activate and
        // removed in Deactivate.
        m_audViewModel = audViewModel;
        m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;
        m_moduleController.Database.PropertyChanged += OnDatabasePropertyChanged;
        m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
        m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
        AudiometryGeneralSettings.PropertyChanged += OnAudiometryGeneralSettingsPropertyChanged;
        // The session list is built once here and then rebuilt on every change of the selected
        // client or its sessions.
        UpdateSessionList();
        m_selectedClient = m_moduleController.Database.SelectedClient;
        if ( m_selectedClient is not null ) {
          m_selectedClient.Sessions.CollectionChanged += OnClientSessionCollectionChanged;
        }

        DeleteCurveCommand = new GenericManualCommand<IBaseAudiometryCurveData>(
          c => DeleteCurve( c ) ) ;
        // The copy command is enabled only for a curve that belongs to a single ear, not to
        // Earside.Both.
        CopyToOppositeEarCommand = new GenericManualCommand<object>(
          CopyToOppositeEar ,
          curve => curve is not null && ( (IBaseAudiometryCurveData) curve ).Earside != Earside.Both ) ;

        SwitchEarsideCommand = new ManualCommand( SwitchEar ) ;

        // Each level command's CanExecute asks CanMoveLevel whether one step in its direction
        // still lands inside the channel's range; Level2 commands check channel 1.
        LevelUpCommand = new ManualCommand( LevelUp , () => CanMoveLevel( LevelUnits ) ) ;
        LevelDownCommand = new ManualCommand( LevelDown , () => CanMoveLevel( -LevelUnits ) ) ;

        Level2UpCommand = new ManualCommand( Level2Up , () => CanMoveLevel( LevelUnits , 1 ) ) ;
        Level2DownCommand = new ManualCommand( Level2Down , () => CanMoveLevel( -LevelUnits , 1 ) ) ;

        // The test arrows move by LevelUnits times the configured up or down step, e.g. 5 dB units
        // with an up step of 2 move 10 dB.
        TestLevelUpCommand = new ManualCommand(
          TestLevelUp , () => CanMoveLevel( LevelUnits * AudiometryGeneralSettings.LevelUnitUpStep ) ) ;
        TestLevelDownCommand = new ManualCommand(
          TestLevelDown , () => CanMoveLevel( -LevelUnits * AudiometryGeneralSettings.LevelUnitDownStep ) ) ;
        LevelContextMenuCommand = null;
        DeletePointCommand = new GenericManualCommand<Point>(
          p => DeletePoint( p ) ,
          p => CanDeletePoint( p ) ) ;
        DeleteCurrentPointCommand = new ManualCommand( () => DeletePoint() , CanDeletePoint ) ;

        // Masking is toggled straight on channel 2; IsMaskingPresented is then updated from the
        // channel's change event.
        ToggleIsMaskingCommand = new ManualCommand(
          () => {
            if ( IsMaskingActionEnabled ) {
              MaskingChannel.IsSignalPresented = !MaskingChannel.IsSignalPresented;
            }
          } ) ;

        ToggleSessionCommand = new GenericManualCommand<int>( ToggleSession ) ;

        ToggleLockLevelCommand = new ManualCommand(() => 
        {
          IsLevelLocked = !IsLevelLocked;

        }) ;

        // The initial arming of auto lock comes from the AutoLockMaskingLevel override of the
        // concrete test.
        m_autoLockLevel = AutoLockMaskingLevel;
      }

      #endregion

      #region public properties

      /// <summary>
      ///   Gets the hardware.
      /// </summary>
      public IHardware Hardware => m_audViewModel.Hardware;

      /// <summary>
      ///   Gets the general settings.
      /// </summary>
      public GeneralSettings GeneralSettings => m_generalSettings;

      /// <summary>
      ///   Gets the audiometry settings.
      /// </summary>
      public AudSettings AudSettings => m_audSettings;

      /// <summary>
      ///   Gets the audiometry view settings.
      /// </summary>
      public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

      /// <summary>
      ///   Gets the audiometry general settings.
      /// </summary>
      public AudiometryGeneralSettings AudiometryGeneralSettings => m_audSettings.AudiometryGeneralSettings;

      /// <summary>
      /// Without an audiometer two channels are assumed, so HaveMaskingChannel can still be
      /// computed.
      /// </summary>
      protected int ChannelNumber => m_audiometer?.Channels.Count ?? 2;

      /// <summary>
      /// Channel 0 is the test signal and channel 1 the masking or second binaural channel; both
      /// are null while no audiometer is set.
      /// </summary>
      protected ISignalChannel SignalChannel => m_audiometer?.Channels[0];

      protected ISignalChannel MaskingChannel => m_audiometer?.Channels[1];

      /// <summary>
      /// The audiometer's first and second channel, for a test that drives both ears alike.
      /// </summary>
      protected ISignalChannel Channel1 => m_audiometer?.Channels[0];

      /// <summary>
      /// Same channel as MaskingChannel, named for tests that drive both ears alike.
      /// </summary>
      protected ISignalChannel Channel2 => m_audiometer?.Channels[1];

      /// <summary>
      /// The AUD module view model the test belongs to.
      /// </summary>
      public BaseAudViewModel BaseAudViewModel => m_audViewModel;

      /// <summary>
      /// Channel 2 handlers are only wired when the device has a second channel and the test uses
      /// it for masking or a second level.
      /// </summary>
      protected bool HaveMaskingChannel => ChannelNumber > 1 && ( IsMaskingSupported || IsLevel2Supported );

      /// <summary>
      ///   Gets the <see cref="IAudiometer" />.
      /// </summary>
      public IAudiometer Audiometer => m_audiometer;

      /// <summary>
      /// Set up OutputsViewModel prior to it being used.
      /// </summary>
      protected virtual void SetOutputsViewModel() {
        // An outputs view model set earlier, for example by a derived test, is kept.
        if ( OutputsViewModel is null ) {
          OutputsViewModel = m_audViewModel.OutputsViewModel;
        }
      }

      protected OutputType GetMaskingOutputType(OutputType signalOutputType) {
        // Bone conduction cannot mask through the bone transducer, so a BC signal output maps
        // masking to the last air-conduction output used; any other type maps to itself.
        return signalOutputType == OutputType.BC ? OutputsViewModel.LastAcOutputType : signalOutputType;
      }
      protected virtual void SetMaskingOutputsViewModel() {
        // Without masking support the masking outputs stay null, and the null checks elsewhere
        // then skip the masking routing.
        if ( IsMaskingSupported ) {
          MaskingOutputsViewModel = new OutputsViewModel(
            m_audSettings.GeneralAudSettings.TransducerSettings ,
            m_audViewModel, null);
          // Preselects the masking output matching the default output type, or the first available
          // one when none matches.
          MaskingOutputsViewModel.SelectedOutputViewModel = 
          MaskingOutputsViewModel.AvailableOutputs
            .FirstOrDefault( n => n.OutputType == GetMaskingOutputType(AudiometryGeneralSettings.DefaultOutputType) )??
            MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault();
        }
      }

      protected virtual bool IsSpeechAudiometry => false;

      protected virtual void ShowDataEditor( ICurveData curveData = null ) { }

      protected virtual void CopyToOppositeEar( object dataCurve ) { }

      protected virtual void ToggleSession( int index ) { }

      protected virtual void UpdateSessionList( ) { }

      protected void SwitchEar() {
        // Earsides cycle Left, Right, then Both on a free-field output or Left otherwise, and Both
        // goes back to Left.
        switch ( m_audViewModel.Earside ) {
          case Earside.Left:
            m_audViewModel.Earside = Earside.Right;
            break;
          case Earside.Right:
            m_audViewModel.Earside = m_outputsViewModel.SelectedOutputViewModel.OutputType.IsFF()
                                       ? Earside.Both
                                       : Earside.Left;
            break;
          case Earside.Both:
            m_audViewModel.Earside = Earside.Left;
            break;
        }
      }

      protected double GetMaxLevel(ISignalChannel signalChannel = null) {
        // Allows one dB above the channel's own maximum, rounded half away from zero; a MaxLevel
        // of 119.6 gives 120.6 and then 121.
        return Math.Round( ( signalChannel ?? SignalChannel ).MaxLevel + 1 , MidpointRounding.AwayFromZero );
      }

      /// <summary>
      /// Tests a step without making it: the new level is snapped to the unit grid with no
      /// clamping, then compared against the real minimum and GetMaxLevel.
      /// </summary>
      private bool CanMoveLevel( int delta , int channel = 0 ) {
        // A missing audiometer or a channel index past the channel count disables the move instead
        // of throwing.
        if ( m_audiometer is null || channel >= m_audiometer.Channels.Count) {
          return false;
        }

        ISignalChannel signalChannel = m_audiometer.Channels [ channel ];
        // Passing unlimited bounds keeps RoundLevel from clamping, so a level beyond the range
        // fails the check rather than being pulled back into it.
        int newLevel = RoundLevel( signalChannel.Level + delta , double.MinValue , double.MaxValue );

        return newLevel >= signalChannel.MinLevel && newLevel <= GetMaxLevel( signalChannel );
      }

      /// <summary>
      ///   Increases the test signal level.
      /// </summary>
      protected void LevelUp() {
        if ( CanMoveLevel( LevelUnits ) ) {
          // The new level starts from the channel's actual level, not the cached m_level, and the
          // Level setter snaps and clamps it again.
          Level = ToIntLevel( SignalChannel.Level + LevelUnits );
        }
      }

      protected void TestLevelUp() {
        if ( CanMoveLevel( LevelUnits * AudiometryGeneralSettings.LevelUnitUpStep ) ) {
          Level = ToIntLevel( SignalChannel.Level + LevelUnits * AudiometryGeneralSettings.LevelUnitUpStep );
        }
      }

      /// <summary>
      ///   Decreases the test signal level.
      /// </summary>
      protected void LevelDown() {
        if ( CanMoveLevel( -LevelUnits ) ) {
          Level = ToIntLevel( SignalChannel.Level - LevelUnits );
        }
      }

      protected void TestLevelDown() {
        if ( CanMoveLevel( -LevelUnits * AudiometryGeneralSettings.LevelUnitDownStep ) ) {
          Level = ToIntLevel( SignalChannel.Level - LevelUnits * AudiometryGeneralSettings.LevelUnitDownStep );
        }
      }

      protected void Level2Up() {
        if ( CanMoveLevel( LevelUnits , 1 ) ) {
          // Level2 steps start from the cached m_level2 and are snapped against channel 1's range
          // before the setter runs.
          Level2 = RoundLevel( Level2 + LevelUnits , channel: 1 );
        }
      }

      protected void Level2Down() {
        if ( CanMoveLevel( -LevelUnits , 1 ) ) {
          Level2 = RoundLevel( Level2 - LevelUnits , channel: 1 );
        }
      }

      /// <summary>
      /// Rounds half away from zero, so 42.5 becomes 43 and -42.5 becomes -43.
      /// </summary>
      protected int ToIntLevel( double level ) => (int) Math.Round( level , MidpointRounding.AwayFromZero );

      /// <summary>
      /// Rounds to whole dB, clamps into [min, max] and then snaps to the nearest multiple of
      /// units; bounds default to channel 0's range and units to LevelUnits.
      /// </summary>
      protected virtual int RoundLevel(
        double   dbValue ,
        double?  min = null ,
        double?  max = null ,
        int?     units = null ) {
        min ??= SignalChannel.MinLevel;
        max ??= GetMaxLevel();
        units ??= LevelUnits;

        // Clamping happens before snapping, so the result may end a few dB past max when max is
        // off the grid; e.g. max 121 and units 5 give 120 for 121 but 125 for a max of 123.
        var result = (int) Math.Round( dbValue , MidpointRounding.AwayFromZero );
        if ( result < min.Value ) {
          result = (int)min.Value;
        } else if ( result > max.Value ) {
          result = (int)max.Value;
        }
        // Example with units 5: 47.5 rounds to 48, remainder 3 is not below 2.5, so 48 - 3 + 5
        // gives 50; 42 has remainder 2 and becomes 40.
        var remainder = result % units.Value;
        if ( remainder != 0 ) {
          // The C# remainder takes the sign of the dividend, so a negative level has a negative
          // remainder that is always below half a unit and is subtracted: -13 gives remainder -3
          // and becomes -10.
          if ( remainder < units.Value/2.0 ) {
            result -= remainder;
          } else {
            result = result - remainder + units.Value;
          }
        }

        return result;
      }

      protected int RoundLevel( double dbValue , ISignalChannel channel , int? units = null ) {
        // A null channel falls back to channel 0, so callers may pass null to mean the signal
        // channel.
        channel ??= SignalChannel;
        return RoundLevel( dbValue , channel.MinLevel , GetMaxLevel( channel ) , units );
      }

      protected int RoundLevel( double dbValue , int channel , int? units = null ) {
        // Resolves a channel index to that channel's range; index 1 needs an audiometer with at
        // least two channels.
        return RoundLevel( dbValue , m_audiometer.Channels [ channel ] , units );
      }

      /// <summary>
      /// Snaps a frequency to the nearest one the current transducer is calibrated for, measuring
      /// distance on a log scale as octaves do.
      /// </summary>
      protected int RoundFrequency( double dblValue ) {
        var freq = (int) Math.Round( dblValue );
        // Without a transducer or calibration data the full frequency table is used instead.
        IList<int> frequencies = Transducer?.Calibration?.GetCalibratedFrequencies( Earside , m_signalType );

        if ( frequencies is null ) {
          frequencies = AudConstants.AllFrequencies;
        }

        // Input is first clamped to 125..16000 Hz before the search.
        if ( freq < 125 ) {
          freq = 125;
        }
        if ( freq > 16000 ) {
          freq = 16000;
        }

        // Closest stays 0 when the frequency list is empty, and on equal distances the first value
        // in list order wins.
        var closest = 0;
        var delta = double.MaxValue;
        // Log distance puts the split between two neighbours at their geometric mean; between 500
        // and 1000 it is about 707, so 700 snaps to 500.
        var x = Math.Log10( freq );
        foreach ( int val in frequencies ) {
          var dx = Math.Abs( x - Math.Log10( val ) );
          if ( dx < delta ) {
            delta = dx;
            closest = val;
          }
        }

        return closest;
      }

      /// <summary>
      ///   Activates the model.
      /// </summary>
      /// <param name="loadDefault"> Load the default setting. </param>
      public override void Activate( bool loadDefault = true ) {
        // A second Activate on an active model returns here, which keeps the handlers from being
        // attached twice.
        if ( IsActive ) {
          return;
        }

        if ( loadDefault ) {
          // Loading defaults forces a single earside before the channels are set up.
          m_audViewModel.EarsideController.MakeSingleEarside();
        }

        // Output handlers are attached only now and removed in Deactivate; the OutputsViewModel
        // setter attaches them itself only while active.
        if ( OutputsViewModel is not null ) {
          OutputsViewModel.PropertyChanged += OnOutputsViewModelPropertyChanged;
          UpdateOutputViewModels();
        }

        if ( MaskingOutputsViewModel is not null ) {
          MaskingOutputsViewModel.PropertyChanged += OnMaskingOutputsViewModelPropertyChanged;
        }

        if ( MaskingSignalsViewModel is not null ) {
          MaskingSignalsViewModel.PropertyChanged += OnMaskingSignalsViewModelPropertyChanged;
        }

        // The audiometer is put back into normal mode and given this test's audio mode before the
        // signal types are negotiated.
        m_audiometer.Mode = AudiometerMode.Normal;
        m_audiometer.AudioMode = AudioMode;
        if ( m_audiometer.NegotiateSignals( AvailableSignalTypes ) ) {
          OnPropertyChanged( "AvailableSignalTypes" );
        }

        // From here on, level, presentation and type changes made on the hardware flow back into
        // the cached fields.
        SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
        PatientResponse = m_audiometer.PatientResponse;
        if ( PatientResponse is not null ) {
          PatientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
        }
        if ( IsMaskingSupported ) {
          // Channel 2 is capped at 115 dB SPL while it masks; the cap is lifted while it carries
          // the binaural signal and again on Deactivate.
          MaskingChannel.MaxSplLimit = IsLevelBinaural ? null : 115;
        }

        if ( HaveMaskingChannel ) {
          MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
        }

        // Speech tests manage the equaliser themselves; every other test gets the broadband
        // setting.
        if ( !IsSpeechAudiometry ) {
          m_audiometer.SpeechEqType = BroadbandEqType;
        }

        // Removing before adding keeps exactly one subscription even if a previous Deactivate was
        // skipped.
        m_moduleController.Sessions.CollectionChanged -= OnSessionsCollectionChanged;
        m_moduleController.Sessions.CollectionChanged += OnSessionsCollectionChanged;

        m_isTestActionEnabledOverride = KeyboardHelper.IsCtrlAltDown;
        // The override was just captured, so the enabled state is announced again.
        OnPropertyChanged( "IsTestActionEnabled" );

        m_audSettings.GeneralAudSettings.PropertyChanged += OnGeneralAudSettingsPropertyChanged;
        m_audSettings.GeneralSpeechSettings.PropertyChanged += OnGeneralSpeechSettingsPropertyChanged;

        // Base activation runs after the channels are wired, so its work already sees a configured
        // audiometer.
        base.Activate( loadDefault );

        // Module start parameters are joined into one string; a parameter containing "calibrate"
        // suppresses the automatic calibration check.
        var directStart = m_moduleController.SelectedModule.Parameters is { } parameters ? string.Join( " " , parameters ) : null;
        if ( directStart is null || string.IsNullOrEmpty( directStart ) ||
             directStart.IndexOf( "calibrate" , StringComparison.OrdinalIgnoreCase) < 0 ) {
          // The calibration check is queued on the dispatcher so that it runs after activation has
          // finished and the view has been set up.
          Dispatcher.CurrentDispatcher.BeginInvoke(
            new Action(
              () => m_audViewModel.CheckCalibration( m_outputsViewModel?.Transducer ) ) ) ;
        }

        // A null session asks the data set to refresh without a particular session.
        UpdateDataSet( null );
      }

      /// <summary>
      /// Deactivates the model.
      /// </summary>
      /// <param name="resetTest"> Determines whether test data should be cleared.
      /// If set true, data will be cleared, soft parameters will be reset and test
      /// will be treated as new. </param>
      public override void Deactivate( bool resetTest ) {
        // The delayed-presentation timer is dropped, so a test using it must create it again after
        // the next activation.
        m_delayedTestTimer?.Stop();
        m_delayedTestTimer = null;
        // Both outputs are silenced before the channel handlers are removed, so the cached flags
        // still follow the hardware while it stops.
        IsSignalPresented = false;
        IsMaskingPresented = false;

        //Selecting transducer and earside causing channels changes
        SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
        if ( HaveMaskingChannel ) {
          MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
        }
        if ( PatientResponse is not null ) {
          PatientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
        }

        if ( OutputsViewModel is not null ) {
          OutputsViewModel.PropertyChanged -= OnOutputsViewModelPropertyChanged;
        }

        if ( MaskingOutputsViewModel is not null ) {
          MaskingOutputsViewModel.PropertyChanged -= OnMaskingOutputsViewModelPropertyChanged;
        }

        if ( MaskingSignalsViewModel is not null ) {
          MaskingSignalsViewModel.PropertyChanged -= OnMaskingSignalsViewModelPropertyChanged;
        }

        if ( IsMaskingSupported ) {
          MaskingChannel.MaxSplLimit = null;
        }

        m_moduleController.Sessions.CollectionChanged -= OnSessionsCollectionChanged;
        m_audSettings.GeneralAudSettings.PropertyChanged -= OnGeneralAudSettingsPropertyChanged;
        m_audSettings.GeneralSpeechSettings.PropertyChanged -= OnGeneralSpeechSettingsPropertyChanged;
        // Re-enables the Both earside, which UpdateOutputType may have disabled for a monophonic
        // output.
        EarsideController.IsBothDisabled = false;

        base.Deactivate( resetTest );
      }

      protected virtual void SetDefaultLevels() { }

      /// <summary>
      ///   Gets a value indicating whether test is enabled.
      /// </summary>
      public virtual bool IsTestActionEnabled =>
        !Hardware.Device.IsSimulated && ( m_audViewModel.IsCalibrated( Transducer ) || m_isTestActionEnabledOverride );

      /// <summary>
      /// Masking also needs a second output path: a monophonic masking output of the same type as
      /// the signal output would share the one transducer, so it disables masking.
      /// </summary>
      public virtual bool IsMaskingActionEnabled =>
        IsTestActionEnabled && IsMaskingSupported &&
        ( !MaskingOutputType.IsMonophonic() || OutputType != MaskingOutputType );

      public virtual bool StartStopActionEnabled => true;

      protected virtual void Test( bool start ) { }

      protected virtual void StartStop( bool test ) { }

      protected virtual bool CanDeleteCurve( IBaseAudiometryCurveData curve ) {
        // Holding Shift skips the confirmation; otherwise the user is asked with the curve's ear
        // and transducer type in the message.
        return KeyboardHelper.IsShiftDown ||
               SuiteProps.QuestionMessageBox(
                 $"{Resources.DeleteCurve}: {curve.Earside} {curve.TransducerData?.Transducer?.Type}\n\n{Resources.Continue_Question}" ,
                 null ,
                 MessageBoxButton.YesNo ) ;
      }

      /// <summary>
      /// Base versions of the delete hooks refuse everything, so the commands do nothing until a
      /// derived test overrides them.
      /// </summary>
      protected virtual bool DeleteCurve( IBaseAudiometryCurveData curve ) {
        return false;
      }

      protected virtual bool CanDeletePoint() {
        return false;
      }

      protected virtual bool DeletePoint() {
        return false;
      }

      protected virtual bool CanDeletePoint( Point point ) {
        return false;
      }

      protected virtual bool DeletePoint( Point point ) {
        return false;
      }


      #region observables

      /// <summary>
      ///   Gets the <see cref="IEarsideController" />.
      /// </summary>
      public override IEarsideController EarsideController => m_audViewModel.EarsideController;

      /// <summary>
      ///   Gets or sets which earside channel is presented when tone is played.
      /// </summary>
      public virtual Earside SignalChannelSide {
        get => m_signalChannelSide;
        set => SetProperty( value , ref m_signalChannelSide ) ;
      }

      /// <summary>
      ///   Gets or sets the current audio mode (HL or SPL).
      /// </summary>
      public virtual AudioMode AudioMode {
        get => m_audioMode;
        set {
          // The audiometer is updated only when the mode really changes and an audiometer exists;
          // the HL and SPL flags are announced with it.
          if ( SetProperty( value , ref m_audioMode ) ) {
            if ( m_audiometer is not null ) {
              m_audiometer.AudioMode = AudioMode;
            }
            OnPropertyChanged( "IsSPL" ) ;
            OnPropertyChanged( "IsHL" ) ;

            OnAudioModeChanged();
          }
        }
      }

      protected virtual void OnAudioModeChanged() { }

      /// <summary>
      ///   Gets a value indicating whether hearing level measurement mode is on (dBHL).
      /// </summary>
      public bool IsHL => m_audioMode == AudioMode.HL;

      /// <summary>
      ///   Gets a value indicating whether sound pressure level measurement mode is on (dBSPL).
      /// </summary>
      public bool IsSPL => m_audioMode == AudioMode.SPL;

      /// <summary>
      ///   Gets a value indicating whether level control is enabled.
      /// </summary>
      public virtual bool ShowLevel => true;

      /// <summary>
      ///   Gets a value indicating whether level per channel 2 control is enabled.
      /// </summary>
      public virtual bool ShowLevel2 => IsLevel2Supported;

      /// <summary>
      ///   Gets a value indicating whether channel 2 level control is visible.
      /// </summary>
      public virtual bool IsLevel2Supported => IsMaskingSupported;

      /// <summary>
      ///   Gets a value indicating whether level per channel is both (Main & Masking).
      /// </summary>
      public virtual bool IsLevelBinaural {
        get => m_isLevelBinaural;
        set {
          // Reconfigures channel 2 for its new role inside one suspended update so the hardware
          // gets the changes together.
          if ( value == m_isLevelBinaural ) {
            return;
          }
          m_isLevelBinaural = value;
          using ( new SuspendUpdate( m_audiometer ) ) {
            MaskingChannel.MaxSplLimit = IsLevelBinaural ? null : 115;
            // In binaural mode channel 2 plays the test signal type; otherwise it goes back to the
            // masking type.
            MaskingChannel.SignalType = m_isLevelBinaural ? m_signalType : m_maskingSignalType;
            // With && binding tighter than ||, channel 2 plays when binaural and the signal is on,
            // or whenever masking is on, so leaving binaural mode keeps running masking on.
            MaskingChannel.IsSignalPresented = m_isLevelBinaural && m_isSignalPresented || m_isMaskingPresented;
            if ( m_isLevelBinaural == false ) {
              // Outside binaural mode the signal side has to be a single ear, so Both or None
              // falls back to Left.
              if ( m_signalChannelSide == Earside.Both || m_signalChannelSide == Earside.None ) {
                SignalChannelSide = Earside.Left;
              }
            }
          }
          OnPropertyChanged( "IsLevelBinaural" ) ;
        }
      }

      /// <summary>
      ///   Gets or sets a value indicating whether channel 2 is masking.
      /// </summary>
      public bool IsBinauralMasking {
        get => m_isBinauralMasking;
        set => SetProperty( value , ref m_isBinauralMasking ) ;
      }

      /// <summary>
      ///   Gets a value indicating whether channel 2's level is available for masking.
      /// </summary>
      public virtual bool IsMaskingSupported => m_audViewModel.IsMaskingSupported;

      /// <summary>
      ///   Gets or sets which earside channel is presented when masking.
      /// </summary>
      public virtual Earside MaskingEarside {
        get => m_maskingEarside;
        set {
          if ( value == m_maskingEarside ) {
            return;
          }
          m_maskingEarside = value;
          // Which memory is written depends on whether the current test earside is dual-sided;
          // OnEarsideChanged reads the matching one back.
          if ( Earside.IsLikeDualSide() ) {
            m_lastMaskingEarsideBoth = m_maskingEarside;
          } else {
            m_lastMaskingEarsideSingle = m_maskingEarside;
          }
          // Re-routes channel 2 at once so the new side takes effect.
          UpdateMaskingChannel();
          OnPropertyChanged( "MaskingEarside" ) ;
        }
      }

      /// <summary>
      ///   Gets available signal types for the module.
      /// </summary>
      public IList<SignalType> AvailableSignalTypes => m_availableSignalTypes;

      /// <summary>
      ///   Gets or sets the signal type for the audiometer.
      /// </summary>
      public SignalType SignalType {
        get => m_signalType;
        set {
          if ( value == m_signalType ) {
            return;
          }
          m_signalType = value;
          // Channel 2 follows the type change only while it carries the binaural signal.
          using ( new SuspendUpdate( m_audiometer ) ) {
            SignalChannel.SignalType = value;
            if ( IsLevelBinaural ) {
              MaskingChannel.SignalType = value;
            }
          }
          OnPropertyChanged( "SignalType" ) ;
          // Derived tests react only after the hardware has the new type and the change has been
          // announced.
          OnSignalTypeChanged();
          UpdateMediaPlayer();
        }
      }

      /// <summary>
      ///   Gets or sets the signal type for the audiometer for channel two.
      /// </summary>
      public virtual SignalType MaskingSignalType {
        get => m_maskingSignalType;
        set {
          if ( m_maskingSignalType == value ) {
            return;
          }
          m_maskingSignalType = value;
          // In binaural mode channel 2 keeps the test signal type, so the masking type is only
          // stored until binaural mode ends.
          if ( !IsLevelBinaural ) {
            MaskingChannel.SignalType = value;
          }
          OnPropertyChanged( "MaskingSignalType" ) ;
        }
      }

      /// <summary>
      /// Type and sides channel 2 actually uses: binaural mode pins the signal to the left and
      /// channel 2 to the right.
      /// </summary>
      protected SignalType EffectiveMaskingSignalType => IsLevelBinaural ? SignalType : MaskingSignalType;

      protected Earside EffectiveSignalEarside => IsLevelBinaural ? Earside.Left : Earside;

      protected Earside EffectiveMaskingEarside {
        get {
          // Binaural mode overrides any chosen masking side.
          if ( IsLevelBinaural ) {
            return Earside.Right;
          }
          switch ( MaskingEarside ) {
            case Earside.Left:
            case Earside.Right:
            case Earside.Both:
            case Earside.None:
              return MaskingEarside;
            case Earside.Opposite:
              // Opposite and Same are resolved against the current test earside, e.g. Opposite
              // with a right test ear gives Left.
              return Earside.Opposite();
            case Earside.Same:
              return Earside;
            default:
              return MaskingEarside;
          }
        }
      }

      /// <summary>
      ///   Gets or sets a value indicating whether the tone is presented.
      /// </summary>
      public virtual bool IsSignalPresented {
        get => m_isSignalPresented;
        set {
          if ( !IsTestActionEnabled ) {
            return;
          }

          m_delayedTestTimer?.Stop();

          if ( value == m_isSignalPresented ) {
            return;
          }
          // The field takes the request before the signal is sent, so a test whose presentation
          // stops the test again (PresentSignal) finds it already stopped; the channel's change
          // event confirms it in OnMainChannelPropertyChanged.
          var wasPresented = m_isSignalPresented;
          m_isSignalPresented = value;
          PresentSignal( value );

          // This reads the state from before the request.
          if ( wasPresented is false && m_delayedTestTimer is not null ) {
            m_delayedTestTimer.Tag = false;
          }

          OnPropertyChanged( "IsSignalPresented" ) ;
        }
      }

      /// <summary>
      ///   Sends the signal to the channels (channel 2 too while it carries the binaural signal).
      /// </summary>
      protected virtual void PresentSignal( bool value ) {
        // Channel 0 always gets the request; channel 2 only when it carries the binaural signal,
        // leaving running masking untouched otherwise.
        SignalChannel.IsSignalPresented = value;
        if ( IsLevelBinaural ) {
          MaskingChannel.IsSignalPresented = value;
        }
      }

      /// <summary>
      ///   Is called after the signal type changed.
      /// </summary>
      protected virtual void OnSignalTypeChanged() { }

      /// <summary>
      ///   Prepares the media player the signal type plays through.
      /// </summary>
      protected virtual void UpdateMediaPlayer() { }

      /// <summary>
      ///   Is called after the level of the signal channel changed.
      /// </summary>
      protected virtual void OnLevelChanged() { }

      /// <summary>
      ///   Is called when the patient presses or releases the response button.
      /// </summary>
      protected virtual void OnPatientResponse( bool isPushed ) { }

      /// <summary>
      ///   Gets a value indicating whether the tone can be heard or not.
      /// </summary>
      public virtual bool IsSoundAudible => m_audiometer is not null && SignalChannel.IsSoundAudible;

      /// <summary>
      ///   Gets or sets a value indicating whether the masking is presented.
      /// </summary>
      public virtual bool IsMaskingPresented {
        get => m_isMaskingPresented;
        set {
          // A request to start masking is turned into a stop while testing is disabled, so
          // stopping still works then.
          if ( value && !IsTestActionEnabled ) {
            value = false;
          }
          if ( m_isMaskingPresented == value ) {
            return;
          }
          m_isMaskingPresented = value;
          MaskingChannel.IsSignalPresented = value;
          OnPropertyChanged( "IsMaskingPresented" ) ;
          // The binaural flag is announced too, since both depend on channel 2's presentation.
          OnPropertyChanged( "IsLevelBinaural" ) ;
        }
      }

      /// <summary>
      /// Refreshes only the commands for the channel that moved; the level-changed hook runs for
      /// channel 0 alone, and the warning flag is re-evaluated in both cases.
      /// </summary>
      private void OnLevelUpdated( bool channel2 = false ) {
        if ( channel2 ) {
          Level2DownCommand.Update();
          Level2UpCommand.Update();
        } else {
          LevelUpCommand.Update();
          LevelDownCommand.Update();
          TestLevelUpCommand.Update();
          TestLevelDownCommand.Update();
          OnLevelChanged();
        }
        OnPropertyChanged( "IsWarningLevel" ) ;
      }

      /// <summary>
      ///   Gets a value indicating whether test is performing.
      /// </summary>
      public virtual bool IsRunning {
        get => m_isRunning;
        set {
          if ( SetProperty( value , ref m_isRunning ) ) {
            // A running test disables manual level control and re-enables it when it stops.
            IsLevelDisabled = m_isRunning;
          }
        }
      }

      /// <summary>
      ///   Gets a value indicating whether level control is disabled.
      /// </summary>
      public virtual bool IsLevelDisabled {
        get => m_isLevelDisabled;
        set => SetProperty( value , ref m_isLevelDisabled ) ;
      }

      /// <summary>
      ///   Gets or sets the sound level in dB for the single channel (Main or Build In).
      /// </summary>
      public int Level {
        get => m_level;
        set {
          // This early check compares the unrounded request with the snapped cache; the second
          // check below compares the snapped value with the hardware.
          if ( value == m_level ) {
            return;
          }

          // The request is snapped and clamped to channel 0's grid and range before it reaches the
          // hardware.
          m_level = RoundLevel( value );

          if ( SignalChannel.Level == m_level ) {
            return;
          }

          using ( new SuspendUpdate( m_audiometer ) ) {
            SignalChannel.Level = m_level;
            OnPropertyChanged( "Level" ) ;

            OnLevelUpdated();
            // Example: Level 40 and Level2 60 give a difference of -20; raising Level to 45 sets
            // Level2 to 65.
            if ( IsLevelLocked ) {
              var currentDifference = m_levelDifference;
              Level2 = ToIntLevel( SignalChannel.Level - m_levelDifference );
              // The Level2 setter recomputes the difference, so the locked offset is restored; if
              // Level2 was clamped at its maximum, the original offset still applies on the way
              // back down.
              m_levelDifference = currentDifference;
            }
          }
        }
      }

      /// <summary>
      ///   Gets or sets the sound level in dB for the channel 2 (Aux or Ext).
      /// </summary>
      public int Level2 {
        get => m_level2;
        set {
          // Levels for channel 2 are ignored when the test has no second level.
          if ( !IsLevel2Supported ) {
            return;
          }
          // The comparison is with the hardware level, so a stale cache cannot swallow a real
          // change.
          if ( MaskingChannel.Level == value ) {
            return;
          }

          m_level2 = RoundLevel( value , MaskingChannel.MinLevel , GetMaxLevel( MaskingChannel ) ) ;

          if ( MaskingChannel.Level == m_level2 ) {
            return;
          }

          using ( new SuspendUpdate( m_audiometer ) ) {
            MaskingChannel.Level = m_level2;
            // Every accepted Level2 change redefines the offset that a level lock keeps.
            m_levelDifference = m_level - m_level2;
            OnPropertyChanged( "Level2" ) ;
            OnLevelUpdated( true ) ;
          }
        }
      }

      /// <summary>
      ///   Gets a value whether the Signal Level value is within patient safety range.
      /// </summary>
      public bool IsWarningLevel {
        get {
          // Either channel reaching the configured high-level limit raises the warning, e.g. a
          // limit of 100 with Level 95 and Level2 100.
          int limit = m_audSettings.GeneralAudSettings.HighLevelWarningLimit;
          return Level >= limit || Level2 >= limit;
        }
      }

      /// <summary>
      ///   Gets or sets the frequency of the tone.
      /// </summary>
      public virtual int Frequency {
        // The base test has no frequency: it reads 0 and ignores sets; frequency tests override
        // it.
        get => 0;
        set { }
      }

      protected OutputType OutputType => m_outputsViewModel.SelectedOutputViewModel.OutputType;

      /// <summary>
      /// Returns 0 cast to OutputType when no masking outputs exist.
      /// </summary>
      protected OutputType MaskingOutputType => m_maskingOutputsViewModel?.SelectedOutputViewModel.OutputType ?? 0;

      /// <summary>
      ///   Gets the transducer.
      /// </summary>
      public ITransducer Transducer => m_outputsViewModel?.SelectedOutputViewModel?.Transducer;

      /// <summary>
      ///   Gets a list of transducers.
      /// </summary>
      public IList<ITransducer> Transducers => m_audViewModel.AudCore.TransducerManager.Transducers;

      /// <summary>
      ///   Gets or sets the patient response handling object.
      /// </summary>
      public IPatientResponse PatientResponse {
        get => m_patientResponse;
        protected set => SetProperty( value , ref m_patientResponse ) ;
      }

      /// <summary>
      /// When overridden to true, pressing the present control while the signal plays stops it
      /// instead of stepping the level.
      /// </summary>
      public virtual bool IsReversedInterrupt => false;

      /// <summary>
      ///   Gets the action delegate used to do a test.
      /// </summary>
      public virtual Action<bool> TestAction => test => Test( test ) ;

      /// <summary>
      ///   Gets the action delegate used to do a test.
      /// </summary>
      public virtual Action<bool> TestLevelAction => test => {
                                                       // Reversed interrupt: any press or release while the
                                                       // signal plays cancels presentation.
                                                       if ( IsReversedInterrupt && IsSignalPresented ) {
                                                         CancelDelayedSignal();
                                                       } else {
                                                         if ( test ) {
                                                           // A press with direction 0 changes no level and only
                                                           // starts the auto-present delay; a release cancels a
                                                           // pending or timer-started presentation.
                                                           SetDelayedTest( 0 );
                                                         } else {
                                                           CancelDelayedSignal();
                                                         }
                                                       }
                                                     } ;

      /// <summary>
      ///   Gets the action delegate used to do a press/release on large tone widget.
      /// </summary>
      public virtual Action<bool> StartStopAction => StartStop;

      /// <summary>
      ///   Gets or sets the output viewmodel.
      /// </summary>
      public OutputsViewModel OutputsViewModel {
        get => m_outputsViewModel;
        set {
          // Handlers move from the old object to the new one, but are attached only while the
          // model is active, matching what Activate and Deactivate do.
          if ( value == m_outputsViewModel ) {
            return;
          }
          if ( m_outputsViewModel is not null ) {
            m_outputsViewModel.PropertyChanged -= OnOutputsViewModelPropertyChanged;
          }
          m_outputsViewModel = value;
          if ( m_outputsViewModel is not null && m_isActive ) {
            m_outputsViewModel.PropertyChanged += OnOutputsViewModelPropertyChanged;
          }
          OnPropertyChanged( "OutputsViewModel" ) ;
          // Transducer reads through the outputs view model, so it is announced as changed too.
          OnPropertyChanged( "Transducer" ) ;
        }
      }

      /// <summary>
      ///   Gets the masking outputs view model.
      /// </summary>
      public OutputsViewModel MaskingOutputsViewModel {
        get => m_maskingOutputsViewModel;
        set {
          // Follows the same rules as OutputsViewModel: handlers move with the object only while
          // active.
          if ( value == m_maskingOutputsViewModel ) {
            return;
          }
          if ( m_maskingOutputsViewModel is not null ) {
            m_maskingOutputsViewModel.PropertyChanged -= OnMaskingOutputsViewModelPropertyChanged;
          }
          m_maskingOutputsViewModel = value;
          if ( m_maskingOutputsViewModel is not null && m_isActive ) {
            m_maskingOutputsViewModel.PropertyChanged += OnMaskingOutputsViewModelPropertyChanged;
          }
          OnPropertyChanged( "MaskingOutputsViewModel" ) ;
        }
      }

      protected virtual bool AutoLockMaskingLevel => false;

      /// <summary>
      /// Locking goes through IsLevelLocked so the offset is captured; unlocking writes the field
      /// directly so m_autoLockLevel stays armed for the next masking presentation.
      /// </summary>
      protected void AutoLockLevels( bool value ) {
        if ( value ) {
          IsLevelLocked = true;
        } else if ( m_isLevelLocked != value ) {
          m_isLevelLocked = value;
          OnPropertyChanged( "IsLevelLocked" ) ;
        }
      }

      /// <summary>
      ///   Gets or sets a value indicating whether to lock level per ear (Main & Build In) or not.
      /// </summary>
      public bool IsLevelLocked {
        get => m_isLevelLocked;
        set {
          if ( value == m_isLevelLocked ) {
            return;
          }
          m_isLevelLocked = value;
          // The current offset is captured on both locking and unlocking, so the lock keeps the
          // distance the levels have at that moment.
          m_levelDifference = m_level - m_level2;
          OnPropertyChanged( "IsLevelLocked" ) ;
          // A manual unlock disarms auto lock; a lock re-arms it when the test supports auto lock.
          m_autoLockLevel = m_isLevelLocked && AutoLockMaskingLevel;
        }
      }

      /// <summary>
      ///   Gets or sets the type of the tone.
      /// </summary>
      public PulseType PulseType {
        get => m_pulseType;
        set {
          if ( m_pulseType == value ) {
            return;
          }
          m_pulseType = value;
          SignalChannel.PulseType = value;
          OnPropertyChanged( "PulseType" ) ;
        }
      }

      /// <summary>
      ///   Gets the side panels.
      /// </summary>
      public override IList<ISidePanel> SidePanels {
        get {
          // Side panels are created lazily on first read, once the derived test's state is
          // available.
          if ( m_sidePanels.Count == 0 ) {
            CreateSidePanels();
          }
          return m_sidePanels;
        }
      }

      protected abstract void CreateSidePanels();

      /// <summary>
      ///   Gets or sets a value indicating whether tone is presented through the hearing aid.
      /// </summary>
      public bool IsAided {
        // ReSharper disable once ConvertToAutoProperty
        get => m_isAided;
        // Aided mode can only be switched on while it is allowed; any true request is stored as
        // false otherwise.
        set => SetProperty( m_isAidedAllowed && value , ref m_isAided ) ;
      }

      /// <summary>
      ///   Gets a value indicating whether aided mode is allowed.
      /// </summary>
      public bool IsAidedAllowed {
        get => m_isAidedAllowed;
        set {
          // Withdrawing permission also switches aided mode off.
          if ( SetProperty( value , ref m_isAidedAllowed ) && !m_isAidedAllowed ) {
            IsAided = false;
          }
        }
      }

      protected void CreateMaskingSignalsViewModel(
        CustomSignalType signalType , IList<SignalType> signalTypes = null ) {
        // Without an explicit list, tone masking offers three noise or song types and speech
        // masking two; any other custom signal type creates no view model.
        if ( signalTypes is null ) {
          if ( signalType == CustomSignalType.ToneMasking ) {
            signalTypes = new List<SignalType> {
                                                 SignalType.H2017Noise ,
                                                 SignalType.DynamicLpNoise ,
                                                 SignalType.SolaSongWithTranscript
                                               };
          } else if ( signalType == CustomSignalType.SpeechMasking ) {
            signalTypes = new List<SignalType> {SignalType.DynamicLpNoise , SignalType.SolaSongWithTranscript};
          } else {
            return;
          }
        }

        m_maskingSignalsViewModel = new MaskingSignalsViewModel(
          signalTypes ,
          m_audViewModel.AudCore.CustomSignalManager ,
          signalType ) ;
        // For the two speech signal types an input-based masking entry is added, built from the
        // current signal type.
        if ( m_signalType is SignalType.XXX50speech or SignalType.XXX75speech ) {
          m_maskingSignalsViewModel.InputBasedMaskingSignal = new MaskingSignalViewModel( m_signalType );
        }
        else {
          m_maskingSignalsViewModel.InputBasedMaskingSignal = null;
        }
      }

      private void OnMaskingSignalsViewModelPropertyChanged( object sender , PropertyChangedEventArgs e ) {
        if ( e.PropertyName == "SignalType" ) {
          // The picker's choice goes through the MaskingSignalType setter, so channel 2 is updated
          // unless binaural mode holds it.
          MaskingSignalType = MaskingSignalsViewModel.SignalType;
        }
      }

      /// <summary>
      ///   Gets the masking signals view model.
      /// </summary>
      public MaskingSignalsViewModel MaskingSignalsViewModel => m_maskingSignalsViewModel;

      private void OnAudiometryGeneralSettingsPropertyChanged( object sender , PropertyChangedEventArgs args ) {
        // Settings changes are ignored until an audiometer exists; the pulse and warble values are
        // otherwise pushed to it at once.
        if ( m_audiometer is null ) {
          return;
        }
        switch ( args.PropertyName ) {
          case "PulseOnTime":
            m_audiometer.PulseOnTime = AudiometryGeneralSettings.PulseOnTime;
            break;
          case "PulseOffTime":
            m_audiometer.PulseOffTime = AudiometryGeneralSettings.PulseOffTime;
            break;
          case "WarbleModulationFrequency":
            m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
            break;
          case "WarbleDeviationPercent":
            m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;
            break;
          // A new level unit moves every bound, because the bound properties snap to multiples of
          // LevelUnits.
          case "LevelUnits":
            OnPropertyChanged( "LevelUnits" ) ;
            OnPropertyChanged( "MinLevel" ) ;
            OnPropertyChanged( "MaxLevel" ) ;
            OnPropertyChanged( "MinLevel2" ) ;
            OnPropertyChanged( "MaxLevel2" ) ;
            break;
        }
      }

      protected virtual SpeechEqType BroadbandEqType {
        get {
          // The Eq3 equaliser is used only when broadband EQ is on and the speech settings select
          // some equaliser; otherwise none.
          if ( m_audSettings.GeneralAudSettings.BroadbandEqEnabled &&
               m_audSettings.GeneralSpeechSettings.SpeechEqType != SpeechEqType.None ) {
            return SpeechEqType.Eq3;
          }

          return SpeechEqType.None;
        }
      }

      /// <summary>
      /// Either setting that feeds BroadbandEqType re-applies it, except in speech tests, which set
      /// the equaliser themselves.
      /// </summary>
      private void OnGeneralAudSettingsPropertyChanged( object sender , PropertyChangedEventArgs agrs ) {
        if ( agrs.PropertyName == "BroadbandEqEnabled" ) {
          if ( !IsSpeechAudiometry && m_audiometer is not null ) {
            m_audiometer.SpeechEqType = BroadbandEqType;
          }
        }
      }

      private void OnGeneralSpeechSettingsPropertyChanged( object sender , PropertyChangedEventArgs agrs ) {
        if ( agrs.PropertyName == "SpeechEqType" ) {
          if ( !IsSpeechAudiometry && m_audiometer is not null ) {
            m_audiometer.SpeechEqType = BroadbandEqType;
          }
        }
      }

      protected virtual void OnMainChannelPropertyChanged( object sender , PropertyChangedEventArgs agrs ) {
        switch ( agrs.PropertyName ) {
          case "Level":
            // Hardware level changes are adopted only when they differ from the cache, which skips
            // the echo of values this model wrote itself.
            if ( m_level != SignalChannel.Level ) {
              m_level = RoundLevel( SignalChannel.Level );
              OnLevelUpdated();
              DeletePointCommand.Update();
              if ( IsLevelLocked ) {
                // As in the Level setter, the locked offset outlasts a Level2 clamped at its range edge.
                var currentDifference = m_levelDifference;
                Level2 = RoundLevel( SignalChannel.Level - m_levelDifference );
                m_levelDifference = currentDifference;
              }
              OnPropertyChanged( "Level" ) ;
            }
            break;
          case "IsSignalPresented":
            // The hardware's value wins here, confirming or overriding what the IsSignalPresented
            // setter stored early.
            m_isSignalPresented = SignalChannel.IsSignalPresented;
            DeletePointCommand.Update();
            OnPropertyChanged( "IsSignalPresented" ) ;
            break;
          case "SignalType":
            // A type change coming from the hardware triggers the same hooks as one made through
            // the SignalType setter.
            if ( m_signalType != SignalChannel.SignalType ) {
              m_signalType = SignalChannel.SignalType;
              OnPropertyChanged( "SignalType" ) ;
              OnSignalTypeChanged();
              UpdateMediaPlayer();
            }
            break;
          case "OutputChannel":
            // A new output channel (or maximum) has a different range, so both levels are re-snapped to it.
            // Channel 2 uses channel 1's range only when it carries the binaural signal.
            Level = RoundLevel( Level , 0 );
            Level2 = RoundLevel( Level2 , IsLevelBinaural ? 1 : 0 );
            break;
          case "PulseType":
            if ( m_pulseType != SignalChannel.PulseType ) {
              m_pulseType = SignalChannel.PulseType;
              OnPropertyChanged( "PulseType" ) ;
            }
            break;
          case "IsSoundAudible":
            OnPropertyChanged( "IsSoundAudible" ) ;
            break;
          case "MaxLevel":
            OnPropertyChanged( "MaxLevel" ) ;
            LevelUpCommand.Update();
            TestLevelUpCommand.Update();
            // A new maximum also re-snaps both levels through the output-channel path, after the
            // upper commands are refreshed.
            goto case "OutputChannel";
          // A new minimum only refreshes the bound and the down commands; levels are not
          // re-snapped here.
          case "MinLevel":
            OnPropertyChanged( "MinLevel" ) ;
            LevelDownCommand.Update();
            TestLevelDownCommand.Update();
            break;
        }
      }

      protected virtual void OnMaskingChannelPropertyChanged( object sender , PropertyChangedEventArgs agrs ) {
        switch ( agrs.PropertyName ) {
          case "Level":
            if ( m_level2 != MaskingChannel.Level ) {
              // Channel 2's level is cached by plain rounding, without snapping to the unit grid.
              m_level2 = ToIntLevel( MaskingChannel.Level );
              OnPropertyChanged( "Level2" ) ;
              OnLevelUpdated( true ) ;
            }
            break;
          case "IsSignalPresented":
            // IsMaskingPresented tracks channel 2 only outside binaural mode; in binaural mode
            // channel 2 is playing the test signal, not masking.
            if ( m_isMaskingPresented != ( !IsLevelBinaural && MaskingChannel.IsSignalPresented ) ) {
              m_isMaskingPresented = !IsLevelBinaural && MaskingChannel.IsSignalPresented;
              OnPropertyChanged( "IsMaskingPresented" ) ;
            }
            // With auto lock armed, starting masking locks the levels and stopping it unlocks
            // them.
            if ( !IsLevelBinaural && m_autoLockLevel ) {
              AutoLockLevels( MaskingChannel.IsSignalPresented );
            }
            break;
          case "SignalType":
            // In binaural mode channel 2 carries the test signal type, which must not overwrite
            // the stored masking type.
            if ( !IsLevelBinaural && MaskingSignalType != MaskingChannel.SignalType ) {
              m_maskingSignalType = MaskingChannel.SignalType;
              OnPropertyChanged( "MaskingSignalType" ) ;
            }
            break;
          case "MaxLevel":
            OnPropertyChanged( "MaxLevel2" ) ;
            Level2UpCommand.Update();
            break;
          case "MinLevel":
            OnPropertyChanged( "MinLevel2" ) ;
            Level2DownCommand.Update();
            break;
        }
      }

      private void OnSessionsCollectionChanged(
        object sender   , NotifyCollectionChangedEventArgs agrs ) {
        switch ( agrs.Action ) {
          case NotifyCollectionChangedAction.Add:
          case NotifyCollectionChangedAction.Replace:
            // Only the first added or replaced item is looked at, and only sessions saved under
            // this module's data id update the data set.
            if ( agrs.NewItems[ 0 ] is ISession session && session.ModuleId == m_audViewModel.ModuleId.DataSaveIn() ) {
              UpdateDataSet( session );
            }
            break;
          case NotifyCollectionChangedAction.Reset:
            // A reset drops the reference to any particular session.
            UpdateDataSet( null );
            break;
        }
      }

      private void OnAudViewModelPropertyChanged( object sender , PropertyChangedEventArgs args ) {
        // After recalibration the channel ranges may differ, so the level bounds are announced
        // again.
        if ( args.PropertyName == "IsRecalibrated" ) {
          OnPropertyChanged( "MinLevel" ) ;
          OnPropertyChanged( "MaxLevel" ) ;
          OnPropertyChanged( "MinLevel2" ) ;
          OnPropertyChanged( "MaxLevel2" ) ;
        }
      }

      protected override void OnEarsideChanged() {
        // Earside changes made while inactive are left for Activate and UpdateOutputType to apply.
        if ( !IsActive ) {
          return;
        }
        // Both outputs are stopped before the route changes, so no tone plays into the newly
        // selected ear.
        Stop();

        using ( new SuspendUpdate( m_audiometer ) ) {
          SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel( EffectiveSignalEarside);
          // Restores the masking side last used with a dual-sided or a single-sided earside,
          // writing the field directly so the memory is not overwritten.
          m_maskingEarside = Earside.IsLikeDualSide() ? m_lastMaskingEarsideBoth : m_lastMaskingEarsideSingle;
          OnPropertyChanged( "MaskingEarside" ) ;
          UpdateMaskingChannel();
          // For a dual earside, masking is routed through the same output type as the signal.
          if ( MaskingOutputsViewModel is not null && Earside.IsLikeDualSide() ) {
            MaskingOutputsViewModel.SelectedOutputViewModel =
              MaskingOutputsViewModel.AvailableOutputs
                .FirstOrDefault( n => n.OutputType == m_outputsViewModel.OutputType ) ;
          }
          base.OnEarsideChanged();
        }
        // The ranges of the new route may differ, so channel 2's commands and the warning are
        // refreshed.
        OnLevelUpdated( true ) ;

        ToggleLockLevelCommand.Update();
        CopyToOppositeEarCommand.Update();
      }

      private void UpdateMaskingChannel() {
        // Without masking outputs channel 2 is left routed as it is.
        if ( MaskingOutputsViewModel is null ) {
          return;
        }
        using ( new SuspendUpdate( m_audiometer ) ) {
          MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel( EffectiveMaskingEarside);
        }
      }

      protected virtual void UpdateOutputType( OutputType outputType ) {
        Stop();

        using ( new SuspendUpdate( m_audiometer ) ) {
          // A monophonic output cannot serve both ears, so a dual earside is reduced to one ear
          // (Left by default) and Both is disabled; any other output re-enables Both.
          if ( outputType.IsMonophonic() && Earside.IsDualSide() ) {
            m_audViewModel.Earside = Earside.SingleOrDefault(Earside.Left);
            EarsideController.IsBothDisabled = true;
          } else {
            EarsideController.IsBothDisabled = false;
          }

          if ( MaskingOutputsViewModel is not null ) {
            // Masking follows the new signal output: bone conduction masks through the last
            // air-conduction type and every other type through the same type, which may find no
            // matching output and leave none selected.
            switch ( outputType ) {
              case OutputType.AC1:
              case OutputType.EarPhoneControlledSpeaker:
              case OutputType.FF:
                MaskingOutputsViewModel.SelectedOutputViewModel =
                  MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault( n => n.OutputType == outputType ) ;
                break;
              case OutputType.BC:
                MaskingOutputsViewModel.SelectedOutputViewModel =
                  MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault( n => n.OutputType == OutputsViewModel.LastAcOutputType ) ;
                break;
              default:
                MaskingOutputsViewModel.SelectedOutputViewModel =
                  MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault( n => n.OutputType == outputType ) ;
                break;
            }
          }
          // For Both, channel 0 is routed to the left; channel 2 is re-routed through the signal
          // outputs only while it carries the binaural signal.
          if ( Earside == Earside.Both ) {
            SignalChannel.OutputChannel = OutputsViewModel.CreateOutputChannel( EffectiveSignalEarside);
            if ( IsLevelBinaural ) {
              MaskingChannel.OutputChannel =
                OutputsViewModel.CreateOutputChannel( EffectiveMaskingEarside);
            }
          } else {
            SignalChannel.OutputChannel = OutputsViewModel.CreateOutputChannel(Earside);
            if ( IsMaskingSupported ) {
              // For one ear, channel 2 is routed through the masking outputs when masking is
              // supported, and set to null when no masking outputs exist.
              MaskingChannel.OutputChannel = MaskingOutputsViewModel?.CreateOutputChannel( EffectiveMaskingEarside);
            }
          }
          OnPropertyChanged( "Transducer" ) ;
          // Default levels are applied last, after the new output channels fix the ranges.
          SetDefaultLevels();
        }
      }

      /// <summary>
      ///   This method is called when the output type is changed.
      /// </summary>
      protected virtual void OnOutputTypeChanged( OutputType type ) {
        UpdateOutputType( type );
      }

      private void UpdateOutputViewModels() {
        if ( m_maskingOutputsViewModel is not null ) {
          foreach ( OutputViewModel view in m_maskingOutputsViewModel.AvailableOutputs ) {
            // When the signal output is monophonic, every monophonic masking output is disabled,
            // since one transducer cannot carry both; e.g. if FF is monophonic, an FF signal
            // leaves only non-monophonic masking outputs enabled.
            view.IsEnabled = !m_outputsViewModel.OutputType.IsMonophonic() || !view.OutputType.IsMonophonic();
          }
        }

        OnPropertyChanged( "IsTestActionEnabled" ) ;
        OnPropertyChanged( "IsMaskingActionEnabled" ) ;
      }

      private void OnOutputsViewModelPropertyChanged( object sender , PropertyChangedEventArgs args ) {
        if ( args.PropertyName == "SelectedOutputViewModel" ) {
          if ( m_outputsViewModel is not null ) {
            UpdateOutputViewModels();
            // A new signal output re-routes the channels and then checks the new transducer's
            // calibration.
            OnOutputTypeChanged( m_outputsViewModel.OutputType );
            m_audViewModel.CheckCalibration( m_outputsViewModel.Transducer );
          }
        }
      }

      private void OnMaskingOutputsViewModelPropertyChanged( object sender , PropertyChangedEventArgs args ) {
        if ( args.PropertyName == "SelectedOutputViewModel" ) {
          // Only channel 2's route changes; masking enablement depends on the masking output type.
          UpdateMaskingChannel();
          OnPropertyChanged( "IsMaskingActionEnabled" ) ;
        }
      }

      private void OnClientSessionCollectionChanged( object sender , NotifyCollectionChangedEventArgs args ) {
        UpdateSessionList();
      }

      private void OnDatabasePropertyChanged( object sender , PropertyChangedEventArgs args ) {
        if ( args.PropertyName == "SelectedClient" ) {
          // The handler moves from the previous client's sessions to the new client's, so only one
          // client is watched at a time.
          if ( m_selectedClient is not null ) {
            m_selectedClient.Sessions.CollectionChanged -= OnClientSessionCollectionChanged;
          }
          m_selectedClient = m_moduleController.Database.SelectedClient;
          if ( m_selectedClient is not null ) {
            m_selectedClient.Sessions.CollectionChanged += OnClientSessionCollectionChanged;
          }
          UpdateSessionList();
        }
      }

      /// <summary>
      ///   Updates the dataset.
      /// </summary>
      public override void UpdateDataSet(ISession session) {
      }

      /// <summary>
      ///   Clears the data.
      /// </summary>
      public override void ClearData() {
        // Clears the data set supplied by the derived test, if it exists.
        IDataSet?.Clear();
      }

      private void OnPatientResponsePropertyChanged( object sender , PropertyChangedEventArgs args ) {
        if ( args.PropertyName == nameof( IPatientResponse.IsPushed ) ) {
          // Reads the current pressed state rather than the event data, and passes it to the
          // derived test's response hook.
          OnPatientResponse( PatientResponse.IsPushed );
        }
      }

      /// <summary>
      ///   Follows the points of a curve: added points are watched for level and frequency changes,
      ///   removed ones no longer.
      /// </summary>
      protected void OnAudiometryCurveDataCollectionChanged( object sender , NotifyCollectionChangedEventArgs args ) {
        foreach ( var point in args.OldItems?.OfType<INotifyPropertyChanged>() ?? Enumerable.Empty<INotifyPropertyChanged>() ) {
          point.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
        }
        foreach ( var point in args.NewItems?.OfType<INotifyPropertyChanged>() ?? Enumerable.Empty<INotifyPropertyChanged>() ) {
          point.PropertyChanged += OnAudiometryDataPointPropertyChanged;
        }
        // Adding or removing points can change whether the current point is deletable.
        DeletePointCommand.Update();
      }

      private void OnAudiometryDataPointPropertyChanged( object sender , PropertyChangedEventArgs args ) {
        // Only level and frequency changes can alter which point the delete command targets.
        switch ( args.PropertyName ) {
          case "Level":
          case "Frequency":
            DeletePointCommand.Update();
            break;
        }
      }

      protected abstract IDataSet IDataSet { get; }
      #endregion

      #endregion

      #region common

      /// <summary>
      /// Returns the level unit step value for this module.
      /// </summary>
      public virtual int LevelUnits => AudiometryGeneralSettings.LevelUnits;

      /// <summary>
      ///   Gets the maximum sound level in dB.
      /// </summary>
      public virtual int MaxLevel {
        get {
          // Without an audiometer the range is -10 to 120; with one, the maximum is GetMaxLevel
          // rounded and snapped down to the unit grid, e.g. 121 with units 5 gives 120.
          int max = m_audiometer is not null ? ToIntLevel( GetMaxLevel() ) : 120;
          return max - max%LevelUnits;
        }
      }

      /// <summary>
      ///   Gets the maximum sound level per session in dB.
      /// </summary>
      public virtual int MaxLevel2 {
        get {
          // The second channel's bounds use the same defaults when there is no audiometer or no
          // masking channel.
          int max = m_audiometer is not null && HaveMaskingChannel ? ToIntLevel( GetMaxLevel( MaskingChannel ) ) : 120;
          return max - max%LevelUnits;
        }
      }

      /// <summary>
      ///   Gets the minimal sound level in dB.
      /// </summary>
      public virtual int MinLevel {
        get {
          int min = m_audiometer is not null ? ToIntLevel( SignalChannel.MinLevel ) : -10;
          return min + min%LevelUnits;
        }
      }

      /// <summary>
      ///   Gets the minimal sound level per session in dB.
      /// </summary>
      public virtual int MinLevel2 {
        get {
          int min = m_audiometer is not null && HaveMaskingChannel ? ToIntLevel( MaskingChannel.MinLevel ) : -10;
          return min + min%LevelUnits;
        }
      }

      /// <summary>
      ///   Gets a value indicating whether feature is allowed by the device.
      /// </summary>
      public override bool IsFeatureAllowed =>
        base.IsFeatureAllowed && Hardware?.Device?.GetInterface<IFeatureControl>()?.IsDenied( TestId ) != true;

      /// <summary>
      ///   Gets a value indicating whether the specified command can be executed.
      /// </summary>
      /// <param name="command"> The command to be validated. </param>
      /// <returns>
      ///   <c>true</c> if command can be executed, otherwise <c>false</c>.
      /// </returns>
      public override bool CommandExecuter( Commands command ) {
        // Handled commands return true; TestCancel cancels the delayed signal and then still
        // passes the command on to the base class, as does any unlisted command.
        switch ( command ) {
          case Commands.Back:
            m_audViewModel.BackCommand.Execute( null );
            return true;

          case Commands.PresentSignal:
            Test( true );
            return true;

          case Commands.StopSignal:
            Test( false );
            return true;

          case Commands.TestPause:
            Stop();
            return true;

          case Commands.TestCancel:
            CancelDelayedSignal();
            break;

          case Commands.TestProceedNo:
            // The five session commands map to indices 0 to 4 of ToggleSession, which derived
            // tests interpret.
            ToggleSessionCommand.Execute( 0 );
            return true;

          case Commands.TestProceedYes:
            ToggleSessionCommand.Execute( 1 );
            return true;

          case Commands.TestProceedNoData:
            ToggleSessionCommand.Execute( 2 );
            return true;

          case Commands.TransducerOn:
            ToggleSessionCommand.Execute( 3 );
            return true;

          case Commands.TransducerOff:
            ToggleSessionCommand.Execute( 4 );
            return true;

          case Commands.LevelUp:
            // A pending or timer-started presentation is cancelled before the level moves.
            CancelDelayedSignal();
            // Word and speech recognition use their own reverse-arrow settings; every other test
            // uses the general one.
            switch ( TestId ) {
              case TestId.WordRecognition:
                if ( AudSettings.WordRecognitionSettings.ReverseArrows) {
                  LevelDown();
                } else {
                  LevelUp();
                }
                break;
              case TestId.SpeechRecognition:
                if ( AudSettings.SpeechRecognitionSettings.ReverseArrows) {
                  LevelDown();
                } else {
                  LevelUp();
                }
                break;
              default:
                if ( AudiometryGeneralSettings.ReverseArrows) {
                  LevelDown();
                } else {
                  LevelUp();
                }
                break;
            }
            return true;

          case Commands.LevelDown:
            CancelDelayedSignal();
            switch ( TestId ) {
              case TestId.WordRecognition:
                if ( AudSettings.WordRecognitionSettings.ReverseArrows) {
                  LevelUp();
                } else {
                  LevelDown();
                }
                break;
              case TestId.SpeechRecognition:
                if ( AudSettings.SpeechRecognitionSettings.ReverseArrows) {
                  LevelUp();
                } else {
                  LevelDown();
                }
                break;
              default:
                if ( AudiometryGeneralSettings.ReverseArrows) {
                  LevelUp();
                } else {
                  LevelDown();
                }
                break;
            }
            return true;

          case Commands.TransducerOnDelayed:
            // Delayed up and down move by the test step size and may then schedule automatic
            // presentation.
            SetDelayedTest( 1 );
            return true;

          case Commands.TransducerOffDelayed:
            SetDelayedTest( -1 );
            return true;

          case Commands.MaskingLevelUp:
            switch ( TestId ) {
              case TestId.WordRecognition:
                if ( AudSettings.WordRecognitionSettings.ReverseArrows) {
                  Level2Down();
                } else {
                  Level2Up();
                }
                break;
              case TestId.SpeechRecognition:
                if ( AudSettings.SpeechRecognitionSettings.ReverseArrows) {
                  Level2Down();
                } else {
                  Level2Up();
                }
                break;
              default:
                if ( AudiometryGeneralSettings.ReverseArrows) {
                  Level2Down();
                } else {
                  Level2Up();
                }
                break;
            }
            return true;

          case Commands.MaskingLevelDown:
            switch ( TestId ) {
              case TestId.WordRecognition:
                if ( AudSettings.WordRecognitionSettings.ReverseArrows) {
                  Level2Up();
                } else {
                  Level2Down();
                }
                break;
              case TestId.SpeechRecognition:
                if ( AudSettings.SpeechRecognitionSettings.ReverseArrows) {
                  Level2Up();
                } else {
                  Level2Down();
                }
                break;
              default:
                if ( AudiometryGeneralSettings.ReverseArrows) {
                  Level2Up();
                } else {
                  Level2Down();
                }
                break;
            }
            return true;

          case Commands.ToggleLockLevels:
            IsLevelLocked = !IsLevelLocked;
            return true;

          case Commands.ToneSignal:
            SignalType = SignalType.Tone;
            return true;

          case Commands.NbnSignal:
            SignalType = SignalType.NarrowBand;
            return true;

          case Commands.WarbleSignal:
            SignalType = SignalType.Warble;
            return true;

          case Commands.ToggleEarside:
            SwitchEarsideCommand.Execute( null );
            return true;

          case Commands.ToggleIsMasking:
            ToggleIsMaskingCommand.Execute( null );
            return true;
        }
        return base.CommandExecuter( command );
      }

      /// <summary>
      /// Cancels first, moves the level for a positive or negative direction (swapped by
      /// ReverseArrows), then schedules presentation if the signal is off and auto-present is on.
      /// </summary>
      protected void SetDelayedTest( int dir ) {
        CancelDelayedSignal();
        if ( dir > 0 ) {
          if ( AudiometryGeneralSettings.ReverseArrows) {
            TestLevelDown();
          } else {
            TestLevelUp();
          }
        } else if ( dir < 0 ) {
          if ( AudiometryGeneralSettings.ReverseArrows) {
            TestLevelUp();
          } else {
            TestLevelDown();
          }
        }

        if ( !IsSignalPresented && AudiometryGeneralSettings.AutoPresent) {
          SetDelayedSignal();
        }
      }

      protected void CreateDelayedTestTimer() {
        if ( m_delayedTestTimer is null ) {
          // The Tag starts false; CancelDelayedSignal also acts when the Tag is true, even though
          // the timer has stopped.
          m_delayedTestTimer = new DispatcherTimer() { Tag = false } ;
          m_delayedTestTimer.Tick += OnDelayedTestTimerTick;
        }
      }

      private void OnDelayedTestTimerTick( object sender , EventArgs args ) {
        // The timer is one-shot: it stops before presenting.
        m_delayedTestTimer.Stop();
        m_delayedTestTimer.Tag = true;
        IsSignalPresented = true;
      }

      protected void SetDelayedSignal() {
        // Nothing is scheduled while testing is disabled or when no timer was created.
        if ( !IsTestActionEnabled ) {
          return;
        }

        if ( m_delayedTestTimer is not null ) {
          // The delay setting is read as milliseconds, e.g. 500 gives half a second.
          m_delayedTestTimer.Interval = new TimeSpan( 0 , 0 , 0 , 0 , AudiometryGeneralSettings.AutoPresentDelay);
          m_delayedTestTimer.Start();
        }
      }

      protected void CancelDelayedSignal() {
        if ( m_delayedTestTimer is not null ) {
          // Acts only while a presentation is pending or when the Tag is true, so a signal the
          // user turned on by hand keeps playing.
          if ( m_delayedTestTimer.IsEnabled || m_delayedTestTimer.Tag.Equals( true ) ) {
            m_delayedTestTimer.Stop();
            m_delayedTestTimer.Tag = false;
            IsSignalPresented = false;
          }
        }
      }

      protected virtual void Stop() {
        // Going through the setters keeps the delayed timer, the channels and the bindings in
        // step.
        IsSignalPresented = false;
        IsMaskingPresented = false;
      }

      public virtual bool IsLevelContextMenuVisible {
        // The base test has no level context menu: it reads false and ignores sets.
        get => false;
        set { }
      }

      #endregion

      #region methods

      /// <summary>
      ///   Shows transducers setup.
      /// </summary>
      /// <param name="settings"> The module settings. </param>
      /// <returns> <c>true</c> if user accepts the changes, otherwise <c>false</c> is returned. </returns>
      public bool ShowSetup( ISettings settings ) {
        // Setup is handled by the module view model; the returned flag tells whether the user
        // accepted the changes.
        return m_audViewModel.ShowSetup( settings );
      }

      #endregion

      #region commands

      /// <summary>
      /// Level commands are built in the constructor with CanExecute tests from CanMoveLevel; their
      /// state is refreshed by OnLevelUpdated and the channel bound events.
      /// </summary>
      public ManualCommand LevelUpCommand { get; }

      public ManualCommand LevelDownCommand { get; }

      public ManualCommand TestLevelUpCommand { get; }

      public ManualCommand TestLevelDownCommand { get; }

      public ICommand DeleteCurrentPointCommand { get; }

      /// <summary>
      /// Its CanExecute is refreshed whenever the signal level, the presentation or the curve
      /// points change.
      /// </summary>
      public GenericManualCommand<Point> DeletePointCommand { get; set; }

      public GenericManualCommand<IBaseAudiometryCurveData> DeleteCurveCommand { get; }

      public GenericManualCommand<object> CopyToOppositeEarCommand { get; }

      public ICommand SwitchEarsideCommand { get; }

      public ManualCommand ToggleIsMaskingCommand { get; }

      public ICommand ToggleSessionCommand { get; }

      public ManualCommand Level2UpCommand { get; }

      public ManualCommand Level2DownCommand { get; }

      public ManualCommand ToggleLockLevelCommand { get; }

      public ICommand LevelContextMenuCommand { get; protected set; }
      public ICommand EditLegendItemDataCommand { get; protected set; }

      /// <summary>
      /// The base test has no frequency stepping; frequency tests supply these commands.
      /// </summary>
      public virtual ManualCommand FrequencyUpCommand => null;

      public virtual ManualCommand FrequencyDownCommand => null;
      #endregion
    }
  }
