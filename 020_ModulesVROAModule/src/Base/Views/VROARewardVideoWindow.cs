/*
 * Shows one reward video in a borderless black window and reports whether it is playing. PlayVideo
 * shows the window if it is hidden and starts the video from its beginning. The overload with a
 * length also starts a DispatcherTimer whose tick stops the video, so playback ends at the video's
 * end or at the time limit, whichever comes first. StopVideo clears IsPlaying, which raises
 * PropertyChanged, and that is how listeners learn that a reward has ended. CloseVideo stops the
 * video and then closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Modules.VROAModule.Base.Views
{
    /// <summary>
    /// Borderless window that plays the reward video full screen on one presentation screen. Between
    /// rewards it stays black.
    /// </summary>
    public class VROARewardVideoWindow : Window, INotifyPropertyChanged
    {
        private readonly MediaElement m_media;
        /// <summary>
        /// Limits a reward to a set time. Both its Tick and the media's end lead to StopVideo.
        /// </summary>
        private readonly DispatcherTimer m_lengthTimer = new DispatcherTimer();
        private bool m_isPlaying;

        public VROARewardVideoWindow(RewardVideoViewModel viewModel)
        {
            DataContext = viewModel;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Background = Brushes.Black;
            // With Manual, nothing plays until Play is called, so setting Source only loads the
            // video.
            m_media = new MediaElement { LoadedBehavior = MediaState.Manual, UnloadedBehavior = MediaState.Stop, Stretch = Stretch.Uniform };
            m_media.MediaEnded += (s, e) => StopVideo();
            Content = m_media;
            m_lengthTimer.Tick += (s, e) => StopVideo();
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        public Uri Source
        {
            get => m_media.Source;
            set => m_media.Source = value;
        }

        public bool IsPlaying
        {
            get => m_isPlaying;
            private set
            {
                // Raises the event only on a real change, so a second StopVideo after the video's
                // end does not notify again.
                if (m_isPlaying == value)
                    return;
                m_isPlaying = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPlaying)));
            }
        }

        /// <summary>Plays the video from the start to its end.</summary>
        public void PlayVideo()
        {
            // A tick left over from an earlier timed reward could otherwise stop this one early.
            m_lengthTimer.Stop();
            if (!IsVisible)
                Show();
            m_media.Position = TimeSpan.Zero;
            m_media.Play();
            IsPlaying = true;
        }

        /// <summary>Plays the video for the given time at most.</summary>
        public void PlayVideo(TimeSpan videoLength)
        {
            PlayVideo();
            // Set after PlayVideo, which has stopped the timer, so each timed play counts its full
            // length from now.
            m_lengthTimer.Interval = videoLength;
            m_lengthTimer.Start();
        }

        public void StopVideo()
        {
            m_lengthTimer.Stop();
            m_media.Stop();
            IsPlaying = false;
        }

        public void CloseVideo()
        {
            StopVideo();
            Close();
        }
    }
}
