/*
 * Builds a topmost reward video window that covers the given screen's working area and loads the
 * video at the given Uri into it. The close command calls back through the StopVROA delegate
 * supplied by the caller. ForceSoftwareRendering is a bindable flag that starts false.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using Seldavex.MvvmTools.Commands;
using Modules.VROAModule.Views;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    public class VROARewardVideoViewModel : BaseViewModel
    {
        private VROARewardVideo m_vROARewardVideo;
        private bool m_ForceSoftwareRendering = false;

        public VROARewardVideoViewModel(Screen rewardScreen, Action StopVROA, Uri selectedVideoPath = null)
        {
            // The window is placed manually, so its Left, Top, Width and Height come straight from
            // the screen's working area rectangle.
            SetupVROARewardVideo(rewardScreen.WorkingArea);
            // The source is assigned even when no path is given, leaving it null.
            VROARewardVideo.RewardVideo.Source = selectedVideoPath;

            // Closing only invokes the caller's StopVROA action and does nothing else here.
            CloseCommand = new ManualCommand(() =>
            {
                StopVROA();
            });
        }

        protected override FrameworkElement GenerateView()
        {
            // This returns a new VROARewardVideo on each call, separate from the instance the
            // constructor stores.
            return new VROARewardVideo(this);
        }

        public VROARewardVideo VROARewardVideo => m_vROARewardVideo;

        #region Private Methods

        private void SetupVROARewardVideo(System.Drawing.Rectangle workingArea)
        {
            m_vROARewardVideo = new VROARewardVideo(this);
            m_vROARewardVideo.WindowStartupLocation = WindowStartupLocation.Manual;
            m_vROARewardVideo.Left = workingArea.Left;
            m_vROARewardVideo.Top = workingArea.Top;
            m_vROARewardVideo.Width = workingArea.Width;
            m_vROARewardVideo.Height = workingArea.Height;
            m_vROARewardVideo.Topmost = true;
        }

        #endregion

        public bool ForceSoftwareRendering
        {
            get => m_ForceSoftwareRendering;
            set => SetProperty(value, ref m_ForceSoftwareRendering);
        }

        public System.Windows.Input.ICommand CloseCommand { get; set; }
    }
}
