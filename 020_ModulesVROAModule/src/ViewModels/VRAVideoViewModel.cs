/*
 * Shows a live camera preview in a hosted native window and records it to a temporary WMV file
 * that the user can then save elsewhere. Once the window loads, a host is created on its
 * decorator, and its window-created event opens the camera named in the common VRA settings,
 * subscribes to device status and starts the preview. A capture toggle records to the temp path;
 * stopping offers a save dialog, moves the file, then deletes the temp copy. A camera change in
 * the settings, Activate and Deactivate reopen or close the device, and each open or close
 * refreshes validity notices and the list of device property pages.
 */
using Common.Interfaces.Data;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Microsoft.Win32;
using Modules.VROAModule.Base;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WDM;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Video Capture System
    /// </summary>
    public class VRAVideoViewModel : BaseViewModel, IWindowViewModel
    {
        protected readonly VROAViewModel m_vroaViewModel;

        public VRAVideoViewModel(VROAViewModel vroaViewModel)
        {
            m_vroaViewModel = vroaViewModel;
            // Toggles whether the device property-page list is shown.
            ShowWdmPropsCommand = new ManualCommand(() => { ShowWdmProps = !ShowWdmProps; });
            // Enabled only while a valid camera is open; the action toggles between starting and
            // stopping capture.
            CaptureVideoCommand = new ManualCommand(StartCaptureVideo, () => IsValidCamera);
            StatusText = VRAResources.VRARecordButtonText;
            // A camera change in the settings restarts the device with the new name.
            VRACommonSettings.PropertyChanged += OnVRACommonSettingsPropertyChanged;
        }


        #region IWindowViewModel
        public Type WindowsType => typeof(VRAVideoView);
        #endregion IWindowViewModel

        public VRACommonSettings VRACommonSettings => m_vroaViewModel.VRACommonSettings;
        public string CameraName => VRACommonSettings.MonitorCamera;

        private bool m_showCamera = true;
        public bool ShowCamera
        {
            get { return m_showCamera; }
            set 
            {
                if (SetProperty(value, ref m_showCamera))
                {
                    OnPropertyChanged(nameof(IsReadyToRunLive));
                }
            }
        }

        /// <summary>
        /// True only when the preview is hidden and the camera is valid; the ShowCamera and
        /// IsValidCamera setters raise notices for it.
        /// </summary>
        public bool IsReadyToRunLive => !ShowCamera && IsValidCamera;

        private WdmDevice m_wdm;

        public Brush IsRecordingBackground
        {
            get { return m_IsRecordingBackground; }
            set
            {
                SetProperty(value, ref m_IsRecordingBackground);
            }
        }

        private Brush m_IsRecordingBackground;

        private readonly ObservableCollection<Tuple<string, ICommand>> m_availableWdmProps = new ObservableCollection<Tuple<string, ICommand>>();
        public ObservableCollection<Tuple<string, ICommand>> AvailableWdmProps => m_availableWdmProps;

        private bool m_showWdmProps;
        public bool ShowWdmProps
        {
            get { return m_showWdmProps; }
            set { SetProperty(value, ref m_showWdmProps); }
        }

        public bool IsCapturingVideo
        {
            get { return m_isCapturingVideo; }
            set { SetProperty(value, ref m_isCapturingVideo); }
        }

        /// <summary>
        /// Always closes any open device first, so each open starts fresh; returns false when no
        /// camera is configured or opening fails, and otherwise the result of starting the preview.
        /// </summary>
        private bool OpenWdmDevice()
        {
            CloseWdmDevice();
            var videoName = CameraName;

            if (videoName == null)
            {
                return false;
            }

            using (var wait = new WaitCursor())
            {
                if (m_wdm == null)
                {
                    m_wdm = new WdmDevice();
                }

                // Needs m_wdmHwndHost, which is set once the window loads; the camera renders into
                // that host.
                if (m_wdm.Open(videoName, null, m_wdmHwndHost, m_vroaViewModel.ModuleController.Configuration.CompanyName, m_vroaViewModel.ModuleController.Configuration.DataKey))
                {
                    m_wdm.EStatusEvent += OnWdmStatus;
                    // Assigning true refreshes the command, notices and property pages; the getter
                    // then reports the real device state.
                    IsValidCamera = true;
                    return m_wdm.Start();
                }
            }

            // Reached when Open fails; the assignment refreshes notices while the getter reads the
            // failed device.
            IsValidCamera = false;
            return false;
        }

        /// <summary>
        /// Unsubscribes from status before closing and disposing, so no status event arrives for a
        /// disposed device.
        /// </summary>
        private void CloseWdmDevice()
        {
            if (m_wdm != null)
            {
                using (var wait = new WaitCursor())
                {
                    m_wdm.EStatusEvent -= OnWdmStatus;
                    m_wdm.Close();
                    m_wdm.Dispose();
                    m_wdm = null;
                    IsValidCamera = false;
                }
            }
        }

        /// <summary>
        /// The getter is computed from the device; the setter ignores its value and only refreshes
        /// the capture command, change notices and the property-page list.
        /// </summary>
        public bool IsValidCamera
        {
            get => (m_wdm != null) && m_wdm.IsValid();
            set
            {
                CaptureVideoCommand.Update();
                OnPropertyChanged(nameof(IsValidCamera));
                OnPropertyChanged(nameof(IsReadyToRunLive));
                UpdateWdmProps();
            }
        }

        public ManualCommand CaptureVideoCommand { get; }
        public ICommand ShowWdmPropsCommand { get; }

        /// <summary>
        /// Rebuilds the property-page list, adding each of the four pages only when the device
        /// reports it; each command queues the page on the current dispatcher instead of opening it
        /// inside the command call.
        /// </summary>
        private void UpdateWdmProps()
        {
            void _Add(WdmDevice.PropPages page, string name)
            {
                if (m_wdm.HaveProperties(page))
                {
                    AvailableWdmProps.Add(new Tuple<string, ICommand>(name, new ManualCommand(()=>
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(()=>ShowWdmPropPage(page))))));
                }
            }

            // The list is cleared before the null check, so it is empty whenever no device is
            // open.
            AvailableWdmProps.Clear();
            if (m_wdm == null)
            {
                return;
            }

            _Add(WdmDevice.PropPages.Source, Resources.VideoSource);
            _Add(WdmDevice.PropPages.Format, Resources.VideoFormat);
            _Add(WdmDevice.PropPages.Adjustments, Resources.VideoAdjustments);
            _Add(WdmDevice.PropPages.SetupPage, Resources.Setup);
        }

        private void ShowWdmPropPage(WdmDevice.PropPages page)
        {
            m_wdm.ShowProperties(page);
        }

        /// <summary>
        /// One fixed temp path, so each new capture replaces the previous unsaved one.
        /// </summary>
        private string MovieFilePath => Path.Combine(Path.GetTempPath(), "$VRAStudioVideo.wmv");

        private bool m_isCapturingVideo;
        private string m_statusText;
        private WdmHwndHost m_wdmHwndHost;

        private void StartCaptureVideo()
        {
            // When capturing, or when no valid camera is open, this call acts as stop.
            if ((!IsValidCamera) || IsCapturingVideo)
            {
                StopCaptureVideo();
                return;
            }

            SuiteProps.StartWaitCursor();
            if (File.Exists(MovieFilePath))
            {
                try
                {
                    // A temp file that cannot be deleted is ignored; capture is still attempted.
                    File.Delete(MovieFilePath);
                }
                catch (Exception) { }
            }
            IsRecordingBackground = Brushes.PaleVioletRed;
            // The capturing flag takes the device's start result.
            IsCapturingVideo = m_wdm.StartCaptureVideo(MovieFilePath);
        }

        private void StopCaptureVideo(bool doNotSave = false)
        {
            // Does nothing unless a capture is running on a valid camera.
            if ((!IsValidCamera) || (!IsCapturingVideo))
            {
                return;
            }

            SuiteProps.StartWaitCursor();
            m_wdm.StopCaptureVideo();
            IsCapturingVideo = false;
            IsRecordingBackground = null;
            StatusText = VRAResources.VRARecordButtonText;

            if (File.Exists(MovieFilePath))
            {
                // The preview is stopped while the save dialog is open and restarted after it,
                // whether or not a file was chosen.
                if (!doNotSave)
                {
                    m_wdm.Stop();
                    var FD = new SaveFileDialog { DefaultExt = ".wmv", Filter = "(WMV)|*.wmv", OverwritePrompt = true, AddExtension = true, ValidateNames = true };

                    if (FD.ShowDialog() == true)
                    {
                        try
                        {
                            //move to where the user want it.
                            if (File.Exists(FD.FileName))
                            {
                                File.Delete(FD.FileName);
                            }
                            File.Move(MovieFilePath, FD.FileName);
                        }
                        catch (Exception exp)
                        {
                            // A failed move is reported, and the temp file is still deleted below.
                            SuiteProps.ErrorMessageBox(exp.Message);
                        }
                    }
                    m_wdm.Start();
                }

                try
                {
                    // Removes the temp recording in every case: after a discard, a cancelled
                    // dialog or a failed move.
                    File.Delete(MovieFilePath);
                }
                catch (Exception) { }

            }
        }

        /// <summary>
        /// A device error stops capture without offering to save; while running, the device's text
        /// becomes the status only during capture; other statuses are ignored.
        /// </summary>
        private void OnWdmStatus(WdmDevice wdm, WdmDevice.Status st, string text)
        {
            switch (st)
            {
                case WdmDevice.Status.Error: StopCaptureVideo(true); break;
                case WdmDevice.Status.Running: if (IsCapturingVideo) StatusText = text; break;
            }
        }

        public string StatusText
        {
            get { return m_statusText; }
            set { SetProperty(value, ref m_statusText); }
        }

        #region IWindowViewModel
        public void OnWindowLoaded(Decorator decorator)
        {
            m_wdmHwndHost = new WdmHwndHost(decorator);
            // Removing before adding leaves exactly one subscription.
            m_wdmHwndHost.EWindowCreated -= OnVoHwndCreated;
            m_wdmHwndHost.EWindowCreated += OnVoHwndCreated;
        }

        protected void OnVoHwndCreated(bool Created, IntPtr hWnd, IntPtr hParentWnd)
        {
            // The handler removes itself, so only the first window-created notice opens or closes
            // the device.
            m_wdmHwndHost.EWindowCreated -= OnVoHwndCreated;
            if (Created)
            {
                OpenWdmDevice();
            }
            else
            {
                CloseWdmDevice();
            }

        }
        #endregion IWindowViewModel


        private void OnVRACommonSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VRACommonSettings.MonitorCamera))
            {
                // Any running capture is stopped, with the save prompt, before the device reopens
                // on the new camera.
                StopCaptureVideo();
                OpenWdmDevice();
            }
        }

        public void Activate()
        {
            // Reopens only once the host exists and reports valid, i.e. after the window has
            // loaded.
            if ((m_wdmHwndHost != null) && (m_wdmHwndHost.IsValid()))
            {
                OpenWdmDevice();
            }
        }

        public void Deactivate()
        {
            // Stops capture first, offering to save, and then releases the device.
            StopCaptureVideo();
            CloseWdmDevice();
        }
    }
}
