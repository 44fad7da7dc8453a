/*
 * Drives the HLS test screen. It keeps one editable audiometry curve per ear, shows the curves on
 * audiogram graphs with per-ear legends, and feeds the curve of the selected earside to two
 * equalization calculators that steer an external playback device. Activate must run first: it
 * fetches the device's IPlaybackControl, sets output type, level and signal, creates the
 * calculators, picks a playlist for the file player and loads the curves. The curves are cloned
 * from the Aud session's audiometry audiogram when one exists, or created empty as aided curves.
 * Graph clicks go through StorePoint and DeletePoint, which snap coordinates to the frequency list
 * and 5 dB steps, while Level, Signal, IsSimulating and settings changes are pushed straight to
 * the device.
 */
namespace Modules.HlsMhaModule.ViewModels.Hls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Common.Config.TestSettings;
    using Common.Config.TestSettings.Aud;
    using Common.Config.TestSettings.Aud.ToneAudiometry;
    using Common.Config.TestSettings.Simulators;
    using Common.Config.TestSettings.Simulators.Hls;
    using Common.Data.Aud.Audiometry;
    using Common.Data.Helpers;
    using Common.Data.Tinnitus;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Data;
    using Common.Interfaces.Enums;
    using Common.Interfaces.ModuleInterface;
    using Common.Interfaces.Playlists;
    using Common.Interfaces.Setup;
    using Common.SelviTixUiElements.Module.ViewModels.Aud;
    using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry;
    using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
    using Common.Playlists;
    using Common.SettingsUi;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Collections.Interfaces;
    using Seldavex.MvvmTools.Commands;
    using Seldavex.MvvmTools.Helpers.Implementations;
    using Modules.BaseModule.ViewModels;
    using Modules.BaseModule.ViewModels.Aud;
    using Modules.BaseModule.ViewModels.Common;
    using Modules.HlsMhaModule.Views.Hls;

    ///<summary>
    /// Represents the view-model for the HLS test.
    ///</summary>
    internal class HlsTestViewModel : BaseTestViewModel, IAudiometryDataViewModel, INotifyPropertyChanged, IAudiometryStoreViewModel
    {
        #region Private Constants

        /// <summary>
        /// Matched with Contains in Activate, so the first playlist whose name includes this text
        /// becomes the file player's default.
        /// </summary>
        private const string DefaultPlaylistName = "Sound Sensations";

        #endregion Private Constants

        #region Props
        private readonly HlsMhaViewModel m_hlsMhaViewModel;

        /// <summary>
        /// Wraps the curve list exposed as DataSet and yields one AudiogramCurveViewModel per
        /// curve; both per-ear legend collections filter this same collection.
        /// </summary>
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;

        private readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels = new ObservableCollection<AudiogramCurveViewModel>();

        /// <summary>
        /// One legend collection per ear, each filtered to curves whose Earside equals that ear.
        /// </summary>
        private readonly ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[] m_audiogramLegends = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[2];

        private readonly int[] m_frequencies = AudConstants.Frequencies;
        /// <summary>
        /// Slots 0 and 1 are filled by the constructor; the slot for Earside.Both is created by
        /// BothAudiogram on first access.
        /// </summary>
        private readonly AudiogramGraphViewModel[] m_audiogramViewModel = new AudiogramGraphViewModel[3];
        /// <summary>
        /// Current curve per ear, indexed by Earside.Index(). The same objects sit in DataSet and
        /// are handed to the equalization calculators, and they outlive Deactivate, so a later
        /// Activate reuses them instead of reloading.
        /// </summary>
        private readonly AudiometryCurveData[] m_hlsCurves = new AudiometryCurveData[2];
        private bool m_isSimulating;
        private SignalType m_signalType = SignalType.HugginsPitch;
        private Earside m_signalEarside;
        /// <summary>
        /// Output level as a percentage from 0 to 100, converted to a device level by CalcLevel.
        /// </summary>
        private int m_level = 70;
        private readonly AudSettings m_audSettings;
        private readonly GeneralSettings m_generalSettings;
        private readonly HlsSettings m_hlsSettings;

        /// <summary>
        /// A handle to the device interface for external playback control.
        /// </summary>
        private IPlaybackControl m_playbackControl;

        #endregion Props

        /// <summary>
        /// Allocated in Activate and filled there only when a playback control is found.
        /// </summary>
        private HlsEqualizationCalculator[] m_eqCalculator;

        /// <summary>
        /// Initializes a new instance of the <see cref="HlsTestViewModel"/> class.
        /// </summary>
        public HlsTestViewModel(IModuleController moduleController, HlsMhaViewModel hlsMhaViewModel)
            : base(moduleController, TestId.Hls)
        {
            m_hlsMhaViewModel = hlsMhaViewModel;
            m_generalSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();

            m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
            m_hlsSettings = moduleController.SettingsManager.GetSetting<SimSettings>().HlsSettings;

            // Lets changes to the shared dual-plot setting, made from any screen, surface as
            // UseDualPlot changes on this view-model.
            AudiometryViewSettings.PropertyChanged += this.OnAudiometryViewSettingsPropertyChanged;
            
            // Every curve added to DataSet gets a view-model with hiding and comment editing
            // turned off.
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(
            new ObservableCollection<AudiometryCurveData>(), 
                (curve) => new AudiogramCurveViewModel(curve, AudSettings) { CanHide = false, CanEditComment = false });

            // Builds the graph and legend for each single ear; the legend's delete and copy
            // buttons act on the ear captured in this iteration.
            for (int i = 0; i < 2; i++)
            {
                var ear = i.ToEarside();

                m_audiogramViewModel[i] = new AudiogramGraphViewModel(ear, this, null, this, false);

                m_audiogramLegends[i] = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>(
                                                  new FilteredObservableCollection<AudiogramCurveViewModel>(m_audiogramCurveViewModels, curve => curve.AudiometryCurveData.Earside == ear),
                                                  curve => new AudiogramLegendViewModel(
                                                      curve,
                                                      new LegendCommands(
                                                       new ManualCommand(() => this.DeleteCurveCommand(ear)),
                                                       new ManualCommand(() => this.CopyToOpposite(ear)), null, null)));
            }

            SwitchEarsideCommand = new ManualCommand(this.ToggleEarside);
            ResetCommand = new ManualCommand(this.Reset);
            // Level moves in 5 percent steps, and each command is enabled only while the level can
            // still move that way. From 98, LevelUp gives 103, which the Level setter clamps to
            // 100, and then LevelUp is disabled.
            LevelDownCommand = new ManualCommand(() => Level -= 5, () => m_level > 0);
            LevelUpCommand = new ManualCommand(() => Level += 5, () => m_level < 100);
            ToggleDualPlotCommand = new Command(() => UseDualPlot = !UseDualPlot);
        }

        private void ToggleEarside()
        {
            EarsideController.Toggle(active: false);
        }

        /// <summary>
        /// The raw curve list behind the graphs: adding or removing a curve here adds or removes
        /// its curve view-model and, through the filters, its legend entry.
        /// </summary>
        internal IObservableCollection<AudiometryCurveData> DataSet 
        {
            get {return m_audiogramCurveViewModels.BaseCollection;}
        }

        public AudiogramGraphViewModel LeftAudiogram
        {
            // Returns the graph the constructor stored, creating one only if that slot is still
            // empty.
            get {return m_audiogramViewModel[Earside.Left.Index()] ?? (m_audiogramViewModel[Earside.Left.Index()] = new AudiogramGraphViewModel(Earside.Left, this, null, this, false));}
        }

        public AudiogramGraphViewModel RightAudiogram
        {
            get {return m_audiogramViewModel[Earside.Right.Index()] ?? (m_audiogramViewModel[Earside.Right.Index()] = new AudiogramGraphViewModel(Earside.Right, this, null, this, false));}
        }

        public AudiogramGraphViewModel BothAudiogram
        {
            // The both-ears graph is not built in the constructor; it is created on first read and
            // then cached.
            get {return m_audiogramViewModel[(int)Earside.Both] ?? (m_audiogramViewModel[(int)Earside.Both] = new AudiogramGraphViewModel(Earside.Both, this, null, this, false));}
        }

        private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsPlaying":
                    // Mirrors the play state of the file or CD player onto the device. Senders of
                    // other types are ignored, and nothing happens while no device is attached.
                    if (sender is MediaPlayerViewModel mediaPlayerViewModel && m_playbackControl != null)
                        m_playbackControl.IsPlaying = mediaPlayerViewModel.IsPlaying;
                    break;
            }
        }

        private void OnHlsSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "OutputType":
                    // Playback is stopped before the new output type is applied. Without a device
                    // the change is not applied here; Activate reads OutputType from the settings
                    // when it sets up the device.
                    if (m_playbackControl != null)
                    {
                        m_playbackControl.IsPlaying = false;
                        m_playbackControl.OutputType = m_hlsSettings.OutputType;
                    }

                    break;
            }
        }

        /// <summary>
        /// Hands the curve of the current earside to the equalization calculators.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            // Without a device there are no calculators to update. Both calculators receive the
            // curve of the currently selected earside inside one SuspendUpdate scope, and
            // CopyToOpposite calls this again because it replaces a curve object.
            if (m_playbackControl != null)
            {
                using (new SuspendUpdate(m_playbackControl))
                {
                    for (int i = 0; i < 2; ++i)
                    {
                        m_eqCalculator[i].AudiometryCurveData = m_hlsCurves[Earside.Index()];
                    }
                }
            }
        }

        #region IAudiometryTestViewModel Members

        /// <summary>
        /// Clears the current test data and reverts to last saved test data.
        /// </summary>
        public override void ClearData()
        {
            this.Reset();
        }

        /// <summary>
        /// Resets the current test data to the last saved test data.
        /// </summary>
        public void Reset()
        {
            // A missing Aud session or Aud test leaves dataSet null, and then both curves are just
            // cleared.
            var dataSet = (AudiometryDataSet)m_moduleController.Sessions.FirstOrDefault(m => m.ModuleId == ModuleId.Aud)?.FirstOrDefault(n => n.TestId == TestId.Audiometry);
            // Works on the curve objects Activate created, emptying them in place and refilling
            // them, so DataSet, the graphs and the calculators keep holding the same objects.
            for (int i = 0; i < 2; i++)
            {
                m_hlsCurves[i].Clear();
                var audiogram = dataSet?.GetCommonAudiogram(i.ToEarside(), null);
                if (audiogram != null)
                {
                    foreach (var adp in audiogram)
                        m_hlsCurves[i].Add((AudiometryDataPoint) adp.Clone());
                }
            }
        }

        /// <summary>
        /// Stores the point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="earside">The earside.</param>
        public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            int frequency = this.RoundFrequency(point.X); // round dbl value to 125,250,500,750,1000,1500,2000,3000,4000,6000 or 8000
            int level = this.RoundLevel(point.Y); // round to multiple of 5; Range -10 - 120dB.

            // Through this method a curve holds at most one point per frequency. A click on a
            // frequency that already has a point moves that point to the new level; otherwise a
            // new point is appended, and either way it is marked Heard. A click at 42 dB sets the
            // level to 40.
            AudiometryCurveData audiometryCurve = m_hlsCurves[earside.Index()];
            var dataPoint = audiometryCurve.FirstOrDefault(n => n.Frequency == frequency);
            if (dataPoint == null)
            {
                dataPoint = new AudiometryDataPoint { Frequency = frequency, Level = level, Status = AudStatus.Heard };
                audiometryCurve.Add(dataPoint);
            }
            else
            {
                dataPoint.Level = level;
                dataPoint.Status = AudStatus.Heard;
            }
        }

        internal int RoundLevel(double dblValue)
        {
            // Rounds to the nearest integer, clamps to -10..120, then snaps to a multiple of 5
            // using the remainder. 12.6 becomes 13, whose remainder 3 gives 15; 12 has remainder 2
            // and gives 10.
            var valueInDb = (int)Math.Round(dblValue);
            if (valueInDb < -10)
                valueInDb = -10;
            if (valueInDb > 120)
                valueInDb = 120;
            // In C# the remainder keeps the dividend's sign, so for negative values it lies
            // between -4 and 0, which is always below 2.5. -8 has remainder -3 and becomes -5, and
            // -7 also becomes -5.
            if (valueInDb % 5 < 2.5)
                valueInDb -= valueInDb % 5;
            else
                valueInDb = (valueInDb - (valueInDb % 5)) + 5;
            return valueInDb;
        }

        internal int RoundFrequency(double dblValue)
        {
            // Clamps to 125..8000 Hz, then picks the entry of m_frequencies whose logarithm is
            // nearest, so closeness is measured as a ratio. If the list holds 500 and 750, an
            // input of 700 maps to 750, because 750/700 is nearer 1 than 700/500.
            var valueInHz = (int)Math.Round(dblValue);
            {
                if (valueInHz < 125)
                    valueInHz = 125;
                if (valueInHz > 8000)
                    valueInHz = 8000;
                int rounded = 0;
                double minDeviation = double.MaxValue;
                var logValueInHz = Math.Log(valueInHz);
                foreach (var freq in m_frequencies)
                {
                    var deviation = Math.Abs(logValueInHz - Math.Log(freq));
                    // The strict comparison keeps the earlier entry on a tie, and an empty
                    // frequency list would leave the result at 0.
                    if (deviation < minDeviation)
                    {
                        minDeviation = deviation;
                        rounded = freq;
                    }
                }
                return rounded;
            }
        }

        public bool CanDeletePoint(Point point, Earside earside)
        {
            int frequency = this.RoundFrequency(point.X); // round dbl value to 125,250,500,750,1000,1500,2000,3000,4000,6000 or 8000
            int level = this.RoundLevel(point.Y); // round to multiple of 5; Range -10 - 120dB.

            var dataCurve = m_hlsCurves[earside.Index()];
            if (dataCurve == null)
                return false;
            // StorePoint matches by frequency alone, but this check needs both the snapped
            // frequency and the snapped level to equal a stored point, so the click must fall in
            // that point's rounding cell.
            var dataPoint = dataCurve.FirstOrDefault(n => n.Frequency == frequency && n.Level == level);
            return dataPoint != null;
        }

        public void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            int deleteFrequncy = RoundFrequency(point.X); // round dbl value to 125,250,500,750,1000,1500,2000,3000,4000,6000 or 8000
            int deleteLevel = RoundLevel(point.Y); // round to multiple of 5; Range -10 - 120dB.

            var audiogram = m_hlsCurves[earside.Index()];
            if (audiogram != null)
            {
                // Removes only the first point matching both snapped values; a click that snaps to
                // another level leaves the curve unchanged.
                var matchingFrequency = audiogram.FirstOrDefault(n => n.Frequency == deleteFrequncy && n.Level == deleteLevel);
                if (matchingFrequency != null)
                    audiogram.Remove(matchingFrequency);
            }
        }

        internal void CopyToOpposite(Earside earside)
        {
            // The opposite ear gets a new curve object from Clone, relabelled with its own earside
            // so the legend filters place it under that ear.
            var oppositeear = earside.Opposite();
            // make a copy
            var curve = (AudiometryCurveData) m_hlsCurves[earside.Index()].Clone();
            curve.Earside = oppositeear;
            // clear old data set from ui list.
            DataSet.Remove(m_hlsCurves[oppositeear.Index()]);

            // store a copy to opposite ear.
            m_hlsCurves[oppositeear.Index()] = curve;
            // The equalization calculators are repointed to the curve of the current earside.
            DataSet.Add(curve);
            // The replaced curve may be the one the calculators hold, so the new object has to be
            // handed over again.
            OnEarsideChanged();
        }

        /// <summary>
        /// Delete Curve for specified ear.
        /// Function will try to delete both if the control key is down.
        /// </summary>
        /// <param name="earside"></param>
        internal void DeleteCurveCommand(Earside earside)
        {
            // With Ctrl down, the opposite ear is cleared directly as well.
            if (m_hlsCurves[earside.Index()] != null)
            {
                // Clears points in place; the curve objects stay in m_hlsCurves and DataSet, so
                // the graph and legend remain and new points can be stored at once.
                m_hlsCurves[earside.Index()].Clear();
                // Ctrl + Click + Curve
                if (KeyboardHelper.IsCtrlDown)
                    m_hlsCurves[earside.Opposite().Index()]?.Clear();
            }
        }
        #endregion

        #region IAudiometryTestViewModel Properties
        public GeneralSettings GeneralSettings
        {
            get { return m_generalSettings; }
        }

        public AudSettings AudSettings
        {
            get { return m_audSettings; }
        }

        public AudiometryViewSettings AudiometryViewSettings
        {
            get { return m_audSettings.AudiometryViewSettings; }
        }

        public AudiometryGeneralSettings AudiometryGeneralSettings
        {
            get { return m_audSettings.AudiometryGeneralSettings; }
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels
        {
            get { return m_audiogramCurveViewModels; }
        }

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels
        {
            get { return m_overlayAudiogramCurveViewModels; }
        }

        public ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel> LeftAudiogramLegends
        {
            get { return m_audiogramLegends[(int)Earside.Left]; }
        }

        public ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel> RightAudiogramLegends
        {
            get { return m_audiogramLegends[(int)Earside.Right]; }
        }
        /// <summary>
        /// The HLS test supplies no tinnitus points, so callers of this member get null.
        /// </summary>
        public IObservableCollection<TinnitusPoint> TinnitusPoints
        {
            get { return null; }
        }

        #endregion

        #region IAudiometryTestViewSettings

        /// <summary>
        /// Gets or sets whether the simulation is active; equalization updates are suspended while the value changes.
        /// </summary>
        public bool IsSimulating
        {
            get { return m_isSimulating; }
            set
            {
                // Repeated sets are ignored. Both calculators receive the new flag inside one
                // SuspendUpdate scope before PropertyChanged is raised.
                if (value == m_isSimulating)
                    return;
                m_isSimulating = value;
                using(new SuspendUpdate(m_playbackControl))
                {
                    m_eqCalculator[(int)Earside.Left].IsSimulating  = m_isSimulating;
                    m_eqCalculator[(int)Earside.Right].IsSimulating = m_isSimulating;
                }
                OnPropertyChanged();
            }
        }

        public SignalType Signal
        {
            get { return m_signalType; }
            set
            {
                // The device is told only when SetProperty reports an actual change.
                if (SetProperty(value, ref m_signalType))
                    m_playbackControl.SignalType = m_signalType;
            }
        }
        public HlsMhaViewModel HlsMhaViewModel => m_hlsMhaViewModel;
        private PlaylistManager PlaylistManager => HlsMhaViewModel.PlaylistManager;
        private MediaPlayerViewModel FilePlayerViewModel => HlsMhaViewModel.FilePlayerViewModel;
        private MediaPlayerViewModel CdPlayerViewModel => HlsMhaViewModel.CdPlayerViewModel;
        public Earside SignalEarside 
        {
            get { return m_signalEarside; }
            set { SetProperty(value, ref m_signalEarside); }
        }

        /// <summary>
        ///  Calculate the level, capped MHA to 120, but if not, scale to device limit
        /// </summary>
        /// <param name="percent">Value from 0,100 </param>
        private double CalcLevel(int percent)
        {
            // Takes the smaller of the device maximum minus 5 and 120, then scales it by the
            // percentage. A device maximum of 110 gives 105 * 50 / 100 = 52.5 at 50 percent, and a
            // maximum of 130 gives 120 * 50 / 100 = 60. The level never goes above that smaller
            // value.
            return Math.Min(m_playbackControl.MaxLevel - 5, 120) * percent / 100;
        }

        public int Level
        {
            get { return m_level; }
            
            set
            {
                // The equality check runs before clamping, so setting 105 while already at 100
                // still sends 100 to the device again and raises PropertyChanged.
                if (value == m_level)
                    return;
                if (value < 0)
                    value = 0;
                if (value > 100)
                    value = 100;
                m_level = value;
                // The device receives CalcLevel's scaled value, not the percentage. Both level
                // commands are then re-evaluated so their enabled state follows the new level.
                m_playbackControl.Level = CalcLevel(m_level);
                OnPropertyChanged();
                LevelDownCommand.Update();
                LevelUpCommand.Update();
            }
        }
        #endregion IAudiometryTestViewSettings

        #region BaseTestViewModel Overrides
        /// <summary>
        /// Activate this view-model
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            // Prevents repeated calls from subscribing handlers twice or adding the curves to
            // DataSet twice.
            if (IsActive)
                return;

            base.Activate(loadDefaults);
            EarsideController.MakeSingleEarside();
            // The playback control is looked up once and then kept. Without hardware it stays
            // null, every device step below is skipped, and the calculator array stays empty.
            if (m_playbackControl is null)
            {
                m_playbackControl = HlsMhaViewModel.Hardware?.Device.GetInterface<IPlaybackControl>();
            }

            if (m_eqCalculator is null)
            {
                m_eqCalculator = new HlsEqualizationCalculator[2];
            }

            if (m_playbackControl != null)
            {
                // Sets up the device in one SuspendUpdate scope: output type from the settings,
                // the current level and signal, and output enabled on both ears.
                using (new SuspendUpdate(m_playbackControl))
                {
                    m_playbackControl.OutputType = m_hlsSettings.OutputType;
                    m_playbackControl.Level = CalcLevel(m_level);
                    m_playbackControl.SignalType = m_signalType;
                    m_playbackControl.EnableOutput = Earside.Both;

                    for (int i = 0; i < 2; ++i)
                    {
                        // Calculators are created on the first activation that has a device; later
                        // activations only refresh them with Update.
                        if (m_eqCalculator[i] is null)
                        {
                            m_eqCalculator[i] =
                                new HlsEqualizationCalculator(m_playbackControl, i.ToEarside(), m_hlsSettings);
                        }
                        else
                        {
                            m_eqCalculator[i].Update();
                        }
                    }
                }
            }

            if (FilePlayerViewModel != null)
            {
                // Keeps any playlist already set. Otherwise it takes the first playlist whose name
                // contains DefaultPlaylistName, then the first of a type usable with MHA/HLS, and
                // it can still end up null.
                if (FilePlayerViewModel.Playlist == null)
                    FilePlayerViewModel.Playlist = PlaylistManager.Playlists.FirstOrDefault( n => n.Name.Contains(DefaultPlaylistName));
                if (FilePlayerViewModel.Playlist == null)
                    FilePlayerViewModel.Playlist = PlaylistManager.Playlists.FirstOrDefault(n => n.PlaylistType.CanUseWithMhaHls());

                FilePlayerViewModel.Activate();
                FilePlayerViewModel.PropertyChanged += OnPlayerPropertyChanged;

                // The CD player is activated and subscribed only when the file player exists.
                if (CdPlayerViewModel != null)
                {
                    CdPlayerViewModel.Activate();
                    CdPlayerViewModel.PropertyChanged += OnPlayerPropertyChanged;
                }
            }

            // Same lookup as Reset: the result is null when there is no Aud session or no
            // audiometry test in it.
            var dataSet = (AudiometryDataSet) m_moduleController.Sessions.FirstOrDefault(m => m.ModuleId == ModuleId.Aud)?.FirstOrDefault(n => n.TestId == TestId.Audiometry);

            for (int i = 0; i < 2; ++i)
            {
                // Curves are loaded only while the slot is still null, so later activations keep
                // the edited curves. If GetCommonAudiogram returns null, the slot stays null and
                // the empty aided curve below is used.
                if (dataSet != null && m_hlsCurves[i] == null)
                {
                    m_hlsCurves[i] = (AudiometryCurveData) dataSet.GetCommonAudiogram(i.ToEarside(), null)?.Clone();
                }

                if (m_hlsCurves[i] == null)
                {
                    m_hlsCurves[i] = new AudiometryCurveData()
                    {
                        Earside = i.ToEarside(),
                        ThresholdType = ThresholdType.Aided,
                    };
                }
                // Each activation adds both curves again, because Deactivate removed them by
                // clearing DataSet.
                DataSet.Add(m_hlsCurves[i]);
            }

            if (m_playbackControl != null)
            {
                for (int i = 0; i < 2; ++i)
                {
                    // Runs after the curves exist; as in OnEarsideChanged, both calculators get
                    // the curve of the current earside.
                    m_eqCalculator[i].AudiometryCurveData = m_hlsCurves[Earside.Index()];
                }
            }
            m_hlsSettings.PropertyChanged += OnHlsSettingsPropertyChanged;
        }

        /// <summary>
        /// Deactivate this view-model
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            if (!IsActive)
                return;

            // Turning simulation off first also pushes false into both calculators while they
            // still exist.
            IsSimulating = false;
            m_hlsSettings.PropertyChanged -= OnHlsSettingsPropertyChanged;

            // Clearing DataSet removes the curves from the graphs and legends but not from
            // m_hlsCurves, which keeps them for the next Activate.
            DataSet.Clear();

            base.Deactivate(resetTest); // Base after IsSimulating=False to avoid a loop back when Eq goes active.

            if (m_playbackControl != null)
                m_playbackControl.IsPlaying = false;
            
            if (FilePlayerViewModel != null)
            {
                // Handlers are removed so a deactivated test no longer mirrors the players' play
                // state onto the device.
                FilePlayerViewModel.PropertyChanged -= OnPlayerPropertyChanged;
                FilePlayerViewModel.Deactivate();
            }

            if (CdPlayerViewModel != null)
            {
                CdPlayerViewModel.Deactivate();
                CdPlayerViewModel.PropertyChanged -= OnPlayerPropertyChanged;
            }

            DataSet.Clear();
        }

        public bool UseDualPlot
        {
            // Backed by the shared AudiometryViewSettings rather than a field, so the setter
            // writes through to the setting, and the settings handler raises the change here.
            get { return AudiometryViewSettings.UseDualPlot; }
            set
            {
                SetProperty(value, UseDualPlot, () => AudiometryViewSettings.UseDualPlot = value);
            }
        }

        /// <summary>
        /// Observe change to tone audiometry setting that effect the HLS test.
        /// </summary>
        private void OnAudiometryViewSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(UseDualPlot):
                    OnPropertyChanged(nameof(UseDualPlot));
                    break;
            }
        }

        public ManualCommand LevelUpCommand { get; }

        public ManualCommand LevelDownCommand { get; }

        public ManualCommand ResetCommand { get; }

        public ICommand SwitchEarsideCommand { get; }

        public ICommand ToggleDualPlotCommand { get; }

        #endregion

        protected override FrameworkElement GenerateView()
        {
            return new HlsTestView(this);
        }

        protected override ISetup GenerateSetup()
        {
            // Built over the same HlsSettings instance whose OutputType changes this view-model
            // watches while active.
            return new BaseSetupViewModel(m_hlsSettings, TestId.Hls);
        }
    }
}
