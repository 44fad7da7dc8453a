using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Simulators;
using Common.Config.TestSettings.Simulators.Mha;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.Playlists;
using Common.SettingsUi;
using Common.SuiteTools;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.HlsMhaModule.Views.Mha;

namespace Modules.HlsMhaModule.ViewModels.Mha
{
    /// <summary>
    /// TestViewModel for the MHA Simulation.
    /// Implements <see cref="BaseTestViewModel" />
    /// </summary>
    /// <seealso cref="BaseTestViewModel" />
    internal class MhaTestViewModel : BaseTestViewModel
    {
        /// <summary> The default fitting prescription type </summary>
        private const FittingPrescriptionType DefaultFittingPrescriptionType = FittingPrescriptionType.Dsl;

        /// <summary> Name of the default playlist </summary>
        private const string DefaultPlaylistName = "Sound Sensations";

        /// <summary> The selectable fitting prescription types </summary>
        private readonly List<FittingPrescriptionType> m_fittingPrescripTypes = new List<FittingPrescriptionType>(7)
        {
            FittingPrescriptionType.CustomStatic,
            FittingPrescriptionType.NalNl1,
            FittingPrescriptionType.NalNl2,
            DefaultFittingPrescriptionType
        };

        /// <summary> The frequencies </summary>
        private readonly int[] m_frequencies = AudConstants.Frequencies;

        /// <summary> The MHA curve view models </summary>
        private readonly MhaGainCurveViewModel[] m_mhaCurveVms = new MhaGainCurveViewModel[2];

        /// <summary> The HLS MHA view model </summary>
        private readonly HlsMhaViewModel m_hlsMhaViewModel;

        /// <summary> The audiometry data set </summary>
        private AudiometryDataSet m_audDataSet;

        /// <summary> The audiometry settings </summary>
        private readonly AudSettings m_audSettings;

        /// <summary> The level in percent </summary>
        private int m_level = 70;

        /// <summary> The is binaural </summary>
        private bool m_isBinaural = true;

        /// <summary> The is simulating </summary>
        private bool m_isSimulating;

        /// <summary> The is testing </summary>
        private bool m_isTesting;

        /// <summary> The general settings </summary>
        private readonly GeneralSettings m_generalSettings;

        /// <summary> The MHA graph view model </summary>
        private readonly MhaGraphViewModel m_mhaGraphViewModel;

        /// <summary> The mha settings </summary>
        private readonly MhaSettings m_mhaSettings;

        /// <summary> eq calculator </summary>
        private MhaEqualizationCalculator[] m_eqCalculator;

        /// <summary> The playback control </summary>
        private IPlaybackControl m_playbackControl;

        /// <summary> The selecte fitting prescription type </summary>
        private FittingPrescriptionType m_selecteFittingPrescriptionType = DefaultFittingPrescriptionType;

        /// <summary> The signal type </summary>
        private SignalType m_signalType = SignalType.Wave;

        /// <summary> The target calculator </summary>
        private ITargetCalculator m_targetCalculator;

        /// <inheritdoc />
        /// <summary> Initializes a new instance of the <see cref="T:System.Object" /> class. </summary>
        public MhaTestViewModel( Common.Interfaces.ModuleInterface.IModuleController moduleController, HlsMhaViewModel hlsMhaViewModel )
            : base( moduleController, Common.Interfaces.Enums.TestId.Mha, null, null )
        {
            m_hlsMhaViewModel = hlsMhaViewModel;
            m_generalSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();
            m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
            m_mhaSettings = m_moduleController.SettingsManager.GetSetting<SimSettings>().MhaSettings;

            SwitchEarsideCommand = new ManualCommand( SwitchEarside );
            LevelDownCommand = new ManualCommand( () => Level -= 5, () => m_level > 0 );
            LevelUpCommand = new ManualCommand( () => Level += 5, () => m_level < 100 );
            ToggleDualPlotCommand = new Command( () => UseDualPlot = !UseDualPlot );

            m_mhaGraphViewModel = new MhaGraphViewModel( StorePoint, DeletePoint );
        }

        /// <summary> Gets the audiometry settings. </summary>
        /// <value> The audiometry settings. </value>
        public AudSettings AudSettings => m_audSettings;

        /// <summary> Gets the audiometry view settings. </summary>
        /// <value> The audiometry view settings. </value>
        public Common.Config.TestSettings.Aud.ToneAudiometry.AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

        /// <summary> Gets the audiometry general settings. </summary>
        public Common.Config.TestSettings.Aud.ToneAudiometry.AudiometryGeneralSettings AudiometryGeneralSettings => m_audSettings.AudiometryGeneralSettings;

        /// <summary> Returns general settings </summary>
        /// <value> The general settings </value>
        public GeneralSettings GeneralSettings => m_generalSettings;

        /// <summary> Gets the HLS MHA view model. </summary>
        /// <value> The HLS MHA view model. </value>
        public HlsMhaViewModel HlsMhaViewModel => m_hlsMhaViewModel;

        /// <summary> Gets the playlist manager. </summary>
        /// <value> The playlist manager. </value>
        private PlaylistManager PlaylistManager => HlsMhaViewModel.PlaylistManager;

        /// <summary> Gets the file player view model. </summary>
        /// <value> The file player view model. </value>
        private MediaPlayerViewModel FilePlayerViewModel => HlsMhaViewModel.FilePlayerViewModel;

        /// <summary> Gets the CD player view model. </summary>
        /// <value> The CD player view model. </value>
        private MediaPlayerViewModel CdPlayerViewModel => HlsMhaViewModel.CdPlayerViewModel;

        /// <summary> Gets or sets the audiometry data set. </summary>
        /// <value> The audiometry data set. </value>
        public AudiometryDataSet AudiometryDataSet
        {
            get => m_audDataSet;
            set
            {
                if( SetProperty( value, ref m_audDataSet, nameof( AudiometryDataSet ) ) )
                {
                    if( m_targetCalculator != null )
                    {
                        m_targetCalculator.DataSet = m_audDataSet;
                    }
                }
            }
        }

        /// <summary> Override this method in order to set the m_currentEarside-property. </summary>
        protected override void OnEarsideChanged()
        {
            MhaGraphViewModel.CurrentEarside = Earside;

            if( m_playbackControl != null )
            {
                m_playbackControl.EnableOutput = IsBinaural ? Earside.Both : Earside;
            }
        }

        /// <summary> Switches the earside. </summary>
        private void SwitchEarside()
        {
            Earside = Earside.Opposite();
            MhaGraphViewModel.CurrentEarside = Earside;
        }

        /// <summary> Called when [current sessions collection changed]. </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="args">   The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data. </param>
        private void OnCurrentSessionsCollectionChanged( object sender, NotifyCollectionChangedEventArgs args )
        {
            switch( args.Action )
            {
                case NotifyCollectionChangedAction.Replace:
                    // Detect reselection of existing session
                    if( args.NewItems[ 0 ] is ISession newSession && newSession.ModuleId == Common.Interfaces.Enums.ModuleId.Aud )
                    {
                        UpdateDataSet( newSession );
                    }

                    break;

                case NotifyCollectionChangedAction.Add:
                    // Detect adding of a new session
                    if( args.NewItems[ 0 ] is ISession newSession2 && newSession2.ModuleId == Common.Interfaces.Enums.ModuleId.Aud )
                    {
                        UpdateDataSet( newSession2 );
                    }

                    break;
            }
        }

        /// <summary> Updates the data set. </summary>
        public override void UpdateDataSet( ISession session = null )
        {
            if( session == null )
            {
                session = m_moduleController.Sessions.FirstOrDefault( m => m.ModuleId == Common.Interfaces.Enums.ModuleId.Aud );
            }

            if( session == null )
            {
                return;
            }

            // If the session has no air-conduction test, this yields null, and the calculator then
            // receives a null data set.
            var dataSet = (AudiometryDataSet)session.FirstOrDefault( n => n.TestId == Common.Interfaces.Enums.TestId.Audiometry );
            AudiometryDataSet = dataSet;
        }

        /// <summary> Clears the data. </summary>
        public override void ClearData()
        {
            SelecteFittingPrescriptionType = DefaultFittingPrescriptionType;
        }

        /// <summary> Round level to be a multiple of 5 </summary>
        /// <param name="dValue"> The value to round </param>
        /// <returns> The rounded value </returns>
        internal int RoundLevel( double dValue )
        {
            // Rounds to the nearest whole number, then to the nearest multiple of 5. Example: 12.4
            // gives 12 and then 10; 13 gives 15. For negative values the C# remainder is negative,
            // so -3 % 5 is -3, which is below 2.5, and -3 becomes 0.
            var iLevel = (int)Calc.Round( dValue );
            if( iLevel % 5 < 2.5 )
            {
                iLevel = iLevel - ( iLevel % 5 );
            }
            else
            {
                iLevel = iLevel - ( iLevel % 5 ) + 5;
            }

            return iLevel;
        }

        /// <summary> Round value to nearest value in frequency table </summary>
        /// <param name="dValue"> The value to round </param>
        /// <returns> The rounded value </returns>
        internal int RoundFrequency( double dValue )
        {
            // Clamps to 125..8000 Hz, then picks the table frequency nearest on a log scale,
            // matching the octave spacing of the audiogram axis. Example: 700 Hz is closer in log
            // distance to 750 than to 500. If the table is empty, 0 is returned.
            var iFreq = (int)Math.Round( dValue );

            if( iFreq < 125 )
            {
                iFreq = 125;
            }

            if( iFreq > 8000 )
            {
                iFreq = 8000;
            }

            var iValue = 0;
            var dDist = double.MaxValue;
            var dLogFreq = Math.Log( iFreq );

            foreach( var iActValue in m_frequencies )
            {
                // The strict less-than means that on an exact tie the earlier table entry wins.
                var dActDist = Math.Abs( dLogFreq - Math.Log( iActValue ) );
                if( dActDist < dDist )
                {
                    dDist = dActDist;
                    iValue = iActValue;
                }
            }

            return iValue;
        }

        /// <summary> Stores a point. </summary>
        /// <param name="point">   The point. </param>
        /// <param name="earside"> The earside. </param>
        public void StorePoint( Point point, Earside earside )
        {
            // Points can only be edited while a single ear is selected.
            if( Earside == Earside.Both )
            {
                return;
            }

            // A click on the other ear's plot switches the ear first. With
            // ConsumePlotSelectionMouseClick set, that click only selects the ear and stores no
            // point.
            if( earside != Earside )
            {
                Earside = earside;

                if( SuiteProps.GetSetting<Common.Config.Suite.SuiteSettings>().AdvancedSettings.ConsumePlotSelectionMouseClick )
                {
                    return;
                }
            }

            var iFreq = RoundFrequency( point.X );
            var iLevel = RoundLevel( point.Y );

            // Points whose rounded gain falls outside the graph's Y range are dropped rather than
            // clamped, so a click above or below the plot stores nothing.
            if( iLevel < m_mhaGraphViewModel.MinY || iLevel > m_mhaGraphViewModel.MaxY )
            {
                return;
            }

            // Editing a prescription curve takes over the currently shown left and right curves as
            // the user-defined ones, so the new point is added to the prescription shape instead
            // of to an empty curve. Switching to UserDefined then clears the target calculator and
            // shows these curves.
            if( m_selecteFittingPrescriptionType != FittingPrescriptionType.CustomStatic )
            {
                m_mhaCurveVms[ 0 ] = m_mhaGraphViewModel.LeftGainCurveViewModel;
                m_mhaCurveVms[ 1 ] = m_mhaGraphViewModel.RightGainCurveViewModel;
                SelecteFittingPrescriptionType = FittingPrescriptionType.CustomStatic;
            }

            // Earside is never Both at this point because of the check at the top, so the index
            // always comes from a single ear, 0 or 1.
            var gainViewModel = m_mhaCurveVms[ ( earside == Earside.Both ? Earside : earside ).Index() ];
            if( gainViewModel != null )
            {
                var p = gainViewModel.Points.FirstOrDefault( n => n.Frequency == iFreq );
                if( p == null )
                {
                    p = new MhaGainPoint( iFreq, iLevel );
                    // Points stay sorted by ascending frequency: the new point is inserted before
                    // the first point with a higher frequency, or appended if none exists. Drawing
                    // and equalization may depend on this order.
                    var firstPointInFrequency = gainViewModel?.Points.FirstOrDefault( n => n.Frequency > iFreq );

                    if( firstPointInFrequency == null )
                    {
                        gainViewModel.Points.Add( p );
                    }
                    else
                    {
                        gainViewModel.Points.Insert( gainViewModel.Points.IndexOf( firstPointInFrequency ), p );
                    }
                }
                else
                {
                    // Only one point per frequency is kept; a second click at an existing
                    // frequency overwrites its gain.
                    p.Gain = iLevel;
                }
            }
        }

        /// <summary> Deletes a point </summary>
        /// <param name="point">   The point </param>
        /// <param name="earside"> The earside </param>
        public void DeletePoint( Point point, Earside earside )
        {
            var iFreq = RoundFrequency( point.X );
            var iLevel = RoundLevel( point.Y );
            // Before Activate has run, both slots are null, and the click is ignored.
            var g = m_mhaCurveVms[ earside.Index() ];
            if( g != null )
            {
                // A point is removed only when both its frequency and its rounded gain match the
                // click, so a click at the right frequency but a different gain does nothing.
                var p = g.Points.FirstOrDefault( n => n.Frequency == iFreq && n.Gain == iLevel );
                if( p != null )
                {
                    g.Points.Remove( p );
                }
            }
        }

        #region Properties

        /// <summary> Gets or sets a value indicating whether this instance is simulating. </summary>
        public bool IsSimulating
        {
            get => m_isSimulating;
            set
            {
                if( value == m_isSimulating )
                {
                    return;
                }

                m_isSimulating = value;

                // Both ear equalizers are switched inside one suspended update, so the device
                // receives a single combined change instead of one per ear. The equalizers must
                // already exist here, which means Activate has to have run.
                using( new SuspendUpdate( m_playbackControl ) )
                {
                    m_eqCalculator[ 0 ].IsSimulating = m_isSimulating;
                    m_eqCalculator[ 1 ].IsSimulating = m_isSimulating;
                }

                OnPropertyChanged( nameof( IsSimulating ) );
            }
        }

        /// <summary> Gets or sets a value indicating whether this instance is binaural. </summary>
        public bool IsBinaural
        {
            get => m_isBinaural;
            set
            {
                if( SetProperty( value, ref m_isBinaural, nameof( IsBinaural ) ) )
                {
                    if( m_playbackControl != null )
                    {
                        m_playbackControl.EnableOutput = IsBinaural ? Earside.Both : Earside;
                    }
                }
            }
        }

        /// <summary> Gets or sets the signal. </summary>
        public SignalType Signal
        {
            get => m_signalType;
            set
            {
                if( SetProperty( value, ref m_signalType, nameof( Signal ) ) )
                {
                    if( m_playbackControl != null )
                    {
                        m_playbackControl.SignalType = m_signalType;
                    }
                }
            }
        }

        /// <summary> Gets or sets a value indicating whether this instance is testing. </summary>
        public bool IsTesting
        {
            get => m_isTesting;
            set => SetProperty( value, ref m_isTesting, nameof( IsTesting ) );
        }

        /// <summary>
        /// Calculates the maximum sound level reference (@ 1kHz) for the activated playback mode
        /// </summary>
        private double CalcLevel( int percent )
        {
            // Maps 0..100 percent onto a reference level at 1 kHz. The ceiling is the device
            // maximum minus 5, but never below 120. Example: with a maximum of 130 and 70 percent,
            // 125 * 0.7 gives 87.5.
            return ( Math.Max( m_playbackControl.MaxLevel - 5, 120.0 ) ) * percent / 100.0;
        }

        /// <summary> Gets or sets the level. </summary>
        public int Level
        {
            get => m_level;
            set
            {
                if( value == m_level )
                {
                    return;
                }

                // Values outside 0..100 are clamped before storing. The up and down commands are
                // then refreshed so their enabled state follows the new limits.
                if( value < 0 )
                {
                    value = 0;
                }

                if( value > 100 )
                {
                    value = 100;
                }

                m_level = value;

                if( m_playbackControl != null )
                {
                    // Before Activate has obtained the device, only the stored percentage changes.
                    // Activate applies it later.
                    m_playbackControl.Level = CalcLevel( m_level );
                }

                OnPropertyChanged( nameof( Level ) );
                LevelDownCommand.Update();
                LevelUpCommand.Update();
            }
        }

        /// <summary> Gets the MHA graph view model. </summary>
        public MhaGraphViewModel MhaGraphViewModel => m_mhaGraphViewModel;

        /// <summary> Updates the target calculator. </summary>
        private void UpdateTargetCalculator()
        {
            // The old calculator is unsubscribed first, so a replaced calculator can no longer
            // trigger curve updates.
            if( m_targetCalculator != null )
            {
                m_targetCalculator.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
            }

            if( m_selecteFittingPrescriptionType == FittingPrescriptionType.CustomStatic )
            {
                m_targetCalculator = null;
            }
            else
            {
                m_targetCalculator = TargetCalculatorManager.CreateTargetCalculator( m_selecteFittingPrescriptionType );
                // The data set is also pushed whenever AudiometryDataSet changes, so the targets
                // stay tied to the current air-conduction audiogram.
                m_targetCalculator.Settings = m_moduleController.SettingsManager.GetSetting<FittingSettings>();
                m_targetCalculator.DataSet = AudiometryDataSet;
            }

            if( m_targetCalculator != null )
            {
                m_targetCalculator.TargetsUpdated += OnTargetCalculatorTargetsUpdated;
            }

            UpdateGainCurves();
        }

        /// <summary> Called when [target calculator targets updated]. </summary>
        /// <param name="curveTypes"> The curve types. </param>
        private void OnTargetCalculatorTargetsUpdated( IList<FittingCurveType> curveTypes )
        {
            UpdateGainCurves();
        }


        /// <summary> Gets or sets the selecte fitting prescription type. </summary>
        public FittingPrescriptionType SelecteFittingPrescriptionType
        {
            get => m_selecteFittingPrescriptionType;
            set
            {
                if( value == m_selecteFittingPrescriptionType )
                {
                    return;
                }

                // The field is set before UpdateTargetCalculator because that method reads it to
                // decide which calculator to build.
                m_selecteFittingPrescriptionType = value;
                UpdateTargetCalculator();
                OnPropertyChanged( nameof( SelecteFittingPrescriptionType ) );
            }
        }

        /// <summary> Updates the gain curves. </summary>
        private void UpdateGainCurves()
        {
            // Without a calculator (UserDefined), the persistent per-ear user curves are shown.
            // With a prescription, fresh curves are built from the calculated targets, and the
            // user curves are left untouched.
            if( m_targetCalculator == null )
            {
                m_mhaGraphViewModel.LeftGainCurveViewModel = m_mhaCurveVms[ 0 ];
                m_mhaGraphViewModel.RightGainCurveViewModel = m_mhaCurveVms[ 1 ];
            }
            else
            {
                // The insertion gain; DSL, which has none, gives its DSL v5 target.
                var curveType = m_targetCalculator.SupportedCurveTypes.Contains( FittingCurveType.REIG ) ? FittingCurveType.REIG : FittingCurveType.DSLv5;
                m_mhaGraphViewModel.LeftGainCurveViewModel = new MhaGainCurveViewModel( Earside.Left, m_targetCalculator.CalculateTarget( Earside.Left, curveType )?.Target );
                m_mhaGraphViewModel.RightGainCurveViewModel = new MhaGainCurveViewModel( Earside.Right, m_targetCalculator.CalculateTarget( Earside.Right, curveType )?.Target );
            }

            // Equalizers must exist before this point, so UpdateGainCurves requires Activate to
            // have created them; without a playback device there are none.
            if( m_playbackControl == null )
            {
                return;
            }

            m_eqCalculator[ 0 ].GainCurveViewModel = m_mhaGraphViewModel.LeftGainCurveViewModel;
            m_eqCalculator[ 1 ].GainCurveViewModel = m_mhaGraphViewModel.RightGainCurveViewModel;
        }

        /// <summary> Gets the fitting prescrip types. </summary>
        public List<FittingPrescriptionType> FittingPrescripTypes => m_fittingPrescripTypes;

        #endregion

        #region Module IO

        /// <summary> Activates this instance. </summary>
        /// <param name="loadDefaults"> If true, loads defaults. </param>
        public override void Activate( bool loadDefaults = true )
        {
            if( IsActive )
            {
                return;
            }

            base.Activate( loadDefaults );

            // The simulator starts with a single ear selected, since point editing is blocked
            // while both ears are selected.
            EarsideController.MakeSingleEarside();

            MhaGraphViewModel.CurrentEarside = Earside;

            // retrieve playback device
            if( m_playbackControl == null )
            {
                m_playbackControl = HlsMhaViewModel.Hardware?.Device.GetInterface<IPlaybackControl>();
            }

            // create equalizers
            if( m_eqCalculator == null )
            {
                m_eqCalculator = new MhaEqualizationCalculator[ 2 ];
            }

            // Device settings are applied inside one suspended update so they take effect
            // together. Equalizers are created once and only refreshed on later activations.
            if( m_playbackControl != null )
            {
                using( new SuspendUpdate( m_playbackControl ) )
                {
                    m_playbackControl.OutputType = m_mhaSettings.OutputType;
                    m_playbackControl.Level = CalcLevel( m_level );
                    m_playbackControl.SignalType = m_signalType;
                    m_playbackControl.EnableOutput = IsBinaural ? Earside.Both : Earside;

                    for( var iEar = 0; iEar < 2; iEar++ )
                    {
                        if( m_eqCalculator[ iEar ] == null )
                        {
                            m_eqCalculator[ iEar ] = new MhaEqualizationCalculator( m_playbackControl, iEar.ToEarside(), m_mhaSettings );
                        }
                        else
                        {
                            m_eqCalculator[ iEar ].Update();
                        }
                    }
                }
            }

            if( FilePlayerViewModel != null )
            {
                // One time actions, not per module activation
                if( FilePlayerViewModel.Playlist == null )
                {
                    // Prefer a playlist whose name contains the default name. Otherwise fall back
                    // to the first playlist type usable with this simulator.
                    FilePlayerViewModel.Playlist = m_hlsMhaViewModel.PlaylistManager.Playlists.FirstOrDefault( n => n.Name.Contains( DefaultPlaylistName ) );
                }

                if( FilePlayerViewModel.Playlist == null )
                {
                    FilePlayerViewModel.Playlist = m_hlsMhaViewModel.PlaylistManager.Playlists.FirstOrDefault( n => n.PlaylistType.CanUseWithMhaHls() );
                }

                FilePlayerViewModel.Activate();
                FilePlayerViewModel.PropertyChanged += OnPlayerPropertyChanged;
            }

            if( CdPlayerViewModel != null )
            {
                CdPlayerViewModel.Activate();
                CdPlayerViewModel.PropertyChanged += OnPlayerPropertyChanged;
            }

            // One time actions, not per module activation
            if( m_mhaCurveVms[ 0 ] == null )
            {
                m_mhaCurveVms[ 0 ] = new MhaGainCurveViewModel( Earside.Left );
            }

            if( m_mhaCurveVms[ 1 ] == null )
            {
                m_mhaCurveVms[ 1 ] = new MhaGainCurveViewModel( Earside.Right );
            }

            // These subscriptions are added on every activation and matched by the unsubscriptions
            // in Deactivate. The view-settings handler is not removed there.
            m_moduleController.Sessions.CollectionChanged += OnCurrentSessionsCollectionChanged;
            m_mhaSettings.PropertyChanged += OnMhaSettingsPropertyChanged;
            AudiometryViewSettings.PropertyChanged += OnAudiometryViewSettingsPropertyChanged;

            // The data set must be loaded before the calculator is built so the new calculator
            // starts with the current audiogram. UpdateTargetCalculator also wires the gain curves
            // into the equalizers.
            UpdateDataSet();
            UpdateTargetCalculator();
        }

        /// <summary> Deactivates the specified reset test. </summary>
        /// <param name="resetTest"> if set to <c>true</c> [reset test]. </param>
        public override void Deactivate( bool resetTest )
        {
            if( !IsActive )
                return;
            // Simulation is switched off while the equalizers and device still exist, before the
            // base deactivation and before playback stops.
            IsSimulating = false;
            base.Deactivate( resetTest );
            m_mhaSettings.PropertyChanged -= OnMhaSettingsPropertyChanged;
            m_moduleController.Sessions.CollectionChanged -= OnCurrentSessionsCollectionChanged;
            // disable playback
            if( m_playbackControl != null )
            {
                m_playbackControl.IsPlaying = false;
            }

            if( FilePlayerViewModel != null )
            {
                FilePlayerViewModel.PropertyChanged -= OnPlayerPropertyChanged;
                FilePlayerViewModel.Deactivate();
            }

            if( CdPlayerViewModel != null )
            {
                CdPlayerViewModel.Deactivate();
                CdPlayerViewModel.PropertyChanged -= OnPlayerPropertyChanged;
            }
        }

        /// <summary> Gets a value indicating whether [use dual plot]. </summary>
        /// <value> <c>true</c> if [use dual plot]; otherwise, <c>false</c>. </value>
        public bool UseDualPlot
        {
            get => AudiometryViewSettings.UseDualPlot;
            set => SetProperty( value, UseDualPlot, () => { AudiometryViewSettings.UseDualPlot = value; } );
        }

        /// <summary> Called when [player property changed]. </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e">      The <see cref="PropertyChangedEventArgs" /> instance containing the event data. </param>
        private void OnPlayerPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if( e.PropertyName == nameof( MediaPlayerViewModel.IsPlaying ) )
            {
                if( sender is MediaPlayerViewModel playerViewModel && m_playbackControl != null )
                {
                    // The device playback state mirrors whichever player raised the change, file
                    // or CD.
                    m_playbackControl.IsPlaying = playerViewModel.IsPlaying;
                }
            }
        }

        /// <summary> Called when [MHA settings property changed]. </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e">      The <see cref="PropertyChangedEventArgs" /> instance containing the event data. </param>
        private void OnMhaSettingsPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if( e.PropertyName == nameof( MhaSettings.OutputType ) && m_playbackControl != null )
            {
                // Playback is stopped before the output type changes, so audio does not continue
                // on the new output.
                m_playbackControl.IsPlaying = false;
                m_playbackControl.OutputType = m_mhaSettings.OutputType;
            }
        }

        /// <summary> Called when [audiometry view settings property changed]. </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="args">   The <see cref="PropertyChangedEventArgs" /> instance containing the event data. </param>
        private void OnAudiometryViewSettingsPropertyChanged( object sender, PropertyChangedEventArgs args )
        {
            if( args.PropertyName == nameof( Common.Config.TestSettings.Aud.ToneAudiometry.AudiometryViewSettings.UseDualPlot ) )
            {
                OnPropertyChanged( nameof( UseDualPlot ) );
            }
        }

        #endregion

        /// <summary> Gets the switch earside command. </summary>
        /// <value> The switch earside command. </value>
        public ICommand SwitchEarsideCommand { get; }

        /// <summary> Gets the level up command. </summary>
        /// <value> The LevelUpCommand. </value>
        public ManualCommand LevelUpCommand { get; }

        /// <summary> Gets the level down command. </summary>
        /// <value> The LevelDownCommand. </value>
        public ManualCommand LevelDownCommand { get; }

        /// <summary> Gets the toggle dual plot command. </summary>
        /// <value> The toggle dual plot command. </value>
        public ICommand ToggleDualPlotCommand { get; }

        /// <inheritdoc />
        /// <summary> Gets the view. </summary>
        /// <returns> A FrameworkElement. </returns>
        protected override FrameworkElement GenerateView()
        {
            return new MhaTestView( this );
        }

        #region Settings

        /// <inheritdoc />
        /// <summary> Gets the setup. </summary>
        /// <returns> A Setup. </returns>
        protected override ISetup GenerateSetup()
        {
            return new BaseSetupViewModel( m_mhaSettings, Common.Interfaces.Enums.TestId.Mha );
        }

        #endregion
    }
}
