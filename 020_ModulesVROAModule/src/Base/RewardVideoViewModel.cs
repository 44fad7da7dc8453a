/*
 * Manages one topmost reward video window that covers a single screen's working area, and exposes
 * play, stop, close and playing state for that screen. The constructor builds the window,
 * subscribes to the path source and copies its current selected path into the window, so later
 * path changes flow straight through. The window's IsPlaying changes are raised again as this
 * model's own IsPlaying notification. The close command only invokes the stop callback the caller
 * supplies.
 */
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Modules.VROAModule.Base.Views;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Modules.VROAModule.Base
{
    public class RewardVideoViewModel : BaseViewModel
    {
        private readonly IRewardPathSource m_rewardPathSource;

        private readonly ScreenInformation m_screenInformation;
        private VROARewardVideoWindow m_rewardVideo;
        private bool m_forceSoftwareRendering;

        public RewardVideoViewModel(ScreenInformation screenInfo, Action stopVROA, IRewardPathSource rewardPathSource)
        {
            m_rewardPathSource = rewardPathSource;

            m_screenInformation = screenInfo;
            // The window is built here because the Source assignment below and the path-change
            // handler both dereference it without a null check.
            SetupVROARewardVideo(screenInfo.Screen.WorkingArea);

            m_rewardPathSource.PropertyChanged += OnRewardSourcePropertyChanged;

            RewardVideo.Source = m_rewardPathSource.SelectedPath;

            CloseCommand = new ManualCommand(() =>
            {
                stopVROA();
            });

        }

        public ScreenInformation ScreenInformation => m_screenInformation;
        public VROARewardVideoWindow RewardVideo => m_rewardVideo;
        public bool IsPrimary => m_screenInformation.Screen.Primary;

        /// <summary>
        /// Matches when this screen's configured side includes the requested side.
        /// </summary>
        public bool CanPlay(ScreenSide screenSide)
        {
            return m_screenInformation.ScreenSide.Includes(screenSide);
        }
        public void PlayVideo()
        {
            RewardVideo?.PlayVideo();
        }
        public void PlayVideo(TimeSpan videoLength)
        {
            RewardVideo?.PlayVideo(videoLength);
        }
        public void StopVideo()
        {
            RewardVideo?.StopVideo();
        }
        public void CloseVideo()
        {
            RewardVideo?.CloseVideo();
        }

        private void OnRewardSourcePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IRewardPathSource.SelectedPath))
            {
                RewardVideo.Source = m_rewardPathSource.SelectedPath;
            }
        }
        private void SetupVROARewardVideo(System.Drawing.Rectangle workingArea)
        {
            m_rewardVideo = new VROARewardVideoWindow(this);
            // Manual placement makes WPF use the Left and Top values below instead of its default
            // startup position.
            m_rewardVideo.WindowStartupLocation = WindowStartupLocation.Manual;
            m_rewardVideo.Left = workingArea.Left;
            m_rewardVideo.Top = workingArea.Top;
            m_rewardVideo.Width = workingArea.Width;
            m_rewardVideo.Height = workingArea.Height;
            m_rewardVideo.Topmost = true;
            // Lets this model raise its own IsPlaying notification whenever the window's value
            // changes.
            m_rewardVideo.PropertyChanged += OnRewardVideoPropertyChanged;
        }

        private void OnRewardVideoPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(VROARewardVideoWindow.IsPlaying))
            {
                OnPropertyChanged(nameof(IsPlaying));
            }
        }
        /// <summary>
        /// Read directly from the window, so no playing state is stored here.
        /// </summary>
        public bool IsPlaying => RewardVideo.IsPlaying;

        public bool ForceSoftwareRendering
        {
            get => m_forceSoftwareRendering;
            set
            {
                SetProperty(value, ref m_forceSoftwareRendering);
            }
        }

        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Hands back the same window built in the constructor rather than creating a new view.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return m_rewardVideo;
        }
    }
}
