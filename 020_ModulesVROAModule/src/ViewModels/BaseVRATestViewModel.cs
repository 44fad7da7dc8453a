using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.VROA;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.AudModule.ViewModels.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using System.Windows.Input;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Commands;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.ViewModels.Setup;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// The VRA session on top of an audiometry test: starting and stopping the session, the reward
    /// windows on the local screens (or the remote display), playing and stopping rewards, the module's
    /// VRA settings and the overlays of earlier sessions.
    /// </summary>
    public abstract class BaseVRATestViewModel : BaseToneTestViewModel, IAudiometryDataViewModel
    {
        /// <summary>The audiogram graph of each ear (left, right), made by the tests that show one.</summary>
        protected readonly AudiogramGraphViewModel[] m_audiogramGraph = new AudiogramGraphViewModel[2];
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;

        protected readonly List<RewardVideoViewModel> m_rewardVideoViewModels = new List<RewardVideoViewModel>();
        protected ScreenSide[] m_remoteScreens;
        protected readonly VRASessionOverlayController m_vraSessionOverlayController;

        protected VROADataSet m_dataSet;
        protected VuMeterViewModel m_vuMeterViewModel;
        private bool m_isVRAStarted;
        private bool m_isVideoPlaying;
        private RewardVideoDTO m_lastPlayedReward;

        protected BaseVRATestViewModel(TestId testId, IModuleController moduleController, VROAViewModel vroaViewModel)
            : base(testId, moduleController, vroaViewModel)
        {
            VROAViewModel = vroaViewModel;
            m_vraSessionOverlayController = new VRASessionOverlayController(testId, moduleController, ViewLog);
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(null,
                curve => new AudiogramCurveViewModel(curve, AudSettings));
            OverlayAudiogramCurveViewModels = new ConverterObservableCollection<ICurveViewModel, AudiogramCurveViewModel>(
                m_vraSessionOverlayController.OverlayCurveViewModels, curve => curve as AudiogramCurveViewModel);
        }

        #region Settings and services of the module

        public VROAViewModel VROAViewModel { get; }

        public VRACommonSettings VRACommonSettings => VROAViewModel.VRACommonSettings;

        public VROASettings VROASettings => VROAViewModel.VROASettings;

        /// <summary>The settings the test takes its defaults from; the screening test has its own.</summary>
        public virtual IVRASettings IVRASettings => VRACommonSettings;

        public VRAScreenSettings ScreenSettings => VRACommonSettings.ScreenSettings;

        public VRAPlaylistManager VRAPlaylistManager => VROAViewModel.VraPlaylistManager;

        public VRARemoteServer RemoteServer => VROAViewModel.RemoteServer;

        #endregion

        #region Data

        /// <summary>The test's data in the module's session: audiogram curves and, for VROA, the test log.</summary>
        public virtual VROADataSet DataSet
        {
            get => m_dataSet;
            set
            {
                if (SetProperty(value, ref m_dataSet))
                    m_audiogramCurveViewModels.BaseCollection = value?.Data;
            }
        }

        /// <summary>The test's audiogram curves as the graphs draw them.</summary>
        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        /// <summary>The curves of the earlier sessions shown as overlays.</summary>
        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels { get; }

        protected override IDataSet IDataSet => DataSet;

        /// <summary>Takes the test's data set from the session (the module's current one by default), adding one when it has none.</summary>
        public override void UpdateDataSet(ISession session = null)
        {
            session ??= m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == ModuleId.VROA);
            if (session == null)
                return;
            var dataSet = session.FirstOrDefault(d => d.TestId == TestId) as VROADataSet;
            if (dataSet == null)
            {
                dataSet = new VROADataSet(TestId);
                session.Add(dataSet);
            }
            DataSet = dataSet;
            m_vraSessionOverlayController.DataSet = dataSet;
        }

        #endregion

        #region Session state

        public bool IsVRAStarted
        {
            get => m_isVRAStarted;
            protected set => SetProperty(value, ref m_isVRAStarted);
        }

        public bool IsVideoPlaying
        {
            get => m_isVideoPlaying;
            protected set => SetProperty(value, ref m_isVideoPlaying);
        }

        public RewardVideoDTO LastPlayedReward
        {
            get => m_lastPlayedReward;
            protected set => SetProperty(value, ref m_lastPlayedReward);
        }

        public VuMeterViewModel VuMeterViewModel => m_vuMeterViewModel;

        /// <summary>Stores the current point with the response status given.</summary>
        public GenericManualCommand<AudStatus> StorePointCommand { get; protected set; }

        /// <summary>Takes the level steps the audiometer offers.</summary>
        public ICommand LevelUnitsCommand { get; protected set; }

        /// <summary>Whether a response window ends by logging the point itself.</summary>
        public virtual bool IsAutoRecordEnabled => false;

        /// <summary>True for the tests the tester runs by hand (traditional and screening VRA).</summary>
        public virtual bool TraditionalVRA => false;

        /// <summary>A traditional test with an audiometer: tones are presented and scored.</summary>
        public bool TraditionalAudiometryVRA => TraditionalVRA && m_audiometer != null;

        /// <summary>A traditional test without an audiometer: only rewards are presented.</summary>
        public bool TraditionalRewardsOnlyVRA => TraditionalVRA && m_audiometer == null;

        /// <summary>Whether a session may start with no reward screen assigned.</summary>
        protected virtual bool AllowTestWithoutScreens => true;

        #endregion

        public override void Activate(bool loadDefaults = true)
        {
            base.Activate(loadDefaults);
            VROASettings.PropertyChanged -= OnVROASettingsPropertyChanged;
            VROASettings.PropertyChanged += OnVROASettingsPropertyChanged;
            VRACommonSettings.PropertyChanged -= OnVROASettingsPropertyChanged;
            VRACommonSettings.PropertyChanged += OnVROASettingsPropertyChanged;
            m_vraSessionOverlayController.IsActive = true;
        }

        public override void Deactivate(bool resetTest)
        {
            VROASettings.PropertyChanged -= OnVROASettingsPropertyChanged;
            VRACommonSettings.PropertyChanged -= OnVROASettingsPropertyChanged;
            m_vraSessionOverlayController.IsActive = false;
            base.Deactivate(resetTest);
        }

        /// <summary>Each VRA test adds its own side panels.</summary>
        protected override void CreateSidePanels()
        {
        }

        /// <summary>The test's action buttons, added by the module view model.</summary>
        public virtual void AddActionButtons()
        {
        }

        #region Start and stop

        /// <summary>Starts the session when stopped and stops it when started.</summary>
        protected void StartStop(bool start)
        {
            if (start && !IsVRAStarted)
                StartVRA();
            else
                StopVRA();
        }

        /// <summary>
        /// Starts the session: opens a reward window on each assigned local screen, or asks the remote
        /// display for its screens. Without a screen the session starts only where the test allows it.
        /// </summary>
        protected virtual void StartVRA()
        {
            if (IsVRAStarted)
                return;
            m_rewardVideoViewModels.Clear();
            if (VRACommonSettings.IsLocalPresentation)
            {
                ScreenSettings.Refresh();
                foreach (var screen in ScreenSettings.Screens.Where(s => s.IsAssigned() && s.Screen != null))
                {
                    m_rewardVideoViewModels.Add(new RewardVideoViewModel(screen, StopVRA, VRAPlaylistManager)
                    {
                        ForceSoftwareRendering = ScreenSettings.ForceSoftwareRendering
                    });
                }
                foreach (var rewardVideoViewModel in m_rewardVideoViewModels)
                    rewardVideoViewModel.RewardVideo.Show();
            }
            else
            {
                m_remoteScreens = RemoteServer?.StartVRA();
            }

            var hasScreens = VRACommonSettings.IsLocalPresentation ? m_rewardVideoViewModels.Any() : m_remoteScreens?.Any() == true;
            if (!hasScreens && !AllowTestWithoutScreens)
                return;

            IsVRAStarted = true;
        }

        /// <summary>
        /// Stops the reward that plays and closes the reward windows (or tells the remote display). The
        /// test ends the session (IsVRAStarted) itself once its own stopping, which may still present
        /// or silence signals, is done.
        /// </summary>
        protected virtual void StopVRA()
        {
            StopVideo();
            if (VRACommonSettings.IsLocalPresentation)
            {
                foreach (var rewardVideoViewModel in m_rewardVideoViewModels)
                    rewardVideoViewModel.CloseVideo();
                m_rewardVideoViewModels.Clear();
            }
            else
            {
                RemoteServer?.StopVRA();
            }
        }

        #endregion

        #region Rewards

        /// <summary>Plays the selected reward on every screen for the reward length.</summary>
        protected void PlayVideo() => PlayVideo(ScreenSide.All, TimeSpan.FromSeconds(VROASettings.RewardLength));

        protected void PlayVideo(TimeSpan videoLength) => PlayVideo(ScreenSide.All, videoLength);

        /// <summary>Plays the selected reward for the given time on the screens of that side.</summary>
        protected void PlayVideo(ScreenSide screenSide, TimeSpan videoLength)
        {
            if (VRACommonSettings.IsLocalPresentation)
            {
                foreach (var rewardVideoViewModel in m_rewardVideoViewModels.Where(r => r.CanPlay(screenSide)))
                {
                    rewardVideoViewModel.PropertyChanged -= OnRewardVideoPropertyChanged;
                    rewardVideoViewModel.PropertyChanged += OnRewardVideoPropertyChanged;
                    rewardVideoViewModel.PlayVideo(videoLength);
                }
            }
            else if (VRAPlaylistManager.SelectedPath != null)
            {
                RemoteServer?.ShowReward(screenSide, System.IO.Path.GetFileName(VRAPlaylistManager.SelectedPath.LocalPath), (int)videoLength.TotalSeconds);
            }
            LastPlayedReward = VRAPlaylistManager.SelectedReward;
            IsVideoPlaying = true;
        }

        protected void StopVideo()
        {
            foreach (var rewardVideoViewModel in m_rewardVideoViewModels)
                rewardVideoViewModel.StopVideo();
            IsVideoPlaying = false;
        }

        /// <summary>Called when the reward on the screens has ended by itself.</summary>
        protected virtual void OnVideoStopped()
        {
            StopVideo();
        }

        private void OnRewardVideoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RewardVideoViewModel.IsPlaying) && IsVideoPlaying
                && !m_rewardVideoViewModels.Any(r => r.IsPlaying))
            {
                OnVideoStopped();
            }
        }

        #endregion

        #region Hooks

        /// <summary>Shows the log of an earlier session (from the session overlays).</summary>
        protected virtual void ViewLog(ISession session)
        {
        }

        /// <summary>Reconnects the link to the VROA controller application.</summary>
        protected virtual void ResetWrapper()
        {
        }

        protected virtual void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #endregion
    }
}
